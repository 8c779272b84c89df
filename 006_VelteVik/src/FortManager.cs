/*
 * Wraps one FortDevice connection. It turns raw USB packets into typed packets raised as events,
 * and offers blocking and Task-based calls to read and write terminal parameters, query state,
 * upload firmware or config files, and switch CAN debug capture on and off. Incoming data enters
 * through PacketReceivedFromDevice, which the constructor subscribes to the device, and leaves
 * through the events. Outgoing requests go through sender helper objects that the constructor
 * builds with this manager, and SendUserPacket appends a checksum byte and hands the bytes to the
 * device. The request wrappers raise StateChanged with a busy state first and then REST from a
 * finally block, so listeners see busy/idle pairs even when a request throws. A failed Connect or
 * a Dispose drops the device reference, after which sends only log and return false.
 */
using FM.Digy;
using FortProtocols;
using ObvaTro;
using Protocols;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelteVik
{
    /// <summary>
    /// IDisposable is used only to detach from and disconnect the device; Dispose also clears
    /// fortTerminal, so later sends are refused.
    /// </summary>
    public class FortManager : IDisposable
    {
        /// <summary>
        /// Each helper is given this manager in the constructor. User, debug and debug-state
        /// requests below go to the three senders, and DebugPacketHelper receives the CAN capture,
        /// emulation and recording calls.
        /// </summary>
        UserPacketSenderClass UserPacketSender;
        DebugPacketSenderClass DebugPacketSender;
        DebugStatePacketSenderClass DebugStatePacketSender;
        DebugPacketHelperClass DebugPacketHelper;

        /// <summary>
        /// Raised only through AddToLog, which also receives every log line the device reports,
        /// because the constructor forwards fortTerminal.LogAdded into it.
        /// </summary>
        public event LogAddedEventHandler LogAdded;
        /// <summary>
        /// Carries a state, the VarId involved and a text. Request methods raise a busy state
        /// before the exchange and REST afterwards; firmware upload also reports progress through
        /// it.
        /// </summary>
        public event ManagerStateChangedEventHandler StateChanged;
        /// <summary>
        /// Fires after the type-specific event, for every packet that parsed, with the same object.
        /// </summary>
        internal event FortPacketReceivedEventHandler FortPacketReceived;
        internal event UserPacketReceivedEventHandler UserPacketReceived;
        /// <summary>
        /// Also used inside this class: UploadFile and GetSelfTestResultValue attach temporary
        /// handlers to it to wait for specific debug messages.
        /// </summary>
        public event DebugPacketReceivedEventHandler DebugPacketReceived;
        public event DebugStatePacketReceivedEventHandler DebugStatePacketReceived;
        /// <summary>
        /// CanDbgReceived is raised only through CanDbgReceived2, and SetTerminalCanMask only
        /// through SetupTerminalCanMask.
        /// </summary>
        public event CanDbgReceivedEventHandler CanDbgReceived;
        public event SetTerminalCanMaskEventHandler SetTerminalCanMask;

        /// <summary>
        /// Becomes null when Connect fails or on Dispose; both send methods check it before using
        /// the device.
        /// </summary>
        public FortDevice fortTerminal { get; internal set; }

        /// <summary>
        /// These timing values are get-only and virtual, so a derived manager changes them by
        /// overriding. No method in this class reads them directly.
        /// </summary>
        public virtual int RequestTimeOut { get; } = 300;       // весь таймаут ответа терминала
        public virtual int RequestResendTimeOut { get; } = 10;  // время между попытками

        public virtual int RequestDelay { get; } = 1;          // задержка между самим запросом и первой проверкой


        /// <summary>
        /// Rejects a null device before subscribing to its events, so a new manager always starts
        /// with a device attached. The subscriptions are made before the helpers are built.
        /// </summary>
        public FortManager(FortDevice fortDevice)
        {
            fortTerminal = fortDevice;

            if (fortTerminal == null)
            {
                throw new Exception("Unable connect to null device");
            }

            // Routes device log lines and USB packets into this manager; Disconnect removes both
            // handlers again.
            fortTerminal.LogAdded += AddToLog;
            fortTerminal.UsbPacketReceived += PacketReceivedFromDevice;

            UserPacketSender = new UserPacketSenderClass(this);
            DebugPacketSender = new DebugPacketSenderClass(this);

            DebugStatePacketSender = new DebugStatePacketSenderClass(this);

            DebugPacketHelper = new DebugPacketHelperClass(this);
        }

        /// <summary>
        /// Subscriber exceptions are caught and dropped, so logging from packet parsing or from the
        /// upload loops cannot abort the caller.
        /// </summary>
        private void AddToLog(string msg)
        {
            try
            {
                LogAdded?.Invoke(msg);
            }
            catch { }
        }

        /// <summary>
        /// Reports idle with VarId.UNDEFINED and empty text. Request methods call it from finally,
        /// so REST follows every busy notification even when the request throws.
        /// </summary>
        private void SetRestState()
        {
            StateChanged?.Invoke(ManagerState.REST, VarId.UNDEFINED, string.Empty);
        }

        /// <summary>
        /// Returns false without side effects when no device is held. If the device fails to
        /// connect, it is disposed and the reference dropped, so later Connect calls return false
        /// and sends are refused with a log line.
        /// </summary>
        public virtual bool Connect()
        {
            if (fortTerminal == null)
            {
                return false;
            }

            if (!fortTerminal.Connect())
            {
                fortTerminal?.Dispose();
                fortTerminal = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Awaits the device connect; failure disposes and drops the device exactly as in Connect.
        /// </summary>
        public virtual async Task<bool> ConnectAsync()
        {
            if (fortTerminal == null)
            {
                return false;
            }

            if (!await fortTerminal.ConnectAsync())
            {
                fortTerminal?.Dispose();
                fortTerminal = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both handlers are removed before the device disconnects. fortTerminal stays set, so
        /// sends still reach the device afterwards, but nothing the device receives is dispatched
        /// through this manager.
        /// </summary>
        public void Disconnect()
        {
            if (fortTerminal == null)
            {
                return;
            }

            fortTerminal.LogAdded -= AddToLog;
            fortTerminal.UsbPacketReceived -= PacketReceivedFromDevice;
            fortTerminal.Disconnect();
        }

        /// <summary>
        /// Clearing the reference after Disconnect makes later sends log "Send Packet to not
        /// connected terminal" and return false. A second Dispose is harmless because Disconnect
        /// returns early on null.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            fortTerminal = null;
        }
      
        /// <summary>
        /// Works in two stages. First the USB packet is parsed into its typed class and the
        /// matching type event is raised; then, if that succeeded, FortPacketReceived gets the same
        /// object. Anything thrown in stage one, including by a UserPacketReceived or
        /// DebugPacketReceived subscriber, is logged as a parse error, and the packet is then not
        /// passed to FortPacketReceived.
        /// </summary>
        private void PacketReceivedFromDevice(UsbFortPacket usbPacket)
        {
            FortPacket.BasePacket newPacket = null;

            try
            {
                switch (usbPacket.PacketType)
                {
                    case UsbFortPacketTypes.UserPacket:
                        newPacket = new FortPacket.UserPacket(usbPacket);
                        UserPacketReceived?.Invoke((FortPacket.UserPacket)newPacket);

                        break;
                    case UsbFortPacketTypes.DebugPacket:
                        newPacket = new FortPacket.DebugPacket(usbPacket);
                        DebugPacketReceived?.Invoke((FortPacket.DebugPacket)newPacket);
                        break;
                    case UsbFortPacketTypes.DebugStatePacket:
                        newPacket = new FortPacket.DebugStatePacket(usbPacket);
                        DebugStatePacketReceived?.Invoke((FortPacket.DebugStatePacket)newPacket);
                        break;
                    // Command packets raise no dedicated event; listeners see them only through
                    // FortPacketReceived.
                    case UsbFortPacketTypes.Command:
                        newPacket = new FortPacket.CommandPacket(usbPacket);
                        break;
                    // Any other packet type is still forwarded as a BasePacket, and its text is
                    // logged with an "rcv:" prefix.
                    default:
                        newPacket = new FortPacket.BasePacket(usbPacket);
                        AddToLog("rcv: " + usbPacket.ToString());
                        break;

                }
            }
            catch (Exception e)
            {
                AddToLog(string.Format("Parse Packet Error: {0}, {1}", usbPacket.ToString(), e));
                return;
            }

            // Exceptions from FortPacketReceived subscribers are logged separately, so one bad
            // handler cannot break the device's receive path.
            try
            {
                if (newPacket != null)
                {
                    FortPacketReceived?.Invoke(newPacket);
                }
            }
            catch (Exception e)
            {
                AddToLog(string.Format("FortPacket processing Error: {0}, {1}", usbPacket.ToString(), e));
            }
        }

        /// <summary>
        /// Returns false and logs when no device is held or the packet serialises to null.
        /// Otherwise one byte from CRC.Calculate, taken over all packet bytes, is appended to the
        /// list that GetBytes returned, and the device's send result is returned.
        /// </summary>
        internal bool SendUserPacket(FortPacket.BasePacket packet)
        {
            if (fortTerminal == null)
            {
                AddToLog("Send Packet to not connected terminal");
                return false;
            }

            List<byte> bytesList = packet.GetBytes();
            if (bytesList == null)
            {
                AddToLog("Null Packet to send");
                return false;
            }
            bytesList.Add(CRC.Calculate(bytesList)); //на компьютере CRC не нужен, но процесс отправки/приёма USB-пакетов универсальный
            return fortTerminal.SendPacket(bytesList);
        }
        /// <summary>
        /// Task-based twin of SendUserPacket with the same checks and the same appended checksum
        /// byte; only the device send is awaited.
        /// </summary>
        internal async Task<bool> SendUserPacketAsync(FortPacket.BasePacket packet)
        {
            if (fortTerminal == null)
            {
                AddToLog("Send Packet to not connected terminal");
                return false;
            }

            List<byte> bytesList = packet.GetBytes();
            if (bytesList == null)
            {
                AddToLog("Null Packet to send");
                return false;
            }
            bytesList.Add(CRC.Calculate(bytesList)); //на компьютере CRC не нужен, но процесс отправки/приёма USB-пакетов универсальный
            return await fortTerminal.SendPacketAsync(bytesList);
        }

        #region User Packets
        /// <summary>
        /// Sends RESET as a set request whose VarIdClass carries no value; the return value is the
        /// set result.
        /// </summary>
        public bool Reset()
        {
            return SetParamValue(new VarIdClass(VarId.RESET));
        }

        /// <summary>
        /// Reports SendGetParam with VarId.AT_CMD and the command name, returns the debug sender's
        /// text answer, and reports REST afterwards.
        /// </summary>
        public string GetAtCmdValue(DebugCommands cmd)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, VarId.AT_CMD, cmd.ToString());
                return DebugPacketSender.RequestAtCmdValue(cmd);
            }
            finally
            {
                SetRestState();
            }
        }
        /// <summary>
        /// Free-text AT command. The sender's result is discarded, so callers such as
        /// GetSelfTestResultValue and StartCanCaptcher see the terminal's reaction only through
        /// debug packets.
        /// </summary>
        public void GetAtCmdValue(string cmd)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, VarId.AT_CMD, cmd);
                DebugPacketSender.RequestAtCmdValue(cmd);
            }
            finally
            {
                SetRestState();
            }
        }
        
        #region GET
        /// <summary>
        /// Returns whatever the user sender gives back for the id. The typed getters below treat a
        /// null result as a failed read.
        /// </summary>
        public VarIdClass GetParamValue(VarId id)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, id, string.Empty);
                return UserPacketSender.RequestParamValue(id);
            }
            finally
            {
                SetRestState();
            }
        }
        
        /// <summary>
        /// Task-based twin of GetParamValue, with the same busy and REST notifications around the
        /// awaited request.
        /// </summary>
        public async Task<VarIdClass> GetParamValueAsync(VarId id)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, id, string.Empty);
                return await UserPacketSender.RequestParamValueAsync(id);
            }
            finally
            {
                SetRestState();
            }
        }
        
        /// <summary>
        /// Same as GetParamValue, but passes extra request bytes to the sender; the StateChanged
        /// text does not show them.
        /// </summary>
        public VarIdClass GetParamValueWithParams(VarId id,List<byte> paramBytes)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, id, string.Empty);
                return UserPacketSender.RequestParamValueWithParams(id, paramBytes);
            }
            finally
            {
                SetRestState();
            }
        }

        /// <summary>
        /// A failed read (null VarIdClass) or a null string both become the literal "request
        /// error", so callers always get text. The version checks in the upload methods compare
        /// against this text.
        /// </summary>
        public string GetParamText(VarId id)
        {
            VarIdClass readedVarId = GetParamValue(id);
            return readedVarId?.GetStringData() ?? "request error";
        }

        public async Task<string> GetParamTextAsync(VarId id)
        {
            VarIdClass readedVarId = await GetParamValueAsync(id);
            return readedVarId?.GetStringData() ?? "request error";
        }

        /// <summary>
        /// Throws when no answer arrives, so a returned uint is always one read from the terminal.
        /// </summary>
        public uint GetParamInt(VarId id)
        {
            VarIdClass readedVarId = GetParamValue(id);
            if (readedVarId == null)
            {
                throw new Exception("Error receiving data");
            }
            return readedVarId.GetUIntData();
        }

        /// <summary>
        /// Awaited variant of GetParamInt with the same throw on a missing answer.
        /// </summary>
        public async Task<uint> GetParamIntAsync(VarId id)
        {
            VarIdClass readedVarId = await GetParamValueAsync(id);
            if (readedVarId == null)
            {
                throw new Exception("Error receiving data");
            }
            return readedVarId.GetUIntData();
        }

        /// <summary>
        /// Returns GetFloatData as a double; a missing answer throws, as in GetParamInt.
        /// </summary>
        public double GetParamFloat(VarId id)
        {
            VarIdClass readedVarId = GetParamValue(id);
            if (readedVarId == null)
            {
                throw new Exception("Error receiving data");
            }
            return readedVarId.GetFloatData();
        }

        /// <summary>
        /// Awaited variant of GetParamFloat; a missing answer throws.
        /// </summary>
        public async Task<double> GetParamFloatAsync(VarId id)
        {
            VarIdClass readedVarId = await GetParamValueAsync(id);
            if (readedVarId == null)
            {
                throw new Exception("Error receiving data");
            }
            return readedVarId.GetFloatData();
        }
        #endregion GET

        #region SET
        /// <summary>
        /// The set overloads share one pattern: report SendSetParam with the value text, wrap the
        /// value in a VarIdClass for the id, send it, and report REST. The bool is the sender's
        /// result.
        /// </summary>
        public bool SetParamValue(VarId id, string text)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, text);
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetStringData(text);
                return UserPacketSender.SetParamValue(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        /// <summary>
        /// Stores the value through SetUIntValue; the notification text for 42 is "42".
        /// </summary>
        public bool SetParamValue(VarId id, uint val)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, val.ToString());
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetUIntValue(val);
                return UserPacketSender.SetParamValue(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        /// <summary>
        /// Signed variant through SetIntValue; -5 appears as "-5" in the notification.
        /// </summary>
        public bool SetParamValue(VarId id, int val)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, val.ToString());
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetIntValue(val);
                return UserPacketSender.SetParamValue(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        /// <summary>
        /// val.ToString() follows the current culture, so 1.5 may appear as "1,5" in the
        /// StateChanged text. Only that text is affected, not the value set through SetFloatData.
        /// </summary>
        public bool SetParamFloatValue(VarId id, double val)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, val.ToString());
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetFloatData(val);
                return UserPacketSender.SetParamValue(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        /// <summary>
        /// Sends a prepared VarIdClass unchanged. A null argument throws when its Id is read inside
        /// the try, and REST is still reported.
        /// </summary>
        public bool SetParamValue(VarIdClass varIdVal)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, varIdVal.Id, string.Empty);
                return UserPacketSender.SetParamValue(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }

        /// <summary>
        /// The Task-based setters mirror the blocking ones; only the sender call is awaited.
        /// </summary>
        public async Task<bool> SetParamValueAsync(VarId id, string text)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, text);
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetStringData(text);
                return await UserPacketSender.SetParamValueAsync(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        public async Task<bool> SetParamValueAsync(VarId id, uint val)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, val.ToString());
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetUIntValue(val);
                return await UserPacketSender.SetParamValueAsync(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        public async Task<bool> SetParamValueAsync(VarId id, int val)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, val.ToString());
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetIntValue(val);
                return await UserPacketSender.SetParamValueAsync(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        public async Task<bool> SetParamFloatValueAsync(VarId id, double val)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, id, val.ToString());
                VarIdClass varIdVal = new VarIdClass(id);
                varIdVal.SetFloatData(val);
                return await UserPacketSender.SetParamValueAsync(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }
        public async Task<bool> SetParamValueAsync(VarIdClass varIdVal)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, varIdVal.Id, string.Empty);
                return await UserPacketSender.SetParamValueAsync(varIdVal);
            }
            finally
            {
                SetRestState();
            }
        }


        /// <summary>
        /// Like SetParamValue(VarIdClass), but the terminal's answer comes back through
        /// answerVarId. The firmware and file uploads use it for each written block.
        /// </summary>
        public bool SetParamValueWithAnswer(VarIdClass varIdVal, out VarIdClass answerVarId)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendSetParam, varIdVal.Id, string.Empty);
                return UserPacketSender.SetParamValueWithAnswer(varIdVal, out answerVarId);
            }
            finally
            {
                SetRestState();
            }
        }
        #endregion SET
        #endregion User Packets

        #region State
        /// <summary>
        /// Returns null, before any busy notification, when the device reports it is not connected;
        /// the finally block still raises REST. Otherwise reads READ_STATE and decodes its bytes
        /// into one MTInfo, returning null when there is no answer or nothing decodes.
        /// </summary>
        public MTInfo GetTerminalState()
        {
            try
            {
                if (!fortTerminal.isConnect)
                {
                    return null;
                }

                StateChanged?.Invoke(ManagerState.SendGetParam, VarId.READ_STATE, string.Empty);
                VarIdClass readedVarId = UserPacketSender.RequestParamValue(VarId.READ_STATE);

                if (readedVarId == null)
                {
                    return null;
                }

                var readBytes = readedVarId.GetBytes();

                return ParseBytesToMti(readBytes.ToArray());
            }
            finally
            {
                SetRestState();
            }
        }
        /// <summary>
        /// Task-based twin of GetTerminalState; only the READ_STATE request is awaited.
        /// </summary>
        public async Task<MTInfo> GetTerminalStateAsync()
        {
            try
            {
                if (!fortTerminal.isConnect)
                {
                    return null;
                }

                StateChanged?.Invoke(ManagerState.SendGetParam, VarId.READ_STATE, string.Empty);
                VarIdClass readedVarId = await UserPacketSender.RequestParamValueAsync(VarId.READ_STATE);

                if (readedVarId == null)
                {
                    return null;
                }

                var readBytes = readedVarId.GetBytes();

                return ParseBytesToMti(readBytes.ToArray());
            }
            finally
            {
                SetRestState();
            }
        }


        /// <summary>
        /// Decodes with the protocol parser. The Protocol instance is used through its Tworker
        /// type, each record it emits through ToDBevent during ProcessData is collected, and only
        /// the first is returned. An empty list gives null.
        /// </summary>
        internal static MTInfo ParseBytesToMti(byte[] data)
        {
            List<MTInfo> packets = new List<MTInfo>();

            var worker = (FortProtocols.Tworker)new Protocols.Protocol();
            worker.ToDBevent += delegate (MTInfo packet, string str) { packets.Add(packet); };
            worker.ProcessData(data, data.Length);
            if (packets.Count == 0)
            {
                return null;
            }

            return packets[0];
        }
        #endregion State

        #region Output
        /// <summary>
        /// The payload is two bytes, the state first (1 on, 0 off) and then the output number. For
        /// example, switching output 3 on sends {1, 3}, and switching it off sends {0, 3}.
        /// </summary>
        public bool SetTerminalOutputValue(byte outputId, bool active)
        {
            VarIdClass varIdVal = new VarIdClass(VarId.OUTPUT_VALUE);
            List<byte> outputValBytes = new List<byte>();
            if (active)
            {
                outputValBytes.Add(1);
            }
            else
            {
                outputValBytes.Add(0);
            }

            outputValBytes.Add(outputId);
            
            varIdVal.SetByteArrayData(outputValBytes);

            return SetParamValue(varIdVal);
        }
        #endregion Output

        #region FirmWare
        /// <summary>
        /// Runs in order: read HW_VERSION and resolve the terminal type, check the file's hardware
        /// against it, check software and ERA compatibility, send FWARE_FORMAT, then write the
        /// image in frames, each confirmed by the offset the terminal echoes. Each failed check
        /// returns its FWUpdateResult before anything is formatted or written. Exceptions are
        /// logged and end as UnknownError.
        /// </summary>
        public FWUpdateResult UploadFirmWare(byte[] fwDataBytes, string filePath)
        {
            try
            {
                AddToLog("Началась загрузка прошивки");

                //проверка на совпадение HW в файле и в терминале
                string hardwareVersion = GetParamText(VarId.HW_VERSION);
                // An unreadable HW_VERSION arrives here as the text "request error".
                var terminalType = FortType.GetFortTypeByHW(hardwareVersion);
                if (terminalType == null)
                {
                    AddToLog("Неподдерживаемый тип терминала " + hardwareVersion);
                    return FWUpdateResult.UnsupportedTerminal;
                }
                AddToLog("HW_VERSION из терминала: " + hardwareVersion + ", " + terminalType?.GetType().Name);

                // IsSecuredBin reads bytes 0x1C to 0x2B, so an image shorter than 44 bytes throws
                // here and ends as UnknownError through the catch.
                string hwStrFromFile = terminalType.GetHwVerFromFile(fwDataBytes, IsSecuredBin(fwDataBytes)); //HW.0XXX
                string HwSubstr = FortType.HWsubstring(hardwareVersion);

                AddToLog("HW_VERSION из файла: " + hwStrFromFile);

                // There are two paths. A secured image, on a terminal whose HW substring contains
                // neither "07." nor "09.", is matched by its file name. Every other case compares
                // the file's HW string with HWsubstring of the terminal's version and fails if
                // either is empty.
                if (IsSecuredBin(fwDataBytes) && !(HwSubstr.Contains("07.") || HwSubstr.Contains("09.")))
                {   //защищенный бинарник. имя файла должно содержать HW терминала
                    // Only the text after the last backslash is checked. It must contain the four
                    // characters of hardwareVersion that start at index 1; a version shorter than
                    // five characters throws.
                    if (!filePath.Split(new string[] { "\\" },StringSplitOptions.None).Last().Contains(hardwareVersion.Substring(1,4)))
                    {
                        AddToLog("Ошибка при обновлении прошивки: HW версии не совпадают.");
                        return FWUpdateResult.HwMismatch;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(hwStrFromFile) || string.IsNullOrEmpty(HwSubstr) || FortType.HWsubstring(hardwareVersion) != hwStrFromFile)
                    {
                        AddToLog("Ошибка при обновлении прошивки: HW версии в файле и в терминале не совпадают.");
                        return FWUpdateResult.HwMismatch;
                    }
                }
                string swStrFromTerminal = GetParamText(VarId.SW_VERSION);
                string swStrFromFile = terminalType.GetSwVerFromFile(fwDataBytes);
                // For 09.50 types the update is refused only if all three hold: the terminal's SW
                // text doesn't contain the file's SW text, the terminal does not report 1.70, and
                // the file does not carry 1.71. So either of those two versions lets a mismatch
                // through.
                if (terminalType.HW.Contains("09.50") && !(swStrFromTerminal.Contains(swStrFromFile)) && !swStrFromTerminal.Contains("1.70") && !swStrFromFile.Contains("1.71"))
                {
                    AddToLog("Ошибка при обновлении прошивки. Обновление с " + swStrFromTerminal + " на " + swStrFromFile);
                    return FWUpdateResult.UnsupportedTerminal;
                }
                // For 09.30 types the terminal's SW text must contain the file's SW text, with no
                // exceptions.
                if (terminalType.HW.Contains("09.30") && !(swStrFromTerminal.Contains(swStrFromFile)))
                {
                    AddToLog("Ошибка при обновлении прошивки: выбранная прошивка предназначена для другого терминала.");
                    return FWUpdateResult.UnsupportedTerminal;
                }

                bool eraFwInFile = terminalType.EraByteExistsInFile(fwDataBytes);

                // For 09.30, 09.50 and 09.70 types the ERA marker must agree both ways: "ERA" in
                // the terminal's SW text requires the file flag, and the file flag requires "ERA"
                // in the text. This rejection writes no log line.
                if (terminalType.HW.Contains("09.30") || terminalType.HW.Contains("09.50") || terminalType.HW.Contains("09.70"))
                {
                    if ((!swStrFromTerminal.Contains("ERA") & eraFwInFile) || (swStrFromTerminal.Contains("ERA") && !eraFwInFile))
                    {
                        return FWUpdateResult.UnsupportedTerminal;
                    }
                }

                AddToLog("Началось форматирование прошивки");

                // Formatting starts only after every check has passed; a failed format stops
                // before any block is written.
                if (SetParamValue(new VarIdClass(VarId.FWARE_FORMAT)))
                {
                    AddToLog("Форматирование прошло успешно");
                }
                else
                {
                    AddToLog("Ошибка при форматировании прошивки");
                    return FWUpdateResult.FormatError;
                }

                // For these three types the first four bytes are dropped before the CRC and length
                // are computed, so both describe the trimmed image.
                if (terminalType is Fort114MType || terminalType is Fort114EMType || terminalType is Fort114PlusType)
                {
                    fwDataBytes = fwDataBytes.Skip(4).ToArray(); //для 114 у временной прошивки первые 4 байта заголовок сообщения
                }

                // Offsets count bytes of fw, which holds 4 CRC bytes, then 4 length bytes, then
                // the image. Each frame is a 4-byte offset followed by 240 payload bytes.
                int wrOffset = 0;
                int writeByteCount = 240;

                Crc32 crc32hash = new Crc32();
                crc32hash.ComputeHash(fwDataBytes);

                List<byte> fw = new List<byte>();
                // BitConverter writes in the machine's byte order, so on a little-endian PC the
                // CRC and the length go least significant byte first.
                fw.AddRange(BitConverter.GetBytes(crc32hash.CrcValue));
                fw.AddRange(BitConverter.GetBytes(fwDataBytes.Length));
                fw.AddRange(fwDataBytes);

                // Worked example: a 1000-byte image makes fw 1008 bytes long. It is sent as frames
                // at offsets 0, 240, 480, 720 and 960, and the last frame holds 48 real bytes
                // followed by 192 padding bytes.
                while (wrOffset < fw.Count)
                {
                    List<byte> fwFrme = new List<byte>();

                    int curOffset = wrOffset;
                    fwFrme.AddRange(BitConverter.GetBytes(curOffset));
                    for (int i = 0; i < writeByteCount; i++)
                    {
                        if (wrOffset < fw.Count)
                        {
                            // Every real byte is XORed with 0x55, including the CRC and length
                            // bytes, so 0x00 goes out as 0x55 and 0xFF as 0xAA.
                            fwFrme.Add((byte)(fw[wrOffset] ^ 0x55)); //декод защиты от дурака. теперь защищены все байты, в том числе нулевой
                        }
                        else
                        {
                            fwFrme.Add(0xFF); //для конечного дополнения до блока fwBlock байтом 0xFF НЕ используется исключающее ИЛИ 0x55
                        }

                        wrOffset++;
                    }

                    VarIdClass fwData = new VarIdClass(VarId.FWARE_WRITE);
                    VarIdClass fwResponse = null;
                    fwData.SetByteArrayData(fwFrme);

                    // A failed send, or a success with no answer, aborts with UnknownError;
                    // whatever was already written stays on the terminal.
                    if (SetParamValueWithAnswer(fwData, out fwResponse) && (fwResponse != null))
                    {
                        var ansByteArray = fwResponse.GetBytes().ToArray();
                        // The echoed offset is read as an int starting five bytes before the end
                        // of the answer, so answers shorter than five bytes are rejected.
                        if (ansByteArray.Length < 5)
                        {
                            AddToLog("Error fware offset received");
                            return FWUpdateResult.UnknownError;
                        }

                        int ansOffset = ByteConverter.getIntFromLI(ansByteArray, ansByteArray.Length - 5);

                        // On a mismatch the loop follows the terminal: it re-reads HW_VERSION,
                        // discards the text, and continues 240 bytes after the offset the terminal
                        // reported. For example, if 480 was sent and 240 came back, the next frame
                        // starts at 480 again.
                        if (curOffset != ansOffset)
                        {
                            AddToLog(string.Format("Error fware offset: rcv!=snd ({0} - {1})", ansOffset, curOffset));

                            GetParamText(VarId.HW_VERSION);
                            wrOffset = ansOffset + writeByteCount;
                        }

                        // Progress is wrOffset minus the 8 header bytes, so it reads 232 after the
                        // first frame. After the last frame it can exceed the image length,
                        // because the padding is counted.
                        StateChanged?.Invoke(ManagerState.FwUpdateProgress, VarId.FWARE_WRITE, (wrOffset - 8).ToString());
                    }
                    else
                    {
                        AddToLog("Error fware block write");
                        return FWUpdateResult.UnknownError;
                    }
                }

                AddToLog("Прошивка успешно обновлена");
                return FWUpdateResult.Success;
            }
            catch (Exception e)
            {
                AddToLog("Ошибка при обновлении прошивки: " + e.Message);
            }

            return FWUpdateResult.UnknownError;
        }
        /// <summary>
        /// Follows the same sequence as UploadFirmWare. Only the HW and SW version reads are
        /// awaited; the format step, each block write and the re-read after an offset mismatch use
        /// the blocking calls, so the calling thread waits during those round trips.
        /// </summary>
        public async Task<FWUpdateResult> UploadFirmWareAsync(byte[] fwDataBytes, string filePath)
        {
            try
            {
                AddToLog("Началась загрузка прошивки");

                //проверка на совпадение HW в файле и в терминале
                string hardwareVersion = await GetParamTextAsync(VarId.HW_VERSION); //HW.XXX
                var terminalType = FortType.GetFortTypeByHW(hardwareVersion);
                if (terminalType == null)
                {
                    AddToLog("Неподдерживаемый тип терминала " + hardwareVersion);
                    return FWUpdateResult.UnsupportedTerminal;
                }
                AddToLog("HW_VERSION из терминала: " + hardwareVersion + ", " + terminalType?.GetType().Name);

                string hwStrFromFile = terminalType.GetHwVerFromFile(fwDataBytes, IsSecuredBin(fwDataBytes)); //HW.0XXX
                string HwSubstr = FortType.HWsubstring(hardwareVersion);

                AddToLog("HW_VERSION из файла: " + hwStrFromFile);

                if (IsSecuredBin(fwDataBytes) && !(HwSubstr.Contains("07.") || HwSubstr.Contains("09.")))
                {   //защищенный бинарник. имя файла должно содержать HW терминала
                    if (!filePath.Split(new string[] { "\\" }, StringSplitOptions.None).Last().Contains(hardwareVersion.Substring(1, 4)))
                    {
                        AddToLog("Ошибка при обновлении прошивки: HW версии не совпадают.");
                        return FWUpdateResult.HwMismatch;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(hwStrFromFile) || string.IsNullOrEmpty(HwSubstr) || FortType.HWsubstring(hardwareVersion) != hwStrFromFile)
                    {
                        AddToLog("Ошибка при обновлении прошивки: HW версии в файле и в терминале не совпадают.");
                        return FWUpdateResult.HwMismatch;
                    }
                }
                string swStrFromTerminal = await GetParamTextAsync(VarId.SW_VERSION);       //1.0.XX или ERAMX.X.XX
                string swStrFromFile = terminalType.GetSwVerFromFile(fwDataBytes);          //1.0.XX или ERAMX.X.XX             
                if (terminalType.HW.Contains("09.50") && !(swStrFromTerminal.Contains(swStrFromFile)) && !swStrFromTerminal.Contains("1.70") && !swStrFromFile.Contains("1.71"))
                {
                    AddToLog("Ошибка при обновлении прошивки: выбранная прошивка предназначена для другого терминала.");
                    return FWUpdateResult.UnsupportedTerminal;
                }
                if (terminalType.HW.Contains("09.30") && !(swStrFromTerminal.Contains(swStrFromFile)))
                {
                    AddToLog("Ошибка при обновлении прошивки: выбранная прошивка предназначена для другого терминала.");
                    return FWUpdateResult.UnsupportedTerminal;
                }

                bool eraFwInFile = terminalType.EraByteExistsInFile(fwDataBytes);

                if (terminalType.HW.Contains("09.30") || terminalType.HW.Contains("09.50") || terminalType.HW.Contains("09.70"))
                {
                    if ((!swStrFromTerminal.Contains("ERA") & eraFwInFile) || (swStrFromTerminal.Contains("ERA") && !eraFwInFile))
                    {
                        return FWUpdateResult.UnsupportedTerminal;
                    }
                }

                AddToLog("Началось форматирование прошивки");

                if (SetParamValue(new VarIdClass(VarId.FWARE_FORMAT)))
                {
                    AddToLog("Форматирование прошло успешно");
                }
                else
                {
                    AddToLog("Ошибка при форматировании прошивки");
                    return FWUpdateResult.FormatError;
                }

                if (terminalType is Fort114MType || terminalType is Fort114EMType || terminalType is Fort114PlusType)
                {
                    fwDataBytes = fwDataBytes.Skip(4).ToArray(); //для 114 у временной прошивки первые 4 байта заголовок сообщения
                }

                int wrOffset = 0;
                int writeByteCount = 240;

                Crc32 crc32hash = new Crc32();
                crc32hash.ComputeHash(fwDataBytes);

                List<byte> fw = new List<byte>();
                fw.AddRange(BitConverter.GetBytes(crc32hash.CrcValue));
                fw.AddRange(BitConverter.GetBytes(fwDataBytes.Length));
                fw.AddRange(fwDataBytes);

                while (wrOffset < fw.Count)
                {
                    List<byte> fwFrme = new List<byte>();

                    int curOffset = wrOffset;
                    fwFrme.AddRange(BitConverter.GetBytes(curOffset));
                    for (int i = 0; i < writeByteCount; i++)
                    {
                        if (wrOffset < fw.Count)
                        {
                            fwFrme.Add((byte)(fw[wrOffset] ^ 0x55)); //декод защиты от дурака. теперь защищены все байты, в том числе нулевой
                        }
                        else
                        {
                            fwFrme.Add(0xFF); //для конечного дополнения до блока fwBlock байтом 0xFF НЕ используется исключающее ИЛИ 0x55
                        }

                        wrOffset++;
                    }

                    VarIdClass fwData = new VarIdClass(VarId.FWARE_WRITE);
                    VarIdClass fwResponse = null;
                    fwData.SetByteArrayData(fwFrme);

                    if (SetParamValueWithAnswer(fwData, out fwResponse) && (fwResponse != null))
                    {
                        var ansByteArray = fwResponse.GetBytes().ToArray();
                        if (ansByteArray.Length < 5)
                        {
                            AddToLog("Error fware offset received");
                            return FWUpdateResult.UnknownError;
                        }

                        int ansOffset = ByteConverter.getIntFromLI(ansByteArray, ansByteArray.Length - 5);

                        if (curOffset != ansOffset)
                        {
                            AddToLog(string.Format("Error fware offset: rcv!=snd ({0} - {1})", ansOffset, curOffset));

                            GetParamText(VarId.HW_VERSION);
                            wrOffset = ansOffset + writeByteCount;
                        }

                        StateChanged?.Invoke(ManagerState.FwUpdateProgress, VarId.FWARE_WRITE, (wrOffset - 8).ToString());
                    }
                    else
                    {
                        AddToLog("Error fware block write");
                        return FWUpdateResult.UnknownError;
                    }
                }

                AddToLog("Прошивка успешно обновлена");
                return FWUpdateResult.Success;
            }
            catch (Exception e)
            {
                AddToLog("Ошибка при обновлении прошивки: " + e.Message);
            }

            return FWUpdateResult.UnknownError;
        }

        #endregion FirmWare

        #region Config
        /// <summary>
        /// Writes the file through UploadFile at the hex base address 10020000. timeoutSeconds
        /// matters only when the terminal's SW version starts with "0." or "00.".
        /// </summary>
        public bool UploadConfig(string file, int timeoutSeconds = 10)
        {
            return UploadFile("10020000", file, timeoutSeconds);
        }

        /// <summary>
        /// Awaited form of UploadConfig with the same address and timeout.
        /// </summary>
        public async Task<bool> UploadConfigAsync(string file, int timeoutSeconds = 10)
        {
            return await UploadFileAsync("10020000", file, timeoutSeconds);
        }
        #endregion Config

        #region File
        /// <summary>
        /// Streams a file to the terminal as READ_MEMORY set requests, each holding a 4-byte
        /// address plus up to 240 raw bytes. When SW_VERSION starts with "0." or "00.", it also
        /// waits for a "CFG UPDATE COMPLETE" debug packet whose message parses to 0. The handler is
        /// attached before anything is sent and removed in finally.
        /// </summary>
        internal bool UploadFile(string address, string file, int timeoutSeconds = 10)
        {
            bool result = false;
            bool testFW = false;

            // Runs on the device's receive path. int.Parse throws on a non-numeric message, and
            // PacketReceivedFromDevice then logs that as a parse error.
            DebugPacketReceivedEventHandler packHandler = delegate (FortPacket.DebugPacket fortPacket)
            {
                if (!fortPacket.Comment.Equals("LOAD CFG COMPLETE")) { };  //!!! ДЛЯ СОВМЕСТИМОСТИ
                if (fortPacket.Comment.Equals("CFG UPDATE COMPLETE") && (int.Parse(fortPacket.Message) == 0))
                {
                    result = true;
                }
            };
            DebugPacketReceived += packHandler;

            // Timing starts before the upload, so the time spent sending blocks counts against
            // timeoutSeconds.
            DateTime start = DateTime.UtcNow;

            try
            {
                // The "request error" text of a failed read doesn't start with "0.", so in that
                // case the wait is skipped.
                string SWver = GetParamText(VarId.SW_VERSION);
                if (SWver.StartsWith("0.") || SWver.StartsWith("00."))
                {
                    testFW = true;
                }

                byte[] fileBytes = System.IO.File.ReadAllBytes(file);
                uint wrOffset = 0;
                uint writeByteCount = 240;
                AddToLog("total bytes = " + fileBytes.Length.ToString());
                // The address is parsed as hex, so "10020000" becomes 0x10020000 (268566528); a
                // non-hex string throws and ends in the catch.
                uint baseAddress = Convert.ToUInt32(address, 16);

                bool realyEOF = false;

                // The loop runs once more after the last data frame, because realyEOF sends a
                // frame carrying only the address just past the end. For a 500-byte file, frames
                // go at offsets 0, 240, 480 (holding 20 bytes), then an address-only frame at 500.
                // An empty file sends nothing.
                while (wrOffset < fileBytes.Length || realyEOF)
                {
                    List<byte> fwFrme = new List<byte>();

                    uint curOffset = wrOffset;
                    AddToLog(wrOffset.ToString());
                    // Each frame's address is the base plus the file offset. No padding is added,
                    // so the last data frame is shorter than 240 bytes.
                    fwFrme.AddRange(BitConverter.GetBytes(baseAddress + curOffset));
                    for (int i = 0; i < writeByteCount; i++)
                    {
                        if (wrOffset < fileBytes.Length)
                        {
                            fwFrme.Add(fileBytes[wrOffset++]); //без дополнительных преобразований
                        }
                    }

                    VarIdClass fwData = new VarIdClass(VarId.READ_MEMORY);
                    VarIdClass fwResponse = null;
                    fwData.SetByteArrayData(fwFrme);

                    // Only the send result is checked; the answer itself is not examined.
                    if (!SetParamValueWithAnswer(fwData, out fwResponse))
                    {
                        AddToLog("Error upload file block write");
                        return false;
                    }

                    if (realyEOF)
                        break;

                    if (wrOffset == fileBytes.Length)
                        realyEOF = true;
                }

                // Polls every 100 ms until the handler sets result or the timeout counted from
                // start runs out; a timeout returns false.
                if (testFW)
                {
                    while (!result && ((DateTime.UtcNow - start).TotalSeconds < timeoutSeconds))
                    {
                        Thread.Sleep(100);
                    }
                    return result;
                }

                // When the SW version doesn't trigger the wait, a fully sent file counts as
                // success.
                return true;
            }
            catch (Exception e)
            {
                AddToLog("Ошибка при загрузке файла: " + e.Message);
            }
            finally
            {
                DebugPacketReceived -= packHandler;
            }

            // Reached only after an exception, such as an unreadable file, which has already been
            // logged.
            return false;
        }

        /// <summary>
        /// Same flow as UploadFile. Only the SW_VERSION read is awaited; block writes go through
        /// SetParamValueWithAnswer and the wait uses Thread.Sleep, so the calling thread is held
        /// for those.
        /// </summary>
        internal async Task<bool> UploadFileAsync(string address, string file, int timeoutSeconds = 10)
        {
            bool result = false;
            bool testFW = false;

            DebugPacketReceivedEventHandler packHandler = delegate (FortPacket.DebugPacket fortPacket)
            {
                if (!fortPacket.Comment.Equals("LOAD CFG COMPLETE")) { };  //!!! ДЛЯ СОВМЕСТИМОСТИ
                if (fortPacket.Comment.Equals("CFG UPDATE COMPLETE") && (int.Parse(fortPacket.Message) == 0))
                {
                    result = true;
                }
            };
            
            DebugPacketReceived += packHandler;

            DateTime start = DateTime.UtcNow;

            try
            {
                string SWver = await GetParamTextAsync(VarId.SW_VERSION);
                if (SWver.StartsWith("0.") || SWver.StartsWith("00."))
                {
                    testFW = true;
                }

                byte[] fileBytes = System.IO.File.ReadAllBytes(file);
                uint wrOffset = 0;
                uint writeByteCount = 240;
                AddToLog("total bytes = " + fileBytes.Length.ToString());
                uint baseAddress = Convert.ToUInt32(address, 16);

                bool realyEOF = false;

                while (wrOffset < fileBytes.Length || realyEOF)
                {
                    List<byte> fwFrme = new List<byte>();

                    uint curOffset = wrOffset;
                    AddToLog(wrOffset.ToString());
                    fwFrme.AddRange(BitConverter.GetBytes(baseAddress + curOffset));
                    for (int i = 0; i < writeByteCount; i++)
                    {
                        if (wrOffset < fileBytes.Length)
                        {
                            fwFrme.Add(fileBytes[wrOffset++]); //без дополнительных преобразований
                        }
                    }

                    VarIdClass fwData = new VarIdClass(VarId.READ_MEMORY);
                    VarIdClass fwResponse = null;
                    fwData.SetByteArrayData(fwFrme);

                    if (!SetParamValueWithAnswer(fwData, out fwResponse))
                    {
                        AddToLog("Error upload file block write");
                        return false;
                    }

                    if (realyEOF)
                        break;

                    if (wrOffset == fileBytes.Length)
                        realyEOF = true;
                }

                if (testFW)
                {
                    while (!result && ((DateTime.UtcNow - start).TotalSeconds < timeoutSeconds))
                    {
                        Thread.Sleep(100);
                    }
                    return result;
                }

                return true;
            }
            catch (Exception e)
            {
                AddToLog("Ошибка при загрузке файла: " + e.Message);
            }
            finally
            {
                DebugPacketReceived -= packHandler;
            }

            return false;
        }
        #endregion File

        #region Debug
        /// <summary>
        /// Returns true as soon as any of the 16 bytes from offset 0x1C to 0x2B is non-zero.
        /// Formatting a byte as two hex digits and comparing it with "00" is the same as testing it
        /// for zero. The array needs at least 44 bytes.
        /// </summary>
        private bool IsSecuredBin(byte[] fw)
        {
            for (int i = 0x1C; i <= 0x2B; i++)
            {
                if (fw[i].ToString("x2") != ("00")) //хотя бы один байт между 0x1C и 0x2B отличается от "00"?
                    return true;
            }

            return false; //только если все байты 0x00, иначе считается что файл ЗАЩИЩЕННЫЙ                
        }

        /// <summary>
        /// Starts the helper's capture first, so a fake device gets only that. For a real terminal
        /// it reads HW_VERSION. 09.50 types get CAN debug level 1 and then the AT command
        /// "cantransparent=1", which is sent only if the level was confirmed. Other types get IO
        /// level 3 and no AT command. The time the level change took is logged.
        /// </summary>
        internal void StartCanCaptcher(bool isFakeFort)
        {
            Stopwatch watch = new Stopwatch();

            DebugPacketHelper.StartCanCaptcher();

            if (isFakeFort)
            {
                return;
            }

            try
            {
                string hardwareVersion = GetParamText(VarId.HW_VERSION);
                // If GetFortTypeByHW returns null, reading .HW throws; the catch below reports
                // REST and swallows it.
                bool is095 = FortType.GetFortTypeByHW(hardwareVersion).HW.Contains("09.50");
                if (is095)
                {
                    watch.Start();
                    if (!ChangeDebugLevel(DebugTaskId.CAN, 1))
                    {
                        AddToLog("Error Set CAN_DBG Log");
                        return;
                    }
                    else
                        AddToLog("Set CAN_DBG Log");

                    watch.Stop();
                    AddToLog($"set dbg lvl {watch.ElapsedMilliseconds} ms");
                    GetAtCmdValue("cantransparent=1");
                }
                else
                {
                    watch.Start();
                    if (!ChangeDebugLevel(DebugTaskId.IO, 3))
                    {
                        AddToLog("Error Set CAN_DBG Log");
                    }
                    else
                        AddToLog("Set CAN_DBG Log");
                    watch.Stop();
                    AddToLog($"set dbg lvl {watch.ElapsedMilliseconds} ms");
                }
            }
            catch
            {
                SetRestState();
            }
        }

        /// <summary>
        /// Hands the file straight to the helper's emulator; nothing is sent to the terminal here.
        /// </summary>
        public void StartCanEmulator(string file)
        {
            DebugPacketHelper.StartCanEmulator(file);
        }

        /// <summary>
        /// Mirrors StartCanCaptcher. It stops the helper's capture, then for 09.50 types sets CAN
        /// level 0 and sends "cantransparent=0" even if the level change failed. Other types go
        /// back to IO level 1.
        /// </summary>
        public void StopCanCaptcher(bool isFakeFort)
        {
            DebugPacketHelper.StopCanCaptcher();

            if (isFakeFort)
            {
                return;
            }

            try
            {
                string hardwareVersion = GetParamText(VarId.HW_VERSION);
                bool is095 = FortType.GetFortTypeByHW(hardwareVersion).HW.Contains("09.50");
                if (is095)
                {
                    if (!ChangeDebugLevel(DebugTaskId.CAN, 0))
                    {
                        AddToLog("Error UNSet CAN_DBG Log");
                    }
                    else
                        AddToLog("UNSet CAN_DBG Log");
                    GetAtCmdValue("cantransparent=0");
                }
                else
                {
                    if (!ChangeDebugLevel(DebugTaskId.IO, 1))
                    {
                        AddToLog("Error UNSet CAN_DBG Log");
                    }
                    else
                        AddToLog("UNSet CAN_DBG Log");
                }
            }
            catch
            {
                SetRestState();
            }
        }

        public void StopCanEmulator()
        {
            DebugPacketHelper.StopCanEmulator();
        }

        /// <summary>
        /// Returns the helper's result for opening the recording file.
        /// </summary>
        public bool StartCanSaveToFile(string file)
        {
            return DebugPacketHelper.StartCanSaveToFile(file);
        }

        public void StopRecording()
        {
            DebugPacketHelper.StopCanRecording();
        }

        /// <summary>
        /// Internal entry point that lets code outside this class raise the public CanDbgReceived
        /// event.
        /// </summary>
        internal void CanDbgReceived2(Can.CanMsgClass canMsg)
        {
            CanDbgReceived?.Invoke(canMsg);
        }

        /// <summary>
        /// Only raises SetTerminalCanMask with the given arguments; nothing is sent to the terminal
        /// here.
        /// </summary>
        public void SetupTerminalCanMask(int idInProto, uint idCan, int offset, int bitCnt, bool bigEndian)
        {
            SetTerminalCanMask?.Invoke(idInProto, idCan, offset, bitCnt, bigEndian);
        }
        #endregion Debug

        #region State
        /// <summary>
        /// Sends DEBUG_LEVEL_SET with DebugIF.NULL and returns true only if the response shows the
        /// requested level for that task. WIFI and CAN are both checked against
        /// DebugLevelWIFIorCAN, so both confirm through the same field. A task id not listed
        /// returns false even when the terminal answered.
        /// </summary>
        public bool ChangeDebugLevel(DebugTaskId debugTask, byte debugLevel)
        {
            try
            {
                StateChanged?.Invoke(ManagerState.DebugStateRequest, VarId.UNDEFINED, "Set debug level");
                FortPacket.DebugStatePacket response = DebugStatePacketSender.DebugStateRequest(DebugStateRequestTypes.DEBUG_LEVEL_SET, DebugIF.NULL, debugTask, debugLevel);

                if (response == null)
                {
                    return false;
                }

                switch (debugTask)
                {
                    case DebugTaskId.BB:
                        return response.DebugLevelBB == debugLevel;
                    case DebugTaskId.GPS:
                        return response.DebugLevelGPS == debugLevel;
                    case DebugTaskId.GSM:
                        return response.DebugLevelGSM == debugLevel;
                    case DebugTaskId.IO:
                        return response.DebugLevelIO == debugLevel;
                    case DebugTaskId.MASTER:
                        return response.DebugLevelMASTER == debugLevel;
                    case DebugTaskId.SERIAL0:
                        return response.DebugLevelSERIAL0 == debugLevel;
                    case DebugTaskId.SERIAL1:
                        return response.DebugLevelSERIAL1 == debugLevel;
                    case DebugTaskId.SERIAL2:
                        return response.DebugLevelSERIAL2 == debugLevel;
                    case DebugTaskId.SERIAL3:
                        return response.DebugLevelSERIAL3 == debugLevel;
                    case DebugTaskId.SERIAL4:
                        return response.DebugLevelSERIAL4 == debugLevel;
                    case DebugTaskId.USER:
                        return response.DebugLevelUSER == debugLevel;
                    case DebugTaskId.WIFI:
                        return response.DebugLevelWIFIorCAN == debugLevel;
                    case DebugTaskId.CAN:
                        return response.DebugLevelWIFIorCAN == debugLevel;
                    default:
                        return false;
                }
            }
            finally
            {
                SetRestState();
            }
        }

        /// <summary>
        /// Returns the EXT_INFO bytes without parsing them, or null when no answer arrives.
        /// </summary>
        public byte[] GetExtendedTerminalState()
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, VarId.EXT_INFO, string.Empty);
                VarIdClass readedVarId = UserPacketSender.RequestParamValue(VarId.EXT_INFO);

                if (readedVarId == null)
                {
                    return null;
                }

                var readBytes = readedVarId.GetBytes();

                return readBytes.ToArray();
            }
            finally
            {
                SetRestState();
            }
        }
        
        /// <summary>
        /// Task-based twin of GetExtendedTerminalState; only the request is awaited.
        /// </summary>
        public async Task<byte[]> GetExtendedTerminalStateAsync()
        {
            try
            {
                StateChanged?.Invoke(ManagerState.SendGetParam, VarId.EXT_INFO, string.Empty);
                VarIdClass readedVarId = await UserPacketSender.RequestParamValueAsync(VarId.EXT_INFO);

                if (readedVarId == null)
                {
                    return null;
                }

                var readBytes = readedVarId.GetBytes();

                return readBytes.ToArray();
            }
            finally
            {
                SetRestState();
            }
        }

        /// <summary>
        /// Attaches a handler for self-test debug packets, sends the AT command "csft", then checks
        /// once per second until a result text has arrived or timeoutSeconds have passed. It
        /// returns the message of "#SELF TEST RESULT", or of "#SELF TEST REQ ERROR" when that code
        /// is above 2 or not a number. Codes 0 to 2 leave the wait running, and an empty string
        /// means no result arrived in time.
        /// </summary>
        public string GetSelfTestResultValue(int timeoutSeconds)
        {
            // GetAtCmdValue raises its own SendGetParam and REST, so during the wait listeners see
            // REST, not this DebugStateRequest.
            StateChanged?.Invoke(ManagerState.DebugStateRequest, VarId.SELF_TEST_RES, "Ожидание результатов самотестирования");

            string result = string.Empty;


            DebugPacketReceivedEventHandler packHandler = delegate (FortPacket.DebugPacket fortPacket)
            {
                if (fortPacket.Comment == "#SELF TEST RESULT")
                {
                    lock (this)
                    {
                        result = fortPacket.Message;
                    }
                }

                if (fortPacket.Comment == "#SELF TEST REQ ERROR")
                {
                    // An unparseable message counts as 255, which passes the greater-than-2 test,
                    // so non-numeric error text is returned as the result.
                    if (!int.TryParse(fortPacket.Message, out int errorCode))
                    {
                        errorCode = 255;
                    }

                    if (errorCode > 2)
                    {
                        lock (this)
                        {
                            result = fortPacket.Message;
                        }
                    }
                    
                }
            };
            DebugPacketReceived += packHandler;

            // The handler is attached before the command goes out, so an immediate answer is not
            // missed.
            GetAtCmdValue("csft");

            DateTime start = DateTime.UtcNow;

            try
            {
                // The sleep comes before the check, so even an instant answer returns after about
                // a second. A timeout of 5 allows up to about five one-second checks.
                while ((DateTime.UtcNow - start).TotalSeconds < timeoutSeconds)
                {
                    Thread.Sleep(1000);

                    if (!string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                }
            }
            catch
            {
                SetRestState();
            }
            finally
            {
                DebugPacketReceived -= packHandler;
            }

            return result;
        }
        #endregion State
    }
}
