/*
 * Holds the configurator's session with one Fort terminal and routes the UI's parameter reads and
 * writes, status queries, firmware uploads and CAN scanner launches through a single manager
 * object. ConnectDevice or ConnectDeviceAsync pick a USB or TCP manager from the device's channel
 * type and hook its log, state and CAN-mask events to mainForm. DisconnectDevice and
 * FinalDisconnectDevice unhook and dispose that manager. The model and feature checks take the
 * hardware number from the live tracker when connected and from the loaded file otherwise, and
 * combine it with SoftWareVersion. The read and write wrappers recheck the link after each manager
 * call, retry, then ask the user; on final failure they clear ConfiguratorActivity and set the
 * cancel flags that bulk reading and writing poll.
 */
using FortProtocols;
using ObvaTro;
using VelteVik;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// The instance fields are public and the form code reads and sets them directly. Most members
    /// depend on DeviceConnected to choose between tracker and file data.
    /// </summary>
    public class Interraction
    {
        /// <summary>
        /// Replaced with a new form on every StartCANScanner call and used by CloseCanScanner to
        /// stop its test. It stays null until the scanner has been started once.
        /// </summary>
        public CANScannerForm CanScanner;

        /// <summary>
        /// Null while disconnected and replaced on every connect. The wrappers check this field and
        /// its fortTerminal.isConnect before and after each call, because the link can drop while a
        /// call is running.
        /// </summary>
        public FortManager fortTerminalManager;
        /// <summary>
        /// Flag which indicates that Debug window was openned
        /// </summary>
        public bool DebugWindowOpened;
        /// <summary>
        /// Flag which indicates that reading was not completed
        /// </summary>
        public bool ReadNotFinished;
        /// <summary>
        /// Flag which indicates that writing was not completed
        /// </summary>
        public bool WriteNotFinished;
        /// <summary>
        /// Flag which indicates that there is no reason to interupt current configurator activity mode
        /// </summary>
        public bool ContinueOperation;

        public Dictionary<VarId, bool> ReadedVars = new Dictionary<VarId, bool>();

        /// <summary>
        /// This class only ever sets this to true, in CheckFirmwareType and CheckFirmwareTypeAsync.
        /// When true it suppresses the warning in ShowErrorIfNeedToUpdateFirmware.
        /// </summary>
        public bool IsLimitedMonitoringFirmware;

        public string ExtendedStateVer;

        /// <summary>
        /// The error handlers read this to choose dialog buttons and to decide whether a failure
        /// cancels a bulk read or write. On an unrecovered failure they reset it to DoingNothing.
        /// </summary>
        public FCinterractionType ConfiguratorActivity;

        public bool DeviceParametersWereReaded;

        /// <summary>
        /// The button and error flags are kept apart so the UI can tell a user cancel from a
        /// failure. ReadingWasCanceled and WritingWasCanceled combine each pair.
        /// </summary>
        public bool ReadingWasCanceledByButton;
        /// <summary>
        /// Set by the synchronous RequestParamValue overloads when a read fails for good during
        /// ReadFromDevice.
        /// </summary>
        public bool ReadingWasCanceledOnError;
        public bool ConfigurationFromFileWasLoaded;
        public bool ReadingFromFileWasCanceled;
        public bool WritingWasCanceledByButton;
        /// <summary>
        /// Set by SetParamValue and SetParamValueWithAnswer when the link is lost or a write fails
        /// for good during WriteToDevice.
        /// </summary>
        public bool WritingWasCanceledOnError;
        public bool WritingToFileWasCanceled;
        public bool FormReady;
        public bool UnsavedChangesExists;

        public VarId LastReadedParam = (VarId)70000;

        /// <summary>
        /// Updated by SetParamValue only when a write succeeds while ConfiguratorActivity is
        /// WriteToDevice. It starts as the raw enum value 70000.
        /// </summary>
        public VarId LastWrittenParam = (VarId)70000;

        /// <summary>
        /// Supplies the channel type and the IMEI used in log lines. GetDevice gives the FortDevice
        /// that is handed to the manager on connect.
        /// </summary>
        public Device CurrentDevice = new Device();

        public SWVersion SoftWareVersion = new SWVersion();

        /// <summary>
        /// Holds two hardware numbers: the tracker's and the one from a loaded file. The model
        /// checks below choose between them with DeviceConnected.
        /// </summary>
        public HWVersion HardWareVersion = new HWVersion();


        /// <summary>
        /// Флаг подключения к устройству. Проверка нажатия на соответствующую кнопку не проверяется на наличие соединения
        /// </summary>
        public bool DeviceConnected { get; private set; }

        public TrafficCalculator MyTrafficCalculator = new TrafficCalculator();

        /// <summary>
        /// Delegates to the FortType found for the current hardware number. It returns false when
        /// no type matches that number.
        /// </summary>
        public bool IsEraGlonassTerminal
        {
            get
            {
                if(FortType == null)
                    return false;

                return FortType.IsEraGlonassTerminal();
            }
        }

        /// <summary>
        /// Uses the same tracker-or-file choice as FortType and passes that hardware number, with
        /// the full software string, to IsUveos.
        /// </summary>
        public bool IsUveosTerminal
        {
            get
            {
                if (FortType == null)
                    return false;

                string softVer = SoftWareVersion.fullString;
                string hw = DeviceConnected ? HardWareVersion.TrackerHWNumber : HardWareVersion.FileHWNumber;

                return IsUveos(hw, softVer);
            }
        }

        /// <summary>
        /// The null check uses the session's own FortType, not the hw argument. So the result is
        /// false whenever the current hardware number has no type, whatever hw is passed.
        /// </summary>
        public bool IsUveos(string hw, string sw)
        {
            if (FortType == null)
                return false;

            // For these two hardware numbers the answer comes from EGMTType, which
            // RequestEcallStatus reads from the terminal, and not from the type table. For
            // example, hw "09.30" with a software string containing "1.67" returns true only if
            // EGMTType is UVEOS.
            if (hw == "09.50")
                return EGMTType == EGMTType.UVEOS;
            // Contains is a substring test, so any software string that includes "1.67" takes this
            // branch.
            if (hw == "09.30" && sw.Contains("1.67"))
                return EGMTType == EGMTType.UVEOS;

            return FortType.IsUveosTerminal(hw, sw);
        }

        /// <summary>
        /// Mirrors IsUveos but tests for ASN. While EGMTType is UNKNOWN, both checks are false for
        /// hardware 09.50, and for 09.30 with software containing 1.67.
        /// </summary>
        public bool IsAsnTerminal
        {
            get
            {
                if (FortType == null)
                    return false;

                string softVer = SoftWareVersion.fullString;
                string hw = DeviceConnected ? HardWareVersion.TrackerHWNumber : HardWareVersion.FileHWNumber;
                if (hw == "09.50")
                    return EGMTType == EGMTType.ASN;
                if (hw == "09.30" && softVer.Contains("1.67"))
                    return EGMTType == EGMTType.ASN;

                return FortType.IsAsnTerminal(hw, softVer);
            }
        }

        /// <summary>
        /// Unlike the other model checks, this one ignores DeviceConnected and is true if either
        /// the tracker number or the file number matches.
        /// </summary>
        public bool IsFort112EGMTTerminal()
        {
            return HardWareVersion.TrackerHWNumber == FCconstants.FORT_112_EGMT_HW || HardWareVersion.FileHWNumber == FCconstants.FORT_112_EGMT_HW;
        }

        public bool IsFort114sTerminal()
        {
            return DeviceConnected ? HardWareVersion.TrackerHWNumber == FCconstants.FORT_114S_HW : HardWareVersion.FileHWNumber == FCconstants.FORT_114S_HW;
        }

        public bool IsFort114mTerminal()
        {
            return DeviceConnected ? HardWareVersion.TrackerHWNumber == FCconstants.FORT_114M_HW : HardWareVersion.FileHWNumber == FCconstants.FORT_114M_HW;
        }

        public bool IsFort114plusTerminal()
        {
            return DeviceConnected ? HardWareVersion.TrackerHWNumber == FCconstants.FORT_114_PLUS_HW : HardWareVersion.FileHWNumber == FCconstants.FORT_114_PLUS_HW;
        }

        public bool IsFort114wifiTerminal()
        {
            return DeviceConnected ? HardWareVersion.TrackerHWNumber == FCconstants.FORT_114WIFI_HW : HardWareVersion.FileHWNumber == FCconstants.FORT_114WIFI_HW;
        }

        public bool IsFort114Terminal()
        {
            var hw = DeviceConnected ? HardWareVersion.TrackerHWNumber : HardWareVersion.FileHWNumber;
            // && binds tighter than ||, so this reads hw is 114, or hw is 114 WiFi, or
            // (TrackerHWFull and FileHWNumber are both empty). With no version loaded at all, the
            // session therefore counts as a FORT-114.
            return hw == FCconstants.FORT_114_HW || hw == FCconstants.FORT_114WIFI_HW || HardWareVersion.TrackerHWFull == ""  && HardWareVersion.FileHWNumber == "";
        }

        /// <summary>
        /// Same comparison as IsFort112EGMTTerminal, but it follows DeviceConnected and looks at
        /// only one of the two numbers.
        /// </summary>
        public bool IsFort112EGMT()
        {
            return (DeviceConnected ? HardWareVersion.TrackerHWNumber : HardWareVersion.FileHWNumber) == FCconstants.FORT_112_EGMT_HW;
        }

        public bool IsFort112EGM()
        {
            return (DeviceConnected ? HardWareVersion.TrackerHWNumber : HardWareVersion.FileHWNumber) == FCconstants.FORT_112_EGM_HW;
        }

        public bool IsEraGlonassTerminalConnected
        {
            get
            {
                return DeviceConnected && IsEraGlonassTerminal;
            }
        }

        /// <summary>
        /// Passes through the channel type of CurrentDevice. ConnectDevice compares it with
        /// TcpClient to decide whether to read the IMEI.
        /// </summary>
        public FortChanneltype ChannelType
        {
            get
            {
                return CurrentDevice.ChanelType;
            }
        }

        /// <summary>
        /// The getter ORs the two cancel flags. The setter acts only on false, clearing both flags;
        /// assigning true does nothing, so code that cancels must set the specific flag.
        /// </summary>
        public bool ReadingWasCanceled
        {
            get
            {
                return ReadingWasCanceledByButton || ReadingWasCanceledOnError;
            }

            set
            {
                if (!value)
                    ReadingWasCanceledByButton = ReadingWasCanceledOnError = false;
            }
        }

        /// <summary>
        /// Same pattern as ReadingWasCanceled: assigning false clears both write-cancel flags, and
        /// assigning true is ignored.
        /// </summary>
        public bool WritingWasCanceled
        {
            get
            {
                return WritingWasCanceledByButton || WritingWasCanceledOnError;
            }

            set
            {
                if (!value)
                    WritingWasCanceledByButton = WritingWasCanceledOnError = false;
            }
        }

        /// <summary>
        /// Recomputed on every access from the tracker or file hardware number, so it changes as
        /// soon as DeviceConnected or the versions change. It may be null; the getters here either
        /// check for null or use is-tests, which are false for null.
        /// </summary>
        public FortType FortType
        {
            get
            {
                if (DeviceConnected)
                    return FortType.GetFortTypeByHW(HardWareVersion.TrackerHWNumber);

                return FortType.GetFortTypeByHW(HardWareVersion.FileHWNumber);
            }
        }

        public bool PolygonsSupported
        {
            get
            {
                // Both version parts are checked on their own. Main 1.68 with Beta 5 passes, but
                // Main 1.70 with Beta 2 fails because Beta is below 5.
                return SoftWareVersion.Main >= 1.68 && SoftWareVersion.Beta >= 5
                    && (IsFort114Terminal() || IsFort114mTerminal() || IsFort114sTerminal() || IsFort114plusTerminal());
            }
        }

        /// <summary>
        /// Проверка на то, нужно ли отображать параметры для отладки для терминалов ЭРА-ГЛОНАСС (true - нужно показывать, false - нет)
        /// </summary>
        public bool ShowInternalParamEra
        {
            // Non-ERA terminals always show the internal parameters. ERA-GLONASS terminals show
            // them only when mainForm.InternalBuild is set.
            get
            {
                if (IsEraGlonassTerminal)
                {
                    if (mainForm.InternalBuild)
                        return true;

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same rule as ShowInternalParamEra, applied to FORT-114M hardware.
        /// </summary>
        public bool ShowInternalParam114m
        {
            get
            {
                if (IsFort114mTerminal())
                {
                    if (mainForm.InternalBuild)
                        return true;

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same rule again, applied to FORT-114 plus hardware.
        /// </summary>
        public bool ShowInternalParam114plus
        {
            get
            {
                if (IsFort114plusTerminal())
                {
                    if (mainForm.InternalBuild)
                        return true;
                    return false;
                }
                return true;
            }
        }

        public bool IsFort114MWithAuth
        {
            get
            {
                if (FortType == null)
                    return false;

                if (FortType is Fort114PlusType)
                    return true;

                // Plus types always qualify. M and EM need 1.68 with beta 29 or higher, or Main
                // 1.70 or higher. For example, Main 1.69 matches neither clause and gives false.
                return (FortType is Fort114MType || FortType is Fort114EMType) && (
                    (SoftWareVersion.Main == 1.68 && SoftWareVersion.Beta >= 29) ||
                    SoftWareVersion.Main >= 1.70) ;
            }
        }

        public bool IsFort114With100Geo
        {
            get
            {
                if (FortType == null)
                    return false;

                // Any of the seven 114-family types qualifies from 1.69 beta 43, or from any Main
                // above 1.69. Main 1.68 gives false whatever the beta.
                return (FortType is Fort114MType
                    || FortType is Fort114EMType
                    || FortType is Fort114EType
                    || FortType is Fort114Type
                    || FortType is Fort114SType
                    || FortType is Fort114WiFiType
                    || FortType is Fort114PlusType)
                    && ((SoftWareVersion.Main == 1.69 && SoftWareVersion.Beta >= 43)
                    || SoftWareVersion.Main > 1.69);
            }
        }

        public bool IsFort114Series
        {
            get
            {
                if (FortType == null)
                    return false;

                // The same seven types as IsFort114With100Geo, with no firmware condition.
                return (FortType is Fort114MType
                    || FortType is Fort114EMType
                    || FortType is Fort114EType
                    || FortType is Fort114Type
                    || FortType is Fort114SType
                    || FortType is Fort114WiFiType
                    || FortType is Fort114PlusType);
            }
        }

        public bool IsFort114Artery
        {
            get
            {
                if (FortType == null)
                    return false;

                // The subset of the 114 family made of M, EM and Plus types.
                return
                    FortType is Fort114MType ||
                    FortType is Fort114EMType ||
                    FortType is Fort114PlusType;
            }
        }

        /// <summary>
        /// Written by RequestEcallStatus from VAR_ECALL_STATE and set back to UNKNOWN when the
        /// terminal does not answer. IsUveos and IsAsnTerminal read it for two hardware numbers.
        /// </summary>
        public EGMTType EGMTType = EGMTType.UNKNOWN;

        /// <summary>
        /// When this is RW and a later auth status request gets no answer, RequestAuthStatus keeps
        /// CurrentAuthState at RW instead of dropping it.
        /// </summary>
        public AuthState FirstAuthState = AuthState.Null;
        /// <summary>
        /// Reset to noRnoW by DisconnectDevice. AuthRequired compares it by enum order, so the
        /// declared order of AuthState matters.
        /// </summary>
        public AuthState CurrentAuthState = AuthState.noRnoW;

        /// <summary>
        /// Признак того, что после включения питания или после последней заливки бинарника предварительно прочитанный файл конфигурации уже загружен в терминал
        /// </summary>
        public bool FirmwareWasJustUpdated;

        /// <summary>
        /// Флаг того, что обращаемся к терминалу для считывания программной версии и hulp-хакинга
        /// </summary>
        public bool ReadHelper;

        /// <summary>
        /// Defaults to 60. RequestMaxFiltersCount overwrites it with byte 18 of the filter-mask
        /// parameter.
        /// </summary>
        int maxCanFiltersReaded = 60;

        public int MaxCANFilters
        {
            get
            {
                // Reads DeviceConnected from mainForm.CurrentInterraction rather than from this
                // instance, so the answer follows whichever session the form currently holds.
                if (mainForm.CurrentInterraction.DeviceConnected)
                    return maxCanFiltersReaded;
                else
                    return 60;
            }
        }
        bool canFiltersSupported = false;
        public bool CANFiltersSupported
        {
            get
            {
                // Requires both the result of CheckIfCANFiltersSupported and FORT-112 EGMT
                // hardware, matched by either tracker or file number.
                return canFiltersSupported && IsFort112EGMTTerminal();
            }
        }

        bool deviceNotReady = false;
        public bool DeviceNotReady
        {
            get
            {
                return deviceNotReady;
            }
            set
            {
                deviceNotReady = value;
            }
        }


        /// <summary>
        /// Реакция на событие Connect
        /// </summary>
        public void ConnectDevice()
        {
            // Opens a link on the calling thread and updates DeviceConnected. An exception from
            // any step is logged, and DeviceConnected keeps whatever value it had before.
            try
            {
                ObvaTro.FortDevice device = CurrentDevice.GetDevice();
                // USB gets a USB manager and both TCP modes get a TCP manager. Any other mode
                // logs, leaves DeviceConnected false and returns before any handler is attached.
                switch (device.Channeltype)
                {
                    case ObvaTro.FortChanneltype.USB:
                        fortTerminalManager = new FortUsbManager(device);
                        break;
                    case ObvaTro.FortChanneltype.TcpClient:
                        fortTerminalManager = new FortTcpManager(device);
                        break;
                    case ObvaTro.FortChanneltype.Tcp:
                        fortTerminalManager = new FortTcpManager(device);
                        break;
                    default:
                        mainForm.AddToLog("Не удалось подключить терминал. IMEI: " + CurrentDevice.GetIMEI() + ". Режим " + device.Channeltype.ToString());
                        DeviceConnected = false;
                        return;
                }

                // The handlers are attached before Connect so that log lines and progress from the
                // connect itself reach the form. DisconnectDevice and FinalDisconnectDevice detach
                // the same three.
                fortTerminalManager.LogAdded += mainForm.AddToLog;
                fortTerminalManager.StateChanged += fortTerminal_StateChanged;
                fortTerminalManager.SetTerminalCanMask += new SetTerminalCanMaskEventHandler(mainForm.SetCANScannerMask);
                
                if (fortTerminalManager.Connect())
                {

                    // Set before the IMEI request because the request wrappers refuse to run while
                    // DeviceConnected is false.
                    DeviceConnected = true;

                    if (ChannelType == FortChanneltype.TcpClient)
                    {
                        // In TcpClient mode the IMEI is read from the terminal and stored on the
                        // device before the connect line is logged. VAR_IMEI is in the auto-retry
                        // list, so a missed answer is retried without a dialog. If it still
                        // returns null, GetStringData throws, the catch logs it, and
                        // DeviceConnected stays true.
                        VarIdClass IMEIvar = RequestParamValue(VarId.VAR_IMEI, true);
                        device.FortIMEI = IMEIvar.GetStringData();
                    }

                    mainForm.AddToLog("Подключился терминал. IMEI: " + CurrentDevice.GetIMEI());

                }
                else
                {
                    mainForm.AddToLog("Не удалось подключить терминал. IMEI: " + CurrentDevice.GetIMEI());
                    DeviceConnected = false;
                }

                
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка подключения к терминалу IMEI " + CurrentDevice.GetIMEI()+": "+ex.ToString());
            }
        }

        /// <summary>
        /// Реакция на событие Connect
        /// </summary>
        public async Task ConnectDeviceAsync()
        {
            // Async version that accepts only TcpClient. USB and server-side TCP modes log a
            // failure and return.
            try
            {
                ObvaTro.FortDevice device = CurrentDevice.GetDevice();
                switch (device.Channeltype)
                {
                    case ObvaTro.FortChanneltype.TcpClient:
                        fortTerminalManager = new FortTcpManager(device);
                        break;
                    default:
                        mainForm.AddToLog("Не удалось подключить терминал. IMEI: " + CurrentDevice.GetIMEI() + ". Режим " + device.Channeltype.ToString());
                        DeviceConnected = false;
                        return;
                }

                fortTerminalManager.LogAdded += mainForm.AddToLog;
                fortTerminalManager.StateChanged += fortTerminal_StateChanged;
                fortTerminalManager.SetTerminalCanMask += new SetTerminalCanMaskEventHandler(mainForm.SetCANScannerMask);

                // Only the connect is awaited. The IMEI read that follows uses the blocking
                // RequestParamValue with showError set.
                if (await fortTerminalManager.ConnectAsync())
                {

                    DeviceConnected = true;

                    if (ChannelType == FortChanneltype.TcpClient)
                    {
                        VarIdClass IMEIvar = RequestParamValue(VarId.VAR_IMEI, true, true);
                        device.FortIMEI = IMEIvar.GetStringData();
                    }

                    mainForm.AddToLog("Подключился терминал. IMEI: " + CurrentDevice.GetIMEI());

                }
                else
                {
                    mainForm.AddToLog("Не удалось подключить терминал. IMEI: " + CurrentDevice.GetIMEI());
                    DeviceConnected = false;
                }


            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка подключения к терминалу IMEI " + CurrentDevice.GetIMEI() + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// Реакция на событие Disconnect
        /// </summary>
        public void DisconnectDevice()
        {
            // Tears down the link started by ConnectDevice and resets the session state that
            // depends on it.
            try
            {
                // Geofences and the state-request loop are cleared before anything else, so
                // nothing keeps using the link while it is being torn down.
                GeofenceHelper.CurrentGeofenceList.Clear();

                FCrequestStateButton.stopButton.PerformClick();
                // Cleared before the manager null check, so the session reads as disconnected even
                // when no manager was ever created.
                DeviceConnected = false;

                if (fortTerminalManager == null)
                    return;

                // Here the manager is disposed before its handlers are detached;
                // FinalDisconnectDevice detaches first and then disposes.
                fortTerminalManager.Dispose();

                fortTerminalManager.LogAdded -= mainForm.AddToLog;
                fortTerminalManager.StateChanged -= fortTerminal_StateChanged;
                fortTerminalManager.SetTerminalCanMask -= mainForm.SetCANScannerMask;

                fortTerminalManager = null;
                // A later connect starts with no read or write rights until RequestAuthStatus runs
                // again.
                CurrentAuthState = AuthState.noRnoW;

                mainForm.AddToLog("Отключился терминал. IMEI: " + CurrentDevice.GetIMEI());
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при отключении терминала с IMEI " + CurrentDevice.GetIMEI() + " от программы: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shutdown path: it detaches and disposes the manager but leaves DeviceConnected, the auth
        /// state, geofences and the stop button alone.
        /// </summary>
        public void FinalDisconnectDevice()
        {
            try
            {


                if (fortTerminalManager == null)
                    return;

                fortTerminalManager.LogAdded -= mainForm.AddToLog;
                fortTerminalManager.StateChanged -= fortTerminal_StateChanged;
                fortTerminalManager.SetTerminalCanMask -= mainForm.SetCANScannerMask;

                fortTerminalManager.Dispose();

                fortTerminalManager = null;

                mainForm.AddToLog("Отключился терминал. IMEI: " + CurrentDevice.GetIMEI());
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при отключении терминала с IMEI " + CurrentDevice.GetIMEI() + " при закрытии программы: " + ex.ToString());
            }
        }

        /// <summary>
        /// Опрашивает терминал на предмет наличия параметра
        /// </summary>
        /// <param name="id">Идентификатор параметра терминала</param>
        /// <returns>Параметр со значением, если удачно, или null, если ничего</returns>
        public VarIdClass RequestParamValue(VarId id, List<byte> addParams, bool needShowSpinner = true)
        {
            // Blocking read of a parameter that takes extra request bytes. Order of steps: link
            // check, first try, link recheck, second try, then either auto-retry (for the status
            // and identity ids) or a user dialog, and finally the cancel handling after the
            // finally block.
            VarIdClass val;
            DialogResult dialogRes = DialogResult.None;
            try
            {
                // The spinner starts before the link check. The finally block stops it on every
                // return inside the try, including the early ones.
                if (needShowSpinner)
                    SpinnerStart();
                // ShowNotConnected only shows a message when DeviceConnected is false. If the flag
                // is true but the manager's terminal is gone, this returns null without any
                // message.
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    return null;
                }
                val = fortTerminalManager?.GetParamValueWithParams(id, addParams);
                // Rechecked after the call because the link can be lost while the request is
                // running; a null from a dead link is then not treated as a parameter error.
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    return null;
                }
                if (val == null)
                {
                    mainForm.AddToLog(string.Format("Ошибка: параметр {0} вернулся нулевым.", id));
                    val = fortTerminalManager?.GetParamValueWithParams(id, addParams);
                    if (val == null)
                    {
                        mainForm.AddToLog(string.Format("Ошибка: параметр {0} вернулся нулевым (вторая попытка).", id));

                        // With SkipReadWarnings set, a null result returns at once. No dialog is
                        // shown and no cancel flag is set, so a bulk read carries on.
                        if (mainForm.SkipReadWarnings)
                            return val;
                        if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                        {
                            ShowNotConnected();
                            return null;
                        }
                        // These ids are retried without asking the user, and the Retry branch then
                        // tries twice more. Any other id shows ShowParamError, whose result
                        // decides what happens next.
                        dialogRes = id == VarId.VAR_STATE_RST || id == VarId.VAR_TERMINAL_STATUSWORD || id == VarId.VAR_SW_BUILD_DATE || id == VarId.VAR_HW_VER || id == VarId.PASS_AUTH || id == VarId.VAR_IMEI || id == VarId.VAR_GNSS_MODULE_TYPE ? DialogResult.Retry : ShowParamError(id);

                        if (dialogRes == DialogResult.Retry)
                        {
                            
                            val = fortTerminalManager?.GetParamValueWithParams(id, addParams);
                            if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                            {
                                ShowNotConnected();
                                return null;
                            }
                            if (val == null)
                                val = fortTerminalManager.GetParamValueWithParams(id, addParams);
                        }
                        else if (dialogRes == DialogResult.Ignore)
                        {
                            // The user chose Ignore, so later reads in this session also skip the
                            // dialog because of the SkipReadWarnings check above.
                            mainForm.SkipReadWarnings = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(string.Format("При запросе параметра {0} произошла ошибка: {1}", id, ex));
                return null;
            }
            finally
            {
                if (needShowSpinner)
                    SpinnerStop();
            }

            // Reached only when the try block did not return early. A failed Retry gets an error
            // box, mentioning the cancelled read when one is running.
            if (val == null)
            {
                if (dialogRes == DialogResult.Retry)
                {
                    string msg = string.Format("Не удалось прочитать параметр {0}.", id);
                    if (ConfiguratorActivity == FCinterractionType.ReadFromDevice)
                        msg += " Чтение конфигурации отменено.";
                    MessageBox.Show(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                // During ReadFromDevice, any answer except OK or Ignore cancels the bulk read. For
                // example, Cancel, or three failed auto-retries, set ReadingWasCanceledOnError and
                // reset ConfiguratorActivity; OK returns null and the read continues.
                if (ConfiguratorActivity == FCinterractionType.ReadFromDevice && dialogRes != DialogResult.OK && dialogRes != DialogResult.Ignore)
                {
                    ReadingWasCanceledOnError = true;
                    ConfiguratorActivity = FCinterractionType.DoingNothing;
                }
            }

            return val;
        }

        /// <summary>
        /// Опрашивает терминал на предмет наличия параметра
        /// </summary>
        /// <param name="id">Идентификатор параметра терминала</param>
        /// <returns>Параметр со значением, если удачно, или null, если ничего</returns>
        public async Task<VarIdClass> RequestParamValueAsync(VarId id, bool needShowSpinner = true)
        {
            // Async read with a single attempt and no link recheck after the call. It differs from
            // the blocking overloads: a failed link check here also resets ConfiguratorActivity,
            // and a null answer never sets the cancel flags.
            VarIdClass val;

            try
            {
                if (needShowSpinner)
                    SpinnerStart();
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    ConfiguratorActivity = FCinterractionType.DoingNothing;
                    return null;
                }
                val = await fortTerminalManager?.GetParamValueAsync(id);
                if (val == null)
                {
                    mainForm.AddToLog("Ошибка: параметр " + id.ToString() + " вернулся нулевым.");
                    // The reset, status-word and build-date ids never get a dialog here, and
                    // SkipReadWarnings suppresses it for all ids. ShowParamErrorAsync handles
                    // Retry itself, and its result does not change the value returned.
                    if (!mainForm.SkipReadWarnings &&
                        !(id == VarId.VAR_STATE_RST || id == VarId.VAR_TERMINAL_STATUSWORD || id == VarId.VAR_SW_BUILD_DATE))
                        await ShowParamErrorAsync(id);
                }

            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При запросе параметра " + id.ToString() + " произошла ошибка: " + ex.ToString());
                return null;
            }
            finally
            {
                if (needShowSpinner)
                    SpinnerStop();
            }

            return val;
        }

        /// <summary>
        /// Опрашивает терминал на предмет наличия параметра
        /// </summary>
        /// <param name="id">Идентификатор параметра терминала</param>
        /// <returns>Параметр со значением, если удачно, или null, если ничего</returns>
        public VarIdClass RequestParamValue(VarId id, bool needShowSpinner = true, bool showError = true)
        {
            // Same flow as the byte-list overload but without extra request bytes. showError set
            // to false turns the user dialog into an automatic Cancel.
            VarIdClass val;
            DialogResult dialogRes = DialogResult.None;
            try
            {
                if (needShowSpinner)
                    SpinnerStart();
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    return null;
                }
                val = fortTerminalManager?.GetParamValue(id);
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    return null;
                }
                if (val == null)
                {
                    mainForm.AddToLog(string.Format("Ошибка: параметр {0} вернулся нулевым.", id));
                    val = fortTerminalManager?.GetParamValue(id);
                    if (val == null)
                    {
                        mainForm.AddToLog(string.Format("Ошибка: параметр {0} вернулся нулевым (вторая попытка).", id));

                        if (mainForm.SkipReadWarnings)
                            return val;
                        if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                        {
                            ShowNotConnected();
                            return null;
                        }
                        // With showError false, a non-listed id that fails twice becomes Cancel.
                        // During ReadFromDevice that cancels the bulk read below.
                        // CheckFirmwareType, for example, passes false and can therefore stop a
                        // read in progress.
                        dialogRes = id == VarId.VAR_STATE_RST || id == VarId.VAR_TERMINAL_STATUSWORD || id == VarId.VAR_SW_BUILD_DATE || id == VarId.VAR_HW_VER || id == VarId.PASS_AUTH || id == VarId.VAR_IMEI || id == VarId.VAR_GNSS_MODULE_TYPE ? DialogResult.Retry : (!showError ? DialogResult.Cancel : ShowParamError(id));

                        if (dialogRes == DialogResult.Retry)
                        {
                            val = fortTerminalManager?.GetParamValue(id);
                            if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                            {
                                ShowNotConnected();
                                return null;
                            }
                            if (val == null)
                                val = fortTerminalManager.GetParamValue(id);
                        }
                        else if (dialogRes == DialogResult.Ignore)
                        {
                            mainForm.SkipReadWarnings = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(string.Format("При запросе параметра {0} произошла ошибка: {1}", id, ex));
                return null;
            }
            finally
            {
                if (needShowSpinner)
                    SpinnerStop();
            }

            if (val == null)
            {
                if (dialogRes == DialogResult.Retry)
                {
                    string msg = string.Format("Не удалось прочитать параметр {0}.", id);
                    if (ConfiguratorActivity == FCinterractionType.ReadFromDevice)
                        msg += " Чтение конфигурации отменено.";
                    MessageBox.Show(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                if (ConfiguratorActivity == FCinterractionType.ReadFromDevice && dialogRes != DialogResult.OK && dialogRes != DialogResult.Ignore)
                {
                    ReadingWasCanceledOnError = true;
                    ConfiguratorActivity = FCinterractionType.DoingNothing;
                }
            }

            return val;
        }

        /// <summary>
        /// Returns the dialog result for the caller to act on. Two auth ids are shown with short
        /// labels instead of their enum names.
        /// </summary>
        private DialogResult ShowParamError(VarId id)
        {
            string idName = id.ToString();

            switch (id)
            {
                case VarId.VAR_AUTH_ON:
                    idName = "AUTH_ON";
                    break;
                case VarId.VAR_AUTH_READ_ENABLE:
                    idName = "AUTH_READ_ENABLE";
                    break;
            }

            CustomMessageBox.Buttons buts = CustomMessageBox.Buttons.OKRetry;
            // Cancel is offered only during a bulk read, because only there does it mean stopping
            // the whole read.
            if (ConfiguratorActivity == FCinterractionType.ReadFromDevice)
            {
                buts = CustomMessageBox.Buttons.OKRetryCancel;
            }

            String msg;
            if (id == VarId.VAR_AUTH_STATUS)
                msg = "Не удалось запросить статус авторизации";
            else
                msg = string.Format("Параметр {0} (id={1}) вернулся нулевым", idName, (int)id);

            CustomMessageBox msgBox = new CustomMessageBox("Внимание!", msg, buts);
            DialogResult res = msgBox.ShowDialog();

            return res;
        }

        /// <summary>
        /// Unlike ShowParamError, this acts on the answer itself. Retry asks mainForm to request
        /// and show the parameter again, and Ignore turns on SkipReadWarnings. The dialog is still
        /// modal and blocks until closed.
        /// </summary>
        private async Task ShowParamErrorAsync(VarId id)
        {
            string idName = id.ToString();

            switch (id)
            {
                case VarId.VAR_AUTH_ON:
                    idName = "AUTH_ON";
                    break;
                case VarId.VAR_AUTH_READ_ENABLE:
                    idName = "AUTH_READ_ENABLE";
                    break;
            }

            CustomMessageBox.Buttons buts;
            buts = CustomMessageBox.Buttons.OKRetry;
            if (ConfiguratorActivity == FCinterractionType.ReadFromDevice)
            {
                buts = CustomMessageBox.Buttons.OKRetryCancel;
            }

            String msg;
            if (id == VarId.VAR_AUTH_STATUS)
                msg = "Не удалось запросить статус авторизации";
            else
                msg = string.Format("Параметр {0} (id={1}) вернулся нулевым", idName, (int)id);

            CustomMessageBox msgBox = new CustomMessageBox("Внимание!", msg, buts);
            DialogResult res = msgBox.ShowDialog();
            if (res != DialogResult.Cancel)
            {
                if (res == DialogResult.Retry)
                    await mainForm.RequestAndShowParamAsync(id, true);
                else if (res == DialogResult.Ignore)
                {
                    mainForm.SkipReadWarnings = true;
                }
            }
        }

        /// <summary>
        /// Builds the write-failure dialog. During WriteToDevice it offers only Retry and Cancel,
        /// so OK is not available as an option there.
        /// </summary>
        private DialogResult ShowParamWriteError(VarIdClass val)
        {
            String idName = val.Id.ToString();

            switch (val.Id)
            {
                case VarId.VAR_AUTH_ON:
                    idName = "AUTH_ON";
                    break;
                case VarId.VAR_AUTH_READ_ENABLE:
                    idName = "AUTH_READ_ENABLE";
                    break;
            }

            CustomMessageBox.Buttons buts = CustomMessageBox.Buttons.OKRetry;
            if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
            {
                buts = CustomMessageBox.Buttons.RetryCancel;
            }

            CustomMessageBox msgBox = new CustomMessageBox("Внимание!", "Не удалось записать в терминал параметр " + idName + " (id=" + (int)val.Id + ")", buts);
            DialogResult res = msgBox.ShowDialog();

            return res;
        }

        /// <summary>
        /// Сообщение при обнаружении попытки взаимод. устройством без установки соединения
        /// </summary>
        public void ShowNotConnected()
        {

            // Stays silent while DeviceConnected is true, even if the manager has lost its link.
            // The message language follows mainForm.Config.Language; anything other than Ru gets
            // English.
            if (!DeviceConnected)
            {
                if (mainForm.Config.Language == CurrentLanguage.Ru)
                    MessageBox.Show(
                        "Соединение с терминалом не установлено.",
                        "Ошибка",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1
                    );
                else
                    MessageBox.Show(
                        "Connection with a unit is not established.",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1
                    );
            }
        }

        /// <summary>
        /// Сообщение при обнаружении попытки взаимод. устройством без установки соединения
        /// </summary>
        public void ShowConnectAttemptFailed()
        {

            // Same language and DeviceConnected rules as ShowNotConnected, with a message about a
            // failed connect attempt.
            if (!DeviceConnected)
            {
                if (mainForm.Config.Language == CurrentLanguage.Ru)
                    MessageBox.Show(
                        "Не удалось подключиться к терминалу.",
                        "Ошибка",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1
                    );
                else
                    MessageBox.Show(
                        "Connecting attempt failed.",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1
                    );
            }
        }

        /// <summary>
        /// Sends the reset command and disposes the manager, then finds the main form through the
        /// top-level control of a tab item and removes the TCP device. fortTerminalManager, its
        /// handlers and DeviceConnected are left as they are. A null manager throws, and the catch
        /// logs it.
        /// </summary>
        public void Reset()
        {
            try
            {
                fortTerminalManager.Reset();
                fortTerminalManager.Dispose();

                if (mainForm.MainTabControl.TabPages[0].Items[1].GetVarDataControl().TopLevelControl is mainForm form)
                {
                    form.RemoveTcpDev();
                }


            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при отправке команды перезапуска на терминал с IMEI " + CurrentDevice.GetIMEI() + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// Отправка параметра (с id равным 1-2 или 13-46) на соеденённый терминал
        /// </summary>
        /// <param name="val">Параметр с id от 1 до 46 со значениями из глобальных переменных.</param>
        /// <returns>Принял ли терминал запись параметра</returns>
        public bool SetParamValue(VarIdClass val, bool needShowSpinner = true)
        {
            // Blocking write. Formatting and ignition toggling get no retry; other ids are retried
            // once, then the user is asked. Any final failure resets ConfiguratorActivity, and
            // during WriteToDevice it also sets WritingWasCanceledOnError.
            bool allright = false;
            DialogResult dialogRes = DialogResult.None;
            try
            {
                // This check runs before the spinner starts, so the early return leaves the cursor
                // as it was.
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                        WritingWasCanceledOnError = true;
                    return false;
                }
                if (needShowSpinner)
                    SpinnerStart();
                allright = fortTerminalManager != null && fortTerminalManager.SetParamValue(val);
                if (needShowSpinner)
                    SpinnerStop();
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                        WritingWasCanceledOnError = true;
                    return false;
                }

                // The format command reports its own outcome in a message box and is not retried.
                // The ignition toggle is neither reported nor retried.
                switch (val.Id)
                {
                    case VarId.VAR_BLACKBOX_NEED_FORMATTING:
                        if (allright)
                        {
                            MessageBox.Show(
                                "Форматирование черного ящика прошло успешно",
                                "Внимание!",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1
                            );
                        }
                        else
                        {
                            MessageBox.Show(
                                "При форматировании черного ящика произошла ошибка. Проверьте наличие внешнего питания.",
                                "Ошибка",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand,
                                MessageBoxDefaultButton.Button1);
                        }
                        break;
                    case VarId.VAR_TOGGLE_IGNITION:
                        break;
                    default:
                        if (!allright)
                        {
                            mainForm.AddToLog("При записи параметра " + val.Name + " произошла ошибка");
                            // Second attempt, made at once after the failure is logged and before
                            // the user is involved.
                            allright = fortTerminalManager != null && fortTerminalManager.SetParamValue(val);
                            if (!allright)
                            {
                                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                                {
                                    ShowNotConnected();
                                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                                        WritingWasCanceledOnError = true;
                                    return false;
                                }
                                mainForm.AddToLog("При записи параметра " + val.Name + " произошла ошибка (вторая попытка).");
                                dialogRes = ShowParamWriteError(val);
                                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                                {
                                    ShowNotConnected();
                                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                                        WritingWasCanceledOnError = true;
                                    return false;
                                }
                                // Only Retry makes a third attempt. OK or Cancel leave allright
                                // false, and the handling below then ends the write.
                                if (dialogRes == DialogResult.Retry)
                                {
                                    allright = fortTerminalManager != null && fortTerminalManager.SetParamValue(val);
                                }
                            }
                        }
                        break;
                }
               
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(string.Format("При попытке отправки переменной id={0} в терминал на запись произошла ошибка: {1}", val.IdNum, ex.ToString()));
            }

            // Lets a bulk write record how far it got: only successes during WriteToDevice move
            // this marker.
            if (allright && ConfiguratorActivity == FCinterractionType.WriteToDevice)
                LastWrittenParam = val.Id;

            // Applies to every id, including the format and ignition cases and calls made outside
            // a bulk write. For example, a failed ignition toggle during ReadFromDevice still
            // resets ConfiguratorActivity to DoingNothing.
            if (!allright)
            {
                if (dialogRes == DialogResult.Retry)
                {
                    string msg = "Не удалось записать параметр " + val.Name + ".";
                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                        msg += " Запись конфигурации отменена.";
                    MessageBox.Show(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                {
                    WritingWasCanceledOnError = true;
                }
                ConfiguratorActivity = FCinterractionType.DoingNothing;

            }
            return allright;
        }

        /// <summary>
        /// Отправка параметра (с id равным 1-2 или 13-46) на соеденённый терминал
        /// </summary>
        /// <param name="val">Параметр с id от 1 до 46 со значениями из глобальных переменных.</param>
        /// <returns>Принял ли терминал запись параметра</returns>
        public bool SetParamValueWithAnswer(VarIdClass val, out VarIdClass result,bool needShowSpinner = true)
        {
            // Same flow as SetParamValue, but a call counts as answered when it succeeded or when
            // result is not null. It can therefore return false with result set, and in that case
            // there is no retry, dialog or cancel flag. LastWrittenParam is not updated here.
            result = null;
            bool allright = false;
            DialogResult dialogRes = DialogResult.None;
            try
            {
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                        WritingWasCanceledOnError = true;
                    return false;
                }
                if (needShowSpinner)
                    SpinnerStart();
                allright = fortTerminalManager != null && fortTerminalManager.SetParamValueWithAnswer(val, out result);
                if (needShowSpinner)
                    SpinnerStop();
                if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                {
                    ShowNotConnected();
                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                        WritingWasCanceledOnError = true;
                    return false;
                }

                if (!allright && result == null)
                {
                    mainForm.AddToLog("При записи параметра " + val.Name + " произошла ошибка");
                    allright = fortTerminalManager != null && fortTerminalManager.SetParamValueWithAnswer(val, out result);
                    if (!allright && result == null)
                    {
                        if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                        {
                            ShowNotConnected();
                            if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                                WritingWasCanceledOnError = true;
                            return false;
                        }
                        mainForm.AddToLog("При записи параметра " + val.Name + " произошла ошибка (вторая попытка).");
                        dialogRes = ShowParamWriteError(val);
                        if (!DeviceConnected || fortTerminalManager == null || fortTerminalManager.fortTerminal == null || fortTerminalManager.fortTerminal.isConnect == false)
                        {
                            ShowNotConnected();
                            if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                                WritingWasCanceledOnError = true;
                            return false;
                        }
                        if (dialogRes == DialogResult.Retry)
                        {
                            allright = fortTerminalManager != null && fortTerminalManager.SetParamValueWithAnswer(val, out result);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                mainForm.AddToLog(string.Format("При попытке отправки переменной id={0} в терминал на запись произошла ошибка: {1}", val.IdNum, ex));
            }

            if (!allright && result == null)
            {
                if (dialogRes == DialogResult.Retry)
                {
                    string msg = "Не удалось записать параметр " + val.Name + ".";
                    if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                        msg += " Запись конфигурации отменена.";
                    MessageBox.Show(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                if (ConfiguratorActivity == FCinterractionType.WriteToDevice)
                {
                    WritingWasCanceledOnError = true;
                }
                ConfiguratorActivity = FCinterractionType.DoingNothing;

            }
            return allright;
        }

        /// <summary>
        /// No guard: with no manager this throws to the caller, unlike GetExtendedState, which
        /// returns null.
        /// </summary>
        public MTInfo GetState()
        {
            return fortTerminalManager.GetTerminalState();
        }

        public async Task<MTInfo> GetStateAsync()
        {
            return await fortTerminalManager.GetTerminalStateAsync();
        }

        /// <summary>
        /// Returns null while DeviceConnected is false; otherwise it returns the manager's raw
        /// extended-state bytes.
        /// </summary>
        public byte[] GetExtendedState()
        {
            if (DeviceConnected)
                return fortTerminalManager.GetExtendedTerminalState();
            else
                return null;
        }

        public async Task<byte[]> GetExtendedStateAsync()
        {
            if (DeviceConnected)
                return await fortTerminalManager.GetExtendedTerminalStateAsync();
            else
                return null;
        }

        /// <summary>
        /// Включить значок загрузки
        /// </summary>
        public static void SpinnerStart() => Cursor.Current = Cursors.WaitCursor;

        /// <summary>
        /// Отключить значок загрузки
        /// </summary>
        public static void SpinnerStop() => Cursor.Current = Cursors.Arrow;

        /// <summary>
        /// The progress bar range is 0 to the file length in bytes, and fortTerminal_StateChanged
        /// sets the bar's value from each Processing event. Every outcome clears the bar, and every
        /// failure also shows a message box.
        /// </summary>
        public bool UploadFirmWare(byte[] file, string filePath)
        {
            try
            {
                DateTime dt = DateTime.Now;

                mainForm.MainProgressBar.SetMinMaxAndValue(0, file.Length, 0);

                FWUpdateResult res = fortTerminalManager.UploadFirmWare(file, filePath);
                if (res == FWUpdateResult.Ok)
                {
                    // Records that a new firmware image has just been loaded; elapsed time is
                    // logged in seconds with one decimal place.
                    FirmwareWasJustUpdated = true;
                    mainForm.AddToLog("Прошивка обновлена успешно (" + (DateTime.Now - dt).TotalSeconds.ToString("0.0") + " s.)");
                    mainForm.MainProgressBar.Clear();
                    return true;
                }
                else
                {
                    String resTxt;
                    // Maps each known failure code to a short Russian reason; any other code
                    // becomes an unknown error.
                    switch (res)
                    {
                        case FWUpdateResult.Unsupported:
                            resTxt = "неподдерживаемый терминал.";
                            break;
                        case FWUpdateResult.HWMissmatch:
                            resTxt = "HW версия в файле и терминале различается.";
                            break;
                        case FWUpdateResult.Format:
                            resTxt = "ошибка при форматировании прошивки. Проверьте наличие внешнего питания.";
                            break;
                        default:
                            resTxt = "неизвестная ошибка.";
                            break;
                    }
                    mainForm.AddToLog("Не удалось обновить прошивку: " + resTxt);
                    mainForm.MainProgressBar.Clear();
                    MessageBox.Show("При обновлении прошивки произошла ошибка: " + resTxt, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При обновлении прошивки произошла внутренняя ошибка: " + ex.ToString());
                MessageBox.Show("При обновлении прошивки произошла неизвестная ошибка.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return false;
            }
        }

        /// <summary>
        /// Same steps as UploadFirmWare, with the manager's upload awaited instead of blocking.
        /// </summary>
        public async Task<bool> UploadFirmWareAsync(byte[] file, string filePath)
        {
            try
            {
                DateTime dt = DateTime.Now;

                mainForm.MainProgressBar.SetMinMaxAndValue(0, file.Length, 0);

                

                FWUpdateResult res = await fortTerminalManager.UploadFirmWareAsync(file, filePath);
                if (res == FWUpdateResult.Ok)
                {
                    FirmwareWasJustUpdated = true;
                    mainForm.AddToLog("Прошивка обновлена успешно (" + (DateTime.Now - dt).TotalSeconds.ToString("0.0") + " s.)");
                    mainForm.MainProgressBar.Clear();
                    return true;
                }
                else
                {
                    String resTxt;
                    switch (res)
                    {
                        case FWUpdateResult.Unsupported:
                            resTxt = "неподдерживаемый терминал.";
                            break;
                        case FWUpdateResult.HWMissmatch:
                            resTxt = "HW версия в файле и терминале различается.";
                            break;
                        case FWUpdateResult.Format:
                            resTxt = "ошибка при форматировании прошивки. Проверьте наличие внешнего питания.";
                            break;
                        default:
                            resTxt = "неизвестная ошибка.";
                            break;
                    }
                    mainForm.AddToLog("Не удалось обновить прошивку: " + resTxt);
                    mainForm.MainProgressBar.Clear();
                    MessageBox.Show("При обновлении прошивки произошла ошибка: " + resTxt, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При обновлении прошивки произошла внутренняя ошибка: " + ex.ToString());
                MessageBox.Show("При обновлении прошивки произошла неизвестная ошибка.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return false;
            }
        }

        /// <summary>
        /// Handles the manager's StateChanged events. Only Processing is acted on: descr is parsed
        /// as the new progress value, varId is ignored, and a descr that does not parse is logged.
        /// </summary>
        void fortTerminal_StateChanged(ManagerState newState, VarId varId, string descr)
        {
            try
            {
                // DoEvents runs pending window messages before and after the update so the bar can
                // repaint. It also lets queued user input run inside this handler.
                Application.DoEvents();
                if (newState == ManagerState.Processing)
                {
                    try
                    {
                        mainForm.MainProgressBar.SetValue(int.Parse(descr));
                    }
                    catch (Exception ex)
                    {
                        mainForm.AddToLog("Произошла ошибка при установлении значения ProgressBar: " + ex.ToString());
                    }
                }
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Произошла общая ошибка при установлении значения ProgressBar: " + ex.ToString());
            }
        }

        /// <summary>
        /// Получить составной заголовок программы: версия + серийный номер + модель, если подключён терминал
        /// </summary>
        /// <returns></returns>
        public string GetMainFormHeadline()
        {
            // Builds the title: configurator version, a fixed run of spaces, then connected model,
            // HW and SW, or the file's HW when reading a file or creating a configuration.
            // Otherwise it shows a fixed FORT-114 label. On an exception it logs and returns an
            // empty string.
            string res = string.Empty;
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append(mainForm.GetConfiguratorVersion());
                sb.Append("                                                            ");
                if (DeviceConnected)
                {
                    sb.Append(HardWareVersion.GetModel());
                    sb.Append(" (hw " + HardWareVersion.TrackerHWNumber + ")");


                    sb.Append(GetVersionForHeader());

                }
                else if((ConfiguratorActivity == FCinterractionType.ReadFromFile || ConfiguratorActivity == FCinterractionType.CreateConfiguration) && !HardWareVersion.FileHWEmpty)
                {
                    sb.Append("File: HW " + HardWareVersion.FileHWFull);
                }
                else
                    sb.Append("               HW 05.20 (FORT-114)");

                
               
                
                res = sb.ToString();
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При формировании заголовка для главной формы произошла ошибка: " + ex.ToString());
            }

            return res;
        }

        public string GetVersionForHeader()
        {
            try
            {
                // An empty or null version string leaves the SW part out of the title instead of
                // showing a bare " v ".
                if (string.IsNullOrEmpty(SoftWareVersion.fullString))
                    return string.Empty;
                return " v " + SoftWareVersion.fullString;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При получении версии ПО для заголовка программы произошла ошибка: " + ex.ToString());
                return string.Empty;
            }
        }

        public void StartCANScanner()
        {
            try
            {
                // A new modal scanner is built over the current manager on each call, and
                // CanScanner is replaced by it.
                CanScanner = new CANScannerForm(fortTerminalManager);
                CanScanner.ShowDialog();
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При запуске CAN Scanner в текущем соединении произошла ошибка: " + ex.ToString());
            }
        }

        public void CloseCanScanner()
        {
            // Checks for any open CANScannerForm but then stops the test on CanScanner, the
            // instance kept by StartCANScanner.
            if (System.Windows.Forms.Application.OpenForms.OfType<CANScannerForm>().Any())
            {
                CanScanner.canScannerTest1.ForceStop();
            }
        }

        public string GetHW()
        {
            // Both branches overwrite this initial value, so the result is always the tracker
            // number or the file number.
            string result = FCconstants.FORT_114_HW;

            if (DeviceConnected)
            {
                result = HardWareVersion.TrackerHWNumber;
            }
            else
            {
                result = HardWareVersion.FileHWNumber;
            }

            return result;
        }

        /// <summary>
        /// Returns true after showing the warning, so callers can stop before working with a
        /// connected UVEOS ERA terminal whose firmware is not marked as limited monitoring.
        /// </summary>
        public bool ShowErrorIfNeedToUpdateFirmware()
        {
            if (!IsLimitedMonitoringFirmware && IsEraGlonassTerminalConnected && IsUveosTerminal)
            {
                MessageBox.Show(
                    "Для взаимодействия с терминалом обновите прошивку!",
                    "Внимание!",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1
                );

                return true;
            }
            return false;
        }

        public void CheckFirmwareType()
        {
            VarIdClass fwType = RequestParamValue(VarId.VAR_FIRMWARE_TYPE, true, false);
            // The byte-count check keeps GetIntData from running on an empty answer. Any value of
            // 1000 or above sets the flag; showError is false, so a failure during a bulk read
            // cancels that read.
            if (fwType != null && fwType.GetBytes().Count != 0 && fwType.GetIntData() >= 1000)
            {
                IsLimitedMonitoringFirmware = true;
            }
        }

        public async Task CheckFirmwareTypeAsync()
        {
            VarIdClass fwType = await RequestParamValueAsync(VarId.VAR_FIRMWARE_TYPE, true);
            // The async form sets the flag only for exactly 1001 and may show the async error
            // dialog.
            if (fwType != null && fwType.GetBytes().Count != 0 && fwType.GetIntData() == 1001)
            {
                IsLimitedMonitoringFirmware = true;
            }
        }

        /// <summary>
        /// Возвращает номер используемой прошивки. В случае, если терминал не подключён - возвращает последнюю версию.
        /// </summary>
        /// <returns></returns>
        public double GetMainSW()
        {
			
            // When disconnected, the result is the fixed 1.67 rather than whatever SoftWareVersion
            // holds.
            double result = 1.67;

            if (DeviceConnected)
            {
                result = SoftWareVersion.Main;
            }

            return result;
        }

        /// <summary>
        /// Возвращает номер беты используемой прошивки. В случае, если терминал не подключён - возвращает последнюю версию.
        /// </summary>
        /// <returns></returns>
        public uint GetBetaSW()
        {
            // When disconnected, the result is the fixed beta 17.
            uint result = 17;

            if (DeviceConnected)
            {
                result = SoftWareVersion.Beta ;
            }

            return result;
        }

        /// <summary>
        /// Set by the GNSS module requests. Terminals below the firmware thresholds there get UBLOX
        /// without being queried.
        /// </summary>
        public GNSSModules GNSSModule;

        public bool RequestGNSSModuleType(bool showError = true)
        {
            // 114, E, S and WiFi types query the module from 1.69 beta 49. M, EM and Plus types
            // query it from 1.68 beta 6. For example, a Fort114SType on 1.69 beta 40 gets UBLOX
            // with no request sent.
            bool l0 = (FortType is Fort114Type
                    || FortType is Fort114EType
                    || FortType is Fort114SType
                    || FortType is Fort114WiFiType)
                    && ((SoftWareVersion.Main == 1.69 && SoftWareVersion.Beta >= 49) || SoftWareVersion.Main > 1.69);
            bool l1 = (FortType is Fort114MType
                    || FortType is Fort114EMType
                    || FortType is Fort114PlusType)
                    && ((SoftWareVersion.Main == 1.68 && SoftWareVersion.Beta >= 6) || SoftWareVersion.Main > 1.68);
            if (l0 || l1)
            {
                VarIdClass gnss = RequestParamValue(VarId.VAR_GNSS_MODULE_TYPE, true, showError);
                // A failed request logs and returns false, leaving GNSSModule at its previous
                // value.
                if (gnss == null)
                {
                    mainForm.AddToLog("Терминал не отвечает на запрос типа GNSS модуля");
                    return false;
                }
                GNSSModule = (GNSSModules)gnss?.GetIntData();
            }
            else
                GNSSModule = GNSSModules.UBLOX;
            return true;
        }

        /// <summary>
        /// Same thresholds as RequestGNSSModuleType. It has no result value, so callers learn of a
        /// failure only from the log.
        /// </summary>
        public async Task RequestGNSSModuleTypeAsync()
        {
            bool l0 = (FortType is Fort114Type
                    || FortType is Fort114EType
                    || FortType is Fort114SType
                    || FortType is Fort114WiFiType)
                    && ((SoftWareVersion.Main == 1.69 && SoftWareVersion.Beta >= 49) || SoftWareVersion.Main > 1.69);
            bool l1 = (FortType is Fort114MType
                    || FortType is Fort114EMType
                    || FortType is Fort114PlusType)
                    && ((SoftWareVersion.Main == 1.68 && SoftWareVersion.Beta >= 6) || SoftWareVersion.Main > 1.68);
            if (l0 || l1)
            {
                VarIdClass gnss = await RequestParamValueAsync(VarId.VAR_GNSS_MODULE_TYPE, true);
                if (gnss == null)
                {
                    mainForm.AddToLog("Терминал не отвечает на запрос типа GNSS модуля");
                    return;
                }
                GNSSModule = (GNSSModules)gnss.GetIntData();
            }
            else
                GNSSModule = GNSSModules.UBLOX;
        }

        /// <summary>
        /// Only acts on connected terminals that have auth support; every other case returns true
        /// and leaves CurrentAuthState alone. The returned status string is mapped to RW, RnoW or
        /// noRnoW, with any unknown string treated as noRnoW, and the unlock button image is
        /// updated only after a successful answer.
        /// </summary>
        public bool RequestAuthStatus(bool showError = true)
        {
            if (IsFort114MWithAuth && DeviceConnected)
            {
                VarIdClass authStatus = RequestParamValue(VarId.VAR_AUTH_STATUS, true, showError);
                // With no answer, a session whose first state was RW keeps RW and logs; any other
                // session drops to noRnoW. The unlock button image is not updated on this path.
                if (authStatus == null)
                {
                    if (FirstAuthState != AuthState.RW)
                    {
                        CurrentAuthState = AuthState.noRnoW;
                    }
                    else
                    {
                        CurrentAuthState = AuthState.RW;
                        mainForm.AddToLog("Терминал не отвечает");
                    }
                    return false;
                }
                switch (authStatus.GetStringData())
                {
                    case "RW":
                        CurrentAuthState = AuthState.RW;
                        break;
                    case "R-":
                        CurrentAuthState = AuthState.RnoW;
                        break;
                    case "--":
                        CurrentAuthState = AuthState.noRnoW;
                        break;
                    default:
                        CurrentAuthState = AuthState.noRnoW;
                        break;
                }
                mainForm.SetUnlockButtonImg(CurrentAuthState);
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Same mapping as RequestAuthStatus, but the async request path is used and there is no
        /// result value.
        /// </summary>
        public async Task RequestAuthStatusAsync(bool firstTry = true)
        {
            if (IsFort114MWithAuth && DeviceConnected)
            {
                VarIdClass authStatus = await RequestParamValueAsync(VarId.VAR_AUTH_STATUS, true);
                if (authStatus == null)
                {
                    if (FirstAuthState != AuthState.RW)
                    {
                        CurrentAuthState = AuthState.noRnoW;
                    }
                    else
                    {
                        CurrentAuthState = AuthState.RW;
                        mainForm.AddToLog("Терминал не отвечает");
                    }
                    return;
                }
                switch (authStatus.GetStringData())
                {
                    case "RW":
                        CurrentAuthState = AuthState.RW;
                        break;
                    case "R-":
                        CurrentAuthState = AuthState.RnoW;
                        break;
                    case "--":
                        CurrentAuthState = AuthState.noRnoW;
                        break;
                    default:
                        CurrentAuthState = AuthState.noRnoW;
                        break;
                }
                mainForm.SetUnlockButtonImg(CurrentAuthState);
            }
        }

        /// <summary>
        /// Queries the terminal on every call, then compares by AuthState's declared order: a
        /// current state declared before minRequiredAuthState means authentication is needed. A
        /// failed query still compares against the fallback state RequestAuthStatus left.
        /// </summary>
        public bool AuthRequired(AuthState minRequiredAuthState)
        {
            if (DeviceConnected && IsFort114MWithAuth)
            {
                RequestAuthStatus();
                return CurrentAuthState < minRequiredAuthState;
            }
            else
                return false;
        }

        public bool IsAccessControlActive()
        {
            if (!IsFort114MWithAuth)
                return false;
            else
                return RequestParamValue(VarId.VAR_AUTH_ON, true, true)?.GetIntData() == 11235;
        }

        public async Task<bool> IsAccessControlActiveAsync()
        {
            if (!IsFort114MWithAuth)
                return false;
            else
                return (await RequestParamValueAsync(VarId.VAR_AUTH_ON, true))?.GetIntData() == 11235;
        }

        public bool RequestMaxFiltersCount()
        {
            if (CANFiltersSupported)
            {
                VarIdClass maxFilters = RequestParamValue(VarId.VAR_CAN_FILTERS_CONTROL_MASK, true, false);
                if (maxFilters == null)
                {
                    return false;
                }

                List<byte> data = maxFilters.GetBytes();
                // The count is taken from byte 18 of the payload; a payload shorter than 19 bytes
                // makes the List indexer throw to the caller.
                maxCanFiltersReaded = data[18];
            }
            return true;
        }

        public bool CheckIfCANFiltersSupported()
        {
            // Reads four version-table values in order and stops at the first one that gets no
            // answer, clearing the flag. Disconnected or non-EGMT sessions return true with the
            // flag unchanged.
            if (IsFort112EGMT() && DeviceConnected)
            {
                VarIdClass v1 = RequestParamValue(VarId.VAR_VER_TABLE_MAIN_1, true, false);
                if (v1 == null)
                {
                    canFiltersSupported = false;
                    mainForm.AddToLog("Терминал не отвечает");
                    return false;
                }

                VarIdClass v2 = RequestParamValue(VarId.VAR_VER_TABLE_MAIN_2, true, false);
                if (v2 == null)
                {
                    canFiltersSupported = false;
                    mainForm.AddToLog("Терминал не отвечает");
                    return false;
                }

                VarIdClass v3 = RequestParamValue(VarId.VAR_VER_TABLE_MAIN_3, true, false);
                if (v3 == null)
                {
                    canFiltersSupported = false;
                    mainForm.AddToLog("Терминал не отвечает");
                    return false;
                }

                VarIdClass v4 = RequestParamValue(VarId.VAR_VER_TABLE_MAIN_4, true, false);
                if (v4 == null)
                {
                    canFiltersSupported = false;
                    mainForm.AddToLog("Терминал не отвечает");
                    return false;
                }

                uint val1 = v1.GetUIntData();
                uint val2 = v2.GetUIntData();
                uint val3 = v3.GetUIntData();
                uint val4 = v4.GetUIntData();

                // Support is reported only when all four values equal these exact constants; any
                // other combination sets the flag to false.
                canFiltersSupported = val1 == 92 && val2 == 180 &&
                    val3 == 130 && val4 == 115;
            }

            return true;
        }

        public bool RequestEcallStatus()
        {
            // Only connected FORT-112 EGMT or EGM terminals are queried. This must run before
            // IsUveos or IsAsnTerminal for their EGMTType branches to be meaningful.
            if ((IsFort112EGMT() && DeviceConnected) || (IsFort112EGM() && DeviceConnected))
            {
                VarIdClass state = RequestParamValue(VarId.VAR_ECALL_STATE, true, false);
                if (state == null)
                {
                    EGMTType = EGMTType.UNKNOWN;
                    mainForm.AddToLog("Терминал не отвечает");
                    return false;
                }
                else
                    EGMTType = (EGMTType)state.GetIntData();
            }
            return true;
        }

        public bool RequestWifiVer(bool showError = true)
        {
            // Queried only for WiFi 114 terminals on 1.70 beta 28 or later; every other case
            // returns true without a request.
            if (FortType is Fort114WiFiType
                     && (SoftWareVersion.Main == 1.70 && SoftWareVersion.Beta >= 28 || SoftWareVersion.Main > 1.70))
            {
                VarIdClass SWWifiVar = RequestParamValue(VarId.VAR_WIFI_VER, true, showError);
                if (SWWifiVar == null)
                {
                    mainForm.AddToLog("Терминал не отвечает на запрос типа версии WIFI-модуля");
                    return false;
                }
                // The version is pushed into the main tab control first, then parsed to decide
                // whether to recommend a module update; only a failed request returns false.
                mainForm.MainTabControl.SetValue(SWWifiVar, false);
                WifiSWVersion wifiVer = new WifiSWVersion(SWWifiVar.GetStringData());
                if (wifiVer.VersionShouldBeUpdated)
                    MessageBox.Show("В WIFI-модуле терминала установлена устаревшая версия прошивки. Рекомендуется обновить её через утилиту Wifi Updater.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return true;
        }
    }
}
