/*
 * Watches for terminals through a FortWatcher and keeps a device combo box of visible IMEIs in
 * step as devices appear and disappear. On a new device it can ask the user whether to connect. It
 * then either keeps the data already shown for the last device or replaces CurrentInterraction
 * with a fresh one and rebuilds the interface. After connecting, it sets the binary-save menu
 * item, the packet size limits and the CAN scanner button from the hardware model. Disconnect,
 * reset, TCP removal and language switching update the same controls. The static AddToLog and
 * AddToHistory append to daily files. The parameterless constructor must run first, since it
 * creates the log directory that AddToLog writes into.
 */
using GarvaBex.Properties;
using ObvaTro;
using VelteVik;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    public partial class mainForm : Form
    {
        /// <summary>
        /// Static handle to the form; the parameterless constructor assigns it as its last step, so
        /// it is set only when every earlier step of construction succeeded.
        /// </summary>
        public static mainForm MainFormObj;
        /// <summary>
        /// Static tab control that ClearInterface and the progress handler reach without a form
        /// instance; it must be assigned before either is used.
        /// </summary>
        public static FCtabControl MainTabControl;
        public static FCprogressBar MainProgressBar;

        private Dictionary<string, UniqueParam> uniqueParams;
        /// <summary>
        /// Source of the connect, disconnect and log events; FortWatcherSettings subscribes to them
        /// and starts its polling.
        /// </summary>
        private FortWatcher fortWatcher = new FortWatcher();
        /// <summary>
        /// Backing store for CmBDeviceList; after each Add or Remove, DevicesIMEIs is bound again
        /// as the combo box DataSource so the list shows the change.
        /// </summary>
        private VisibleDevices visibleDevicesList = new VisibleDevices();

        /// <summary>
        /// Default version values; DefaultHWver is also a case label in HideCANScanner, so it has
        /// to stay a compile-time constant.
        /// </summary>
        public const double DefaultSWverMain = 1.7;
        public const int DefaultSWverSecond = 99;
        public const string DefaultHWver = "05.20";

        

        ToolTip PacketSizeToolTip;

        public bool[] OneWireFiltersActive = new bool[8];
        bool Blinking;
        bool Warning;
        public bool Conflict;
        public bool CanConflict;
        public bool UserNotificationSelected;
        public bool UserNotificationEnabled;
        public uint ActiveUserNotification;
        public bool OldCanParameterActive;


        private ToolTip writeAllParamsTT;

        /// <summary>
        /// Progress reports are forwarded to the static MainProgressBar, so that bar must exist
        /// before anything reports.
        /// </summary>
        private Progress<int> progressHandler = new Progress<int>(value =>
        {
            // Two calls follow: the first passes the reported value and the second passes one
            // less. A report of 50 therefore ends with SetValue(49).
            MainProgressBar.SetValue(value);
            MainProgressBar.SetValue(value - 1);
        });
        /// <summary>
        /// startsWithConfig and configFileFromArgs are set only by the constructor that takes
        /// command-line arguments.
        /// </summary>
        bool startsWithConfig;
        string configFileFromArgs;
        int bProtectedMode;
        int bEnableProtectedModeAppContainer;
        private bool ClearingInterface;
        private CancellationTokenSource readCancelationToken;
        private CancellationTokenSource writeCancelationToken;
        public Debug debug;
        private List<byte> binConfiguration;
        private ushort paramsWritten;
        private bool tcpListeningActive;

        private IContainer components;
        private Button button1;
        private Button ConnectBtn;
        private System.Windows.Forms.Timer timerForFillingInterface;
        private Panel bottomPanel;
        private BackgroundWorker ReadBackgroundWorker;
        private OpenFileDialog openConfigFileDialog;
        private BackgroundWorker readFromFileBackgroundWorker;
        private SaveFileDialog saveFileDialog;
        private Panel panel1;
        private Button BtnWriteToDevice;
        private Button BtnReadFromDevice;
        private Button BtnReset;
        private Button BtnConnect;
        private ComboBox CmBDeviceList;
        private Button BtnWriteToFile;
        private Button BtnReadFromFile;
        private Button BtnCreateFile;
        private BackgroundWorker writeToFileBackgroundWorker;
        private BackgroundWorker WriteBackgroundWorker;
        private Panel itemsPanel;
        private CheckBox cbListenTCP;
        private NumericUpDown nUDportTCP;
        private Label IMEIlable;
        private ProgressBar ProgressBarMain;
        private Button BtnLang;
        private Button BtnCANScanner;
        private Button BtnOpenInstruction;
        private Label PacketSize;
        private Label PacketSizeLabel;
        private Panel PacketSizePanel;
        private Button DebugBtn;
        private Button settingsBtn;
        private Button SaveBinCfg;
        private BackgroundWorker writeBinFileWorker;
        private Button NewsButton;
        private BackgroundWorker newsDownloaderWorker;
        private ContextMenuStrip SaveConfigOptions;
        private ToolStripMenuItem SaveConfig;
        private ToolStripMenuItem SaveBinConfig;
        private ImageList SaveConfigImageList;
        private Button button2;
        private Button CancelRWButton;
        private Button button3;
        private Button UnlockButton;
        private ContextMenuStrip TcpConnection;
        private ToolStripMenuItem TcpServerConnection;
        private ToolStripMenuItem TcpClientConnection;
        private Button button4;
        private Label label1;
        private Button TcpConnectButton;

        /// <summary>
        /// Chained to the parameterless constructor, so the log directory and all controls exist
        /// before the arguments are examined. A null args array throws on Length; the catch logs it
        /// and the form stays usable.
        /// </summary>
        public mainForm(string[] args) : this()
        {
            try
            {
                // Only the first argument is read, as the config file path; any others are
                // ignored.
                if (args.Length > 0)
                {
                    // без файла наблюдение за устройствами запускается после проверки новостей
                    FortWatcherSettings();
                    startsWithConfig = true;
                    // Если конфигуратор запущен с открытым конфигурационным файлом, то он откроется после построения интерфейса
                    configFileFromArgs = args[0];
                }
                
            }
            catch (Exception ex)
            {
                AddToLog("При инициализации формы произошла ошибка" + ex.ToString());
            }
        }

        /// <summary>
        /// The order of steps matters: the log directory is created before InitializeComponent, so
        /// a failure while building controls can still be written by AddToLog in the catch.
        /// </summary>
        public mainForm()
        {
            try
            {
                CreateLogDirectories();
                InitializeComponent();
                ToolTipsSettings();
                MainFormObj = this;
            }
            catch (Exception ex)
            {
                AddToLog("При инициализации формы произошла ошибка" + ex.ToString());
            }
           
        }

        /// <summary>
        /// Creates only LogsDirectory; the history directory used by AddToHistory is not created
        /// here.
        /// </summary>
        private void CreateLogDirectories()
        {
            if (!System.IO.Directory.Exists(LogsDirectory))
            {
                System.IO.Directory.CreateDirectory(LogsDirectory);
            }
        }

        /// <summary>
        /// Every step uses null-conditional access. A missing tab, a missing driving-style control,
        /// or a control that is not an FCcomboBox all make the call do nothing instead of throwing.
        /// </summary>
        private void LoadDrivingStyleConfigs()
        {
            var styleTab = GetTabPage(TabPages.DrivingStyle);
            var styleControls = styleTab?.GetProperTabItems(false);
            ((styleControls?.Find(x => x.VarIdObject.Id == VarId.FORT_PARAM_DRIVING_STYLE_PROFILE)) as FCcomboBox)?.FillDrivingStyleProfiles();
        }

        /// <summary>
        /// Runs the text through CulturalTransform.ReplaceSeparator before Double.Parse. Any
        /// exception, for example from empty or non-numeric input, is swallowed and 0.0 is
        /// returned, so callers cannot tell a bad string from a real zero.
        /// </summary>
        public static double StringToDouble(string s)
        {
            try
            {
                return Double.Parse(CulturalTransform.ReplaceSeparator(s));
            }
            catch { }
            return 0.0;
        }

        /// <summary>
        /// Handlers are attached before the poll timer starts, so no event raised by the first poll
        /// is lost. Each call adds another subscription, so calling this twice would run every
        /// handler twice per event.
        /// </summary>
        private void FortWatcherSettings()
        {
            fortWatcher.LogAdded += AddToLog;
            fortWatcher.DeviceConnected += FortManager_DeviceConnected;
            fortWatcher.DeviceDisconnected += FortManager_DeviceDisconnected;
            fortWatcher.StartPollTimer(500);
        }

        /// <summary>
        /// Each control gets its own ToolTip with the same timing (3000 auto-pop, 300 initial, 500
        /// reshow). Only writeAllParamsTT and PacketSizeToolTip are kept in fields, so code outside
        /// this method can reach just those two.
        /// </summary>
        private void ToolTipsSettings()
        {
            int autoPopDelay = 3000;
            int initialDelay = 300;
            int reShowDelay = 500;


            ToolTip connectToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            connectToolTip.SetToolTip(BtnConnect, "Подключить/отключить терминал");
            ToolTip resetToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            resetToolTip.SetToolTip(BtnReset, "Перезапустить терминал");
            ToolTip readFromDeviceToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            readFromDeviceToolTip.SetToolTip(BtnReadFromDevice, "Считать все параметры из терминала");
            // ShowAlways lets this tooltip appear even when the form is not the active window.
            writeAllParamsTT = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay, ShowAlways = true };
            writeAllParamsTT.SetToolTip(BtnWriteToDevice, "Записать все параметры в терминал");
            ToolTip createToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            createToolTip.SetToolTip(BtnCreateFile, "Создать конфигурацию терминала");
            ToolTip readFromFileToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            readFromFileToolTip.SetToolTip(BtnReadFromFile, "Открыть конфигурацию терминала из файла");
            ToolTip writeToFileToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            writeToFileToolTip.SetToolTip(BtnWriteToFile, "Сохранить конфигурацию терминала в файл");
            ToolTip CanScannerToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            CanScannerToolTip.SetToolTip(BtnCANScanner, "CAN Scanner");
            ToolTip DebugToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            DebugToolTip.SetToolTip(DebugBtn, "Отладка");
            ToolTip ChangeLangToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            ChangeLangToolTip.SetToolTip(BtnLang, "Изменить язык");
            ToolTip ListenTCPToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            ListenTCPToolTip.SetToolTip(cbListenTCP, "Ожидать подключение по TCP");
            ToolTip helpToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            helpToolTip.SetToolTip(BtnOpenInstruction, "Руководство по конфигурированию");
            ToolTip settingsToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            settingsToolTip.SetToolTip(settingsBtn, "Настройки");
            ToolTip newsToolTip = new ToolTip() { AutoPopDelay = autoPopDelay, InitialDelay = initialDelay, ReshowDelay = reShowDelay };
            newsToolTip.SetToolTip(NewsButton, "Новости");

            //PacketSizeToolTip
            {
                // Created with the same timing but no text, and nothing here attaches it to a
                // control.
                PacketSizeToolTip = new ToolTip() { AutoPopDelay = 3000, InitialDelay = 300, ReshowDelay = 500 };
            }
        }
        #region Connect/Disconnect


        /// <summary>
        /// Adds each left- or right-connector device to the device list and, if nothing is
        /// connected yet, offers to connect it. Off the UI thread, the call re-enters itself
        /// through Invoke. Invoke is synchronous, so the calling thread waits until every message
        /// box below has been answered.
        /// </summary>
        private void FortManager_DeviceConnected(FortDevice fortDevice)
        {
            if (InvokeRequired)
            {
                var newDelegate = new MethodInvoker(() => { FortManager_DeviceConnected(fortDevice); });
                Invoke(newDelegate);
                return;
            }

            // Devices on any other channel type are neither listed nor offered for connection.
            if (fortDevice.Channeltype != FortChanneltype.LeftConnector &&
                fortDevice.Channeltype != FortChanneltype.RightConnector)
            {
                return;
            }

            var device = new Device(fortDevice);
            // SelectedIndexChanged is detached while the DataSource is rebound and the index
            // restored, so these programmatic changes do not run the user-selection handler. The
            // selection is restored by position, not by IMEI.
            CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;
            var selectedIdx = CmBDeviceList.SelectedIndex;
            visibleDevicesList.Add(device);
            CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
            if (selectedIdx != -1 && CmBDeviceList.Items.Count > 0)
            {
                CmBDeviceList.SelectedIndex = selectedIdx;
            }
            CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;

            // The device stays in the list, but there is no prompt when a device is already
            // connected or the prompt is turned off in Config.
            if (CurrentInterraction.DeviceConnected || !Config.ShowDeviceConnectedMessage)
            {
                return;
            }

            if (MessageBox.Show($"Обнаружено устройство, IMEI = {device.GetIMEI()}. Подключить?",
                    "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                // Short-circuit evaluation means the keep-data question appears only after every
                // earlier condition passes. Its default button is No, so pressing Enter falls
                // through to the fresh-connection branch.
                if (!CurrentInterraction.CurrentDevice.IsNull && //Если был подключён до это
                    !string.IsNullOrEmpty(CurrentInterraction.HardWareVersion
                        .TrackerHWFull) && //и была инициализация (есть допустимый HW)
                    CurrentInterraction.CurrentDevice.GetIMEI() ==
                    fortDevice.FortIMEI && //и IMEI совпадает с тем, к которому подключались,
                    !CurrentInterraction.FirmwareWasJustUpdated && //и при этом не было только что обновлено ПО
                    MessageBox.Show(
                        $"Подключился терминал, который был отключен от программы последним. Оставить данные в интерфейсе?",
                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // Keep-data path: the existing Interraction and the displayed parameters are
                    // reused. After reconnecting, only the firmware version is read again, to
                    // refresh the SWVersion and window title.
                    CurrentInterraction.CurrentDevice = new Device(fortDevice);
                    CurrentInterraction.ConnectDevice();
                    if (CurrentInterraction.DeviceConnected)
                    {
                        var swVer = CurrentInterraction.RequestParamValue(VarId.FIRMWARE_VER, true);
                        CurrentInterraction.SoftWareVersion = new SWVersion(swVer?.GetStringData());
                        if (CurrentInterraction.IsUveosTerminal)
                        {
                            CurrentInterraction.CheckFirmwareType();
                        }
                        Text = CurrentInterraction.GetMainFormHeadline();
                        // Selects the last entry in the combo box as the connected device.
                        CmBDeviceList.SelectedIndex = CmBDeviceList.Items.Count - 1;
                        DisplayButtonsWhenDeviceConnected();
                        HideCANScanner();
                        // Passing startOperation: true lets an interrupted read or write restart
                        // on its own once the user agrees.
                        RequestContinueOperation(startOperation: true);
                    }
                    else
                    {
                        CurrentInterraction.ShowConnectAttemptFailed();
                    }
                }
                else
                {
                    // If unsaved changes exist, answering No aborts the connection. Otherwise the
                    // old Interraction, and everything it holds, is replaced below.
                    if (CurrentInterraction.UnsavedChangesExists && MessageBox.Show(
                            @"Если Вы подключите терминал, все несохранённые изменения пропадут! " +
                            @"Вы уверены, что хотите подключить терминал без сохранения текущей конфигурации?",
                            @"Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }

                    CurrentInterraction = new Interraction();
                    CurrentInterraction.CurrentDevice = new Device(fortDevice);
                    CurrentInterraction.ConnectDevice();
                    if (CurrentInterraction.DeviceConnected)
                    {
                        CmBDeviceList.SelectedIndex = CmBDeviceList.Items.Count - 1;
                        DisplayInterfaceForConnectedDevice();
                    }
                    else
                    {
                        CurrentInterraction.ShowConnectAttemptFailed();
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog("При попытке подключения терминала " + fortDevice.FortIMEI + " произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// Connects without asking the user, then does the same post-connection setup as the
        /// fresh-connection path. It has no InvokeRequired check and no try/catch, so it must be
        /// called on the UI thread, and exceptions go to its caller.
        /// </summary>
        private void AutoConnect(FortDevice device)
        {
    
                CurrentInterraction = new Interraction();
                CurrentInterraction.CurrentDevice = new Device(device);
                CurrentInterraction.ConnectDevice();
                if (CurrentInterraction.DeviceConnected)
                {
                    CmBDeviceList.SelectedIndex = CmBDeviceList.Items.Count - 1;
                    // The result of building the interface decides below whether a gyro
                    // calibration command is sent.
                    bool test = DisplayInterfaceForConnectedDevice();
                    if (CurrentInterraction.IsUveosTerminal)
                    {
                        CurrentInterraction.CheckFirmwareType();
                    }

                    // Only the four Fort 114 variants get the binary-config save menu item; every
                    // other model has it hidden.
                    if (CurrentInterraction.IsFort114Terminal() || CurrentInterraction.IsFort114sTerminal() || CurrentInterraction.IsFort114mTerminal() || CurrentInterraction.IsFort114plusTerminal())
                    {
                        SaveBinConfig.Visible = true;
                    }
                    else
                    {
                        SaveBinConfig.Visible = false;
                    }
                    // The hardware version is read once and passed to both packet-size setters, so
                    // they work from the same value.
                    var hwver = GetHWver();
                    SetMaxPacketSize(hwver);
                    SetInitialPacketSizeForEmptyConfig(hwver);
                    HideCANScanner();
                    GeofenceHelper.UpdateValuesWhenDeviceConnected();
                    if (test)
                    {
                        // Writes 0 to CALIBRATE_GYRO. A failed write is only logged and does not
                        // undo the connection.
                        VarIdClass resetGyro = new VarIdClass(VarId.CALIBRATE_GYRO);
                        resetGyro.SetUShortData(0);
                        if (!CurrentInterraction.SetParamValue(resetGyro, true))
                        {
                            AddToLog("При калибровке произошла ошибка");
                        }
                    }
                }
                else
                {
                    CurrentInterraction.ShowConnectAttemptFailed();
                }
           
        }

        /// <summary>
        /// Offers to resume an interrupted read or write, but only on Fort 114 series devices. The
        /// device must be on the left connector, or the last read or write must have been cancelled
        /// on error. When startOperation is true and the user agrees, it re-runs the operation by
        /// clicking the matching button in code.
        /// </summary>
        private void RequestContinueOperation(bool startOperation = false)
        {
            if (!CurrentInterraction.IsFort114Series)
                return;
            if (CurrentInterraction.ChannelType != FortChanneltype.LeftConnector && !CurrentInterraction.ReadingWasCanceledOnError && !CurrentInterraction.WritingWasCanceledOnError)
                return;
            
            CurrentInterraction.ReadingWasCanceled = false;
            // Read is checked first, so when both a read and a write are unfinished, only the read
            // is offered. ContinueOperation records the answer for the operation that runs next.
            if (CurrentInterraction.ReadNotFinished)
            {
                var result = MessageBox.Show("Чтение было прервано. Продолжить?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                CurrentInterraction.ContinueOperation = result == DialogResult.Yes;
                CurrentInterraction.ReadingWasCanceled = false;
                if (startOperation && CurrentInterraction.ContinueOperation)
                {
                    BtnReadFromDevice.PerformClick();
                }
            }
            else if (CurrentInterraction.WriteNotFinished)
            {
                var result = MessageBox.Show("Запись была прервана. Продолжить?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                CurrentInterraction.ContinueOperation = result == DialogResult.Yes;
                CurrentInterraction.WritingWasCanceled = false;
                if (startOperation && CurrentInterraction.ContinueOperation)
                {
                    BtnWriteToDevice.PerformClick();
                }
            }
        }

        /// <summary>
        /// An awaitable version of the connect handler. Off the UI thread it hands the call to the
        /// synchronous FortManager_DeviceConnected through Invoke, so only UI-thread callers reach
        /// the awaits below. Because it is called on the UI thread, code after each await resumes
        /// there and can touch controls. The try/catch covers the awaited calls, so their
        /// exceptions are logged rather than escaping the async void method.
        /// </summary>
        private async void FortManager_DeviceConnectedAsync(FortDevice fortDevice)
        {
            if (InvokeRequired)
            {
                var newDelegate = new MethodInvoker(() => { FortManager_DeviceConnected(fortDevice); });
                Invoke(newDelegate);
                return;
            }

            if (fortDevice.Channeltype != FortChanneltype.LeftConnector &&
                fortDevice.Channeltype != FortChanneltype.RightConnector)
            {
                return;
            }

            var device = new Device(fortDevice);
            CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;
            int selectedIdx = CmBDeviceList.SelectedIndex;
            visibleDevicesList.Add(device);
            CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
            if (selectedIdx != -1 && CmBDeviceList.Items.Count > 0)
            {
                CmBDeviceList.SelectedIndex = selectedIdx;
            }
            CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;

            if (CurrentInterraction.DeviceConnected || !Config.ShowDeviceConnectedMessage)
            {
                return;
            }

            if (MessageBox.Show($"Обнаружено устройство, IMEI = {device.GetIMEI()}. Подключить?",
                    "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                if (!CurrentInterraction.CurrentDevice.IsNull && //Если был подключён до это
                    !string.IsNullOrEmpty(CurrentInterraction.HardWareVersion
                        .TrackerHWFull) && //и была инициализация (есть допустимый HW)
                    CurrentInterraction.CurrentDevice.GetIMEI() ==
                    fortDevice.FortIMEI && //и IMEI совпадает с тем, к которому подключались,
                    !CurrentInterraction.FirmwareWasJustUpdated && //и при этом не было только что обновлено ПО
                    MessageBox.Show(
                        $"Подключился терминал, который был отключен от программы последним. Оставить данные в интерфейсе?",
                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    CurrentInterraction.CurrentDevice = new Device(fortDevice);
                    CurrentInterraction.ConnectDevice();
                    if (CurrentInterraction.DeviceConnected)
                    {
                        // Unlike the synchronous handler, this keep-data branch ends without
                        // calling RequestContinueOperation, so no resume prompt is shown.
                        var swVer = await CurrentInterraction.RequestParamValueAsync(VarId.FIRMWARE_VER, true);
                        CurrentInterraction.SoftWareVersion = new SWVersion(swVer.GetStringData());
                        if (CurrentInterraction.IsUveosTerminal)
                        {
                            CurrentInterraction.CheckFirmwareType();
                        }
                        Text = CurrentInterraction.GetMainFormHeadline();
                        CmBDeviceList.SelectedIndex = CmBDeviceList.Items.Count - 1;
                        DisplayButtonsWhenDeviceConnected();
                        HideCANScanner();
                    }
                    else
                    {
                        CurrentInterraction.ShowConnectAttemptFailed();
                    }
                }
                else
                {
                    if (CurrentInterraction.UnsavedChangesExists && MessageBox.Show(
                            @"Если Вы подключите терминал, все несохранённые изменения пропадут! " +
                            @"Вы уверены, что хотите подключить терминал без сохранения текущей конфигурации?",
                            @"Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }

                    CurrentInterraction = new Interraction();
                    CurrentInterraction.CurrentDevice = new Device(fortDevice);
                    CurrentInterraction.ConnectDevice();
                    if (CurrentInterraction.DeviceConnected)
                    {
                        CmBDeviceList.SelectedIndex = CmBDeviceList.Items.Count - 1;
                        // The fresh-connection setup matches AutoConnect, except that the
                        // interface build result is discarded and no gyro calibration is sent.
                        await DisplayInterfaceForConnectedDeviceAsync();
                        if (CurrentInterraction.IsUveosTerminal)
                        {
                            CurrentInterraction.CheckFirmwareType();
                        }
                        if (CurrentInterraction.IsFort114Terminal() || CurrentInterraction.IsFort114sTerminal() || CurrentInterraction.IsFort114mTerminal() || CurrentInterraction.IsFort114plusTerminal())
                        {
                            SaveBinConfig.Visible = true;
                        }
                        else
                        {
                            SaveBinConfig.Visible = false;
                        }
                        var hwver = GetHWver();
                        SetMaxPacketSize(hwver);
                        SetInitialPacketSizeForEmptyConfig(hwver);
                        HideCANScanner();
                        GeofenceHelper.UpdateValuesWhenDeviceConnected();
                    }
                    else
                    {
                        CurrentInterraction.ShowConnectAttemptFailed();
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog("При попытке подключения терминала " + fortDevice.FortIMEI + " произошла ошибка: " + ex.ToString());
            }
        }
        /// <summary>
        /// Sets the CAN scanner button from the first hardware code of FortType, and hides it when
        /// FortType is null. Codes not listed in the switch leave the button as it was.
        /// </summary>
        private void HideCANScanner()
        {
            var device = CurrentInterraction.FortType;
            if (device == null)
            {
                BtnCANScanner.Visible = false;
                return;
            }
            //Постоянное отображение кнопки, т.к. это не выбирается в интерфейсе, а определяется автоматически.
            switch (device.HW[0])
            {
                case "04.00":
                case "07.10":
                case "09.20":
                case "09.30":
                case "09.50":
                case "09.70":
                case "09.72":
                    BtnCANScanner.Visible = false;
                    break;
                case "05.10":
                case DefaultHWver:
                case "05.25":
                case "05.30":
                case "05.50":
                case "05.40":
                    BtnCANScanner.Visible = true;
                    break;
                

            }

            // Overrides the switch for 09.50 only: that code is first hidden, then shown when the
            // device reports CAN filter support.
            if(device.HW[0] == "09.50" && CurrentInterraction.CANFiltersSupported)
            {
                BtnCANScanner.Visible = true;
            }
        }

        /// <summary>
        /// Clears the connection state when the connected device disappears, then drops the device
        /// from the list. It uses the same Invoke re-entry as the connect handler. Any failure,
        /// including one inside the invoked call, is logged with the IMEI.
        /// </summary>
        private void FortManager_DeviceDisconnected(FortDevice fortDevice)
        {
            try
            {
                if (InvokeRequired)
                {
                    var newDelegate = new MethodInvoker(() => { FortManager_DeviceDisconnected(fortDevice); });
                    Invoke(newDelegate);
                    return;
                }
                // Only this channel type is skipped here; the connect handler, by contrast,
                // accepts only left and right connectors.
                if(fortDevice.Channeltype == FortChanneltype.Jlinkchannel_27)
                {
                    return;
                }

                var IMEI = fortDevice.FortIMEI;
                //Если подключён к этому устройству
                if (CurrentInterraction.DeviceConnected && CurrentInterraction.CurrentDevice.GetIMEI() == IMEI)
                {
                    fortDevice.Disconnect();
                    if (CurrentInterraction.ChannelType == FortChanneltype.RightConnector && debug != null && !debug.GNSSToUSBActivated)
                    {
                        debug.Close();
                    }

                    CurrentInterraction.CloseCanScanner();
                    CurrentInterraction.DisconnectDevice();
                    DisplayButtonsWhenDeviceDisconnected();

                    // The device leaves the list at this point only when its channel type has
                    // become None after disconnection.
                    if (CurrentInterraction.CurrentDevice.ChanelType == FortChanneltype.None)
                    {
                        CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;
                        visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                        CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
                        CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;
                        CmBDeviceList.Text = string.Empty;
                    }
                }


                var device = new Device(fortDevice);
                CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;
                // The selected IMEI is saved before the rebind so the same device can be selected
                // again afterwards.
                string currentIMEI = (string)CmBDeviceList.SelectedItem;
                visibleDevicesList.Remove(device);
                CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
                // FindString returns the first item that begins with the saved text, or -1. When
                // there is no match or no saved text, the first item is selected; an empty list
                // just has its text cleared.
                int recentIdxReverse = CmBDeviceList.FindString(currentIMEI);
                if (!string.IsNullOrEmpty(currentIMEI) && CmBDeviceList.Items.Count > 0 && recentIdxReverse != -1)
                {
                    CmBDeviceList.SelectedIndex = recentIdxReverse;
                }
                else if (CmBDeviceList.Items.Count > 0)
                {
                    CmBDeviceList.SelectedIndex = 0;
                }
                CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;
                if (CmBDeviceList.Items.Count == 0)
                {
                    CmBDeviceList.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                AddToLog("При отключении терминала " + fortDevice.FortIMEI + " произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the parameter values and group boxes held by the static tab control.
        /// </summary>
        public void ClearInterface()
        {
            MainTabControl.ClearParams();
            MainTabControl.ClearGroupBoxes();
        }

        /// <summary>
        /// Sets the connect button to its off image and puts the TCP button back to its idle
        /// caption.
        /// </summary>
        public void DisplayButtonsWhenDeviceDisconnected()
        {
            BtnConnect.BackgroundImage = Resources.Off;
            TcpConnectButton.Text = "Подключение по TCP";
        }

        public void DisplayButtonsWhenDeviceConnected()
        {
            BtnConnect.BackgroundImage = Resources.On;
         
        }

        #endregion //Connectiong and disconnecting

        #region Device reset operations

        /// <summary>
        /// Static so it can be called without a form instance. When no device is connected, it
        /// shows the not-connected notice and sends nothing.
        /// </summary>
        public static void ResetDevice()
        {
            if (!CurrentInterraction.DeviceConnected)
            {
                CurrentInterraction.ShowNotConnected();
                return;
            }
            CurrentInterraction.Reset();

            AddToLog(@"На терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " отправлена команда перезапуска.");
        }
        #endregion //Reset operations

        /// <summary>
        /// Resets the buttons to the disconnected look. It removes the current device from the list
        /// only when its channel type is None, and never calls DisconnectDevice.
        /// </summary>
        public void RemoveTcpDev()
        {
            DisplayButtonsWhenDeviceDisconnected();

            if(CurrentInterraction.CurrentDevice.ChanelType == FortChanneltype.None)
            {
                CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;
                visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
                CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;
                CmBDeviceList.Text = string.Empty;
            }
        }
        #region Log

        /// <summary>
        /// Appends one line, "[timestamp] message" ending in CRLF, to a file in LogsDirectory named
        /// from the local date as yyyy_MM_dd.log. The file name and the timestamp each read
        /// DateTime.Now separately, so an entry written at midnight can go into one day's file with
        /// the next day's time.
        /// </summary>
        public static void AddToLog(string msg)
        {
            try
            {
                string logFileName = DateTime.Now.ToString(@"yyyy_MM_dd") + @".log";
                string logFullName = System.IO.Path.Combine(LogsDirectory, logFileName);
                string logMessage = $"[{DateTime.Now}] {msg}\r\n";
                // AppendAllText creates a missing file but not a missing directory, which is why
                // the constructor creates LogsDirectory first.
                System.IO.File.AppendAllText(logFullName, logMessage);
            }
            catch
            {
                // Any write failure is shown in a modal message box with the original text, on
                // whatever thread called AddToLog.
                MessageBox.Show("Произошла фатальная ошибка: запись логов конфигуратора невозможна, пожалуйста, обратитесь в службу технической поддержки. " + msg);
            }
        }

        /// <summary>
        /// Uses the same daily naming under HistoryDirectory. A line looks like "[timestamp]  |
        /// task | comment | msg", with two spaces before the first bar because of the interpolated
        /// leading " | ". Unlike AddToLog, every failure is silently ignored.
        /// </summary>
        public static void AddToHistory(string task, string comment, string msg)
        {
            try
            {
                string HistoryFileName = DateTime.Now.ToString(@"yyyy_MM_dd") + @".log";
                string HistoryFullName = System.IO.Path.Combine(HistoryDirectory, HistoryFileName);
                string HistoryMessage = $"[{DateTime.Now}] {" | " + task + " | " + comment + " | " + msg}\r\n";
                System.IO.File.AppendAllText(HistoryFullName, HistoryMessage);
            }
            catch
            {
            }
        }
        #endregion //Log

        #region Appearance
        /// <summary>
        /// Set correct labels and images depending on selected language
        /// </summary>
        public void SetLanguageForInterface()
        {
            // The translator gets Russian for Ru and English for any other language value. The
            // switch updates the cancel button text and the language image only for Ru and En and
            // leaves them alone for any other value.
            LanviTor.Translator.SetLocale(Config.Language == CurrentLanguage.Ru ? LanviTor.Locale.Russian : LanviTor.Locale.English);
            switch (Config.Language)
            {
                case CurrentLanguage.Ru:
                    CancelRWButton.Text = Resources.CancelRu;
                    BtnLang.BackgroundImage = Resources.Ru;
                    break;
                case CurrentLanguage.En:
                    CancelRWButton.Text = Resources.CancelEn;
                    BtnLang.BackgroundImage = Resources.En;
                    break;
            }
        }
        #endregion //Appearance
    }
}
