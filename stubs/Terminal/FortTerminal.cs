// Stand-in for a Fort terminal (the device itself), so that the configurator's jobs that talk to a terminal can run
// here. It keeps parameter values in memory (every parameter of the interface at its default, what a file gives over
// them), answers USER reads with the stored value, stores writes of the parameters it holds and acknowledges them
// (0 = done, 1 = rejected: a parameter it does not hold), and closes the connection after a RESET write. Frames are
// the USER frames of 006 UserPacket / 005 framing.
// It tells its firmware, HW and device info (IMEI) and keeps access control (password, lock, "RW"/"R-"/"--" status).
// Listen mode serves the configurator's TCP client (TcpTedixDevice); client mode logs in to the configurator's
// TCP server (FortWatcher) with a FORT-111 login frame carrying its IMEI, waits for "CONNECT" and then serves.
// Actions: takes firmware frames (FWARE_FORMAT/FWARE_WRITE) and checks the image's length and CRC32, sets its clock from
// AT "csettime=…", answers READ_STATE with a FORT-111 record of its clock, position, satellites and external power,
// takes the commands of the tab buttons (format black box, calibrations, driving-style resets) and measures its calibration.
// Usage: Terminal [--listen PORT | --connect HOST:PORT] [--imei IMEI] [--params FILE] [--clock-offset SECONDS]
//   FILE lines: <VarId name or number> <s|w|l|f|h> <value>  (string, word, long, float, hex bytes); # comments.
using ObvaTro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using VelteVik;
using VelteVik.FortPacket;

namespace Terminal
{
    public partial class FortTerminal
    {
        public readonly Dictionary<int, List<byte>> Values = new Dictionary<int, List<byte>>();
        public string Imei => Encoding.ASCII.GetString(Values[(int)VarId.VAR_IMEI].TakeWhile(b => b != 0).ToArray());
        public Action<string> Log = Console.WriteLine;

        public FortTerminal()
        {
            SetInterface();
            Set("VAR_IMEI", "s", "861230040000017");
            Set("POINT_BACKLOG_SIZE", "l", "100000");
            SetIdentity();
        }

        // Every parameter the interface names (the tvar_id items of GarvaBex's embedded new_user_vars.xml but its own 70000+
        // ones) at the item's default: defval, else its first choice, else zero / empty of its tvar_type (a byte array's defval
        // is the view's: two zero bytes); and the parts items are read and written through (ASN period seconds, server
        // authorization masks).
        void SetInterface()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(typeof(GarvaBex.mainForm).Assembly.GetManifestResourceStream("GarvaBex.Resources.new_user_vars.xml"));
            foreach (XmlElement item in doc.SelectNodes("//var[@tvar_id < 70000][@tvar_type]"))
            {
                string kind = item.GetAttribute("tvar_type") == "byte_array" ? "h" : item.GetAttribute("tvar_type").Substring(0, 1);
                string value = kind == "h" ? "0000" : item.HasAttribute("defval") ? item.GetAttribute("defval") : item.SelectSingleNode("item/@val")?.Value ?? (kind == "s" ? "" : "0");
                Set(item.GetAttribute("tvar_id"), kind, value);
            }
            foreach (string part in new[] { "NT_MAIN_TIMEOUT_SEC", "SPEED_MAX_SAMPLING_SEC", "ACCEL_SAMPLING_SEC", "ACCEL_TRANSMIT_SEC", "RDS_MASK_PASS1", "RDS_MASK_PASS2" })
            {
                Set(part, "w", "0");
            }
        }

        // What the configurator asks on connect: firmware version, HW version, device info (the IMEI), GNSS module;
        // access control (FORT-114M/114+): on when VAR_AUTH_ON is 11235, password in VID_ASN_PASSWORD; firmware type (UVEOS),
        // eCall state (FORT-112 EG(M)-MT: 0, ASN), version table (EG-MT: one with CAN filters) and filter control mask
        // (its byte 18 the most filters), Wi-Fi module version (FORT-114 Wi-Fi); FIRMWARE_VER when the last terminal comes back.
        void SetIdentity()
        {
            Set("F_DEVICE_VERSION", "s", "1.70b30");
            Set("FIRMWARE_VER", "s", "1.70b30");
            Set("VAR_FIRMWARE_TYPE", "w", "0");
            Set("VAR_ECALL_STATE", "w", "0");
            Set("VAR_VER_TABLE_MAIN_1", "w", "92");
            Set("VAR_VER_TABLE_MAIN_2", "w", "180");
            Set("VAR_VER_TABLE_MAIN_3", "w", "130");
            Set("VAR_VER_TABLE_MAIN_4", "w", "115");
            Set("VAR_CAN_FILTERS_CONTROL_MASK", "h", "00000000000000000000000000000000000010");
            Set("VAR_WIFI_VER", "s", "");
            Set("F_CURRENT_HW_VERSION", "s", "05.20");
            Set("VAR_GNSS_MODULE_TYPE", "w", "1");
            Set("VAR_AUTH_ON", "w", "0");
            Set("VAR_AUTH_READ_ENABLE", "w", "1");
            Set("VID_ASN_PASSWORD", "s", "1234");
            Set("BluetoothServiceData2", "s", "0");
        }

        bool unlocked;

        // "RW" without access control or after the right password, else "R-" when reading is allowed, else "--"
        string AuthStatus()
        {
            bool on = Values.TryGetValue((int)VarId.VAR_AUTH_ON, out var o) && o.Count >= 2 && BitConverter.ToUInt16(o.ToArray(), 0) == 11235;
            bool read = Values.TryGetValue((int)VarId.VAR_AUTH_READ_ENABLE, out var r) && r.Any(b => b != 0);
            return !on || unlocked ? "RW" : read ? "R-" : "--";
        }

        // A write the access control lets through (the password, the lock and, in RW, any); the password unlocks, the lock locks.
        bool Authorize(UserPacket request)
        {
            string text = Encoding.ASCII.GetString(request.Parameter.GetBytes().TakeWhile(b => b != 0).ToArray());
            switch (request.Parameter.Id)
            {
                case VarId.VAR_PASSWORD:
                    unlocked = Values.TryGetValue((int)VarId.VID_ASN_PASSWORD, out var pass) && text == Encoding.ASCII.GetString(pass.TakeWhile(b => b != 0).ToArray());
                    return true;
                case VarId.BluetoothServiceData2 when text == "123456789012345":
                    unlocked = false;
                    return true;
                default:
                    return AuthStatus() == "RW";
            }
        }

        public void Set(string id, string kind, string value)
        {
            VarIdClass v = new VarIdClass((VarId)Enum.Parse(typeof(VarId), id));
            switch (kind)
            {
                case "s": v.SetStringData(value); break;
                case "w": v.SetUShortData(ushort.Parse(value)); break;
                case "l": v.SetUIntData(uint.Parse(value)); break;
                case "f": v.SetFloatData(float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "h": v.SetByteArrayData(Enumerable.Range(0, value.Length / 2).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToList()); break;
                default: throw new ArgumentException("kind " + kind);
            }
            Values[v.IdNum] = v.GetBytes();
            if (v.Id == VarId.VAR_IMEI)
            {
                Values[(int)VarId.DEVICE_INFO] = v.GetBytes();
            }
        }

        public void Load(string file)
        {
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                Set(parts[0], parts[1], parts.Length > 2 ? parts[2] : "");
            }
        }

        /// <summary>Serves the configurator on one connection until it closes or a RESET comes.</summary>
        public void Serve(Stream stream)
        {
            UsbFortPacketManager framer = new UsbFortPacketManager();
            byte[] buffer = new byte[1024];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    UsbFortPacket packet;
                    try { packet = Frame(ref framer, buffer[i], stream); }
                    catch (Exception e) { Log(e.Message); continue; }
                    if (packet != null && !Answer(packet, stream))
                    {
                        return;
                    }
                }
            }
        }

        // Answers one frame; false when the terminal goes to reset.
        bool Answer(UsbFortPacket packet, Stream stream)
        {
            if (packet.PacketType != UsbFortPacketTypes.USER)
            {
                Log("not served: " + packet);
                return true;
            }
            UserPacket request = new UserPacket(packet);
            BeforeAnswer(request);
            if (Act(request, stream))
            {
                AfterAnswer(request, stream);
                return true;
            }
            int id = request.Parameter.IdNum;
            bool reset = request.IsWrite && request.Parameter.Id == VarId.RESET;
            VarIdClass answer = new VarIdClass(request.Parameter.Id);
            if (id == (int)VarId.VAR_AUTH_STATUS)
            {
                Set("VAR_AUTH_STATUS", "s", AuthStatus());
            }
            List<byte> value;
            if (!Values.TryGetValue(id, out value))
            {
                value = new List<byte>();
            }
            if (request.IsWrite)
            {
                bool held = reset || (Values.ContainsKey(id) || id == (int)VarId.VAR_PASSWORD) && Authorize(request);
                if (held && !reset)
                {
                    Values[id] = value = request.Parameter.GetBytes();
                }
                answer.SetByteArrayData(new List<byte> { (byte)(held ? 0 : 1) });
            }
            Log($"{(request.IsWrite ? "write" : "read")} {id} {request.Parameter.Id}: {BitConverter.ToString(value.ToArray())}");

            Send(stream, UserPacket.GetRequestPacket(answer, request.IsWrite, value).GetBytes());
            AfterAnswer(request, stream);
            return !reset;
        }

        // The terminal actions of the tab items: firmware frames, the clock, the state record.
        public TimeSpan ClockOffset;                          // terminal clock = UTC + offset; AT "csettime=HH:mm:ss dd.MM.yy" sets it
        public readonly List<byte> Firmware = new List<byte>(); // CRC32 + length header and image, as FWARE_WRITE frames bring it
        public bool? FirmwareOk;                              // the received image matches its header's length and CRC32
        public int GpsState = 3, Satellites = 8;              // the state record: GPS status, satellites, position, external power
        public double Latitude = 55.752, Longitude = 37.617, ExternalPower = 12.34;
        public int Gravity = 981, Roll = 2, Pitch = 358, Yaw = 0;   // what the road-accident calibration measures

        // Answers the requests the actions send; false for plain reads and writes.
        bool Act(UserPacket request, Stream stream)
        {
            List<byte> data = new List<byte> { 0 };
            switch (request.Parameter.Id)
            {
                case VarId.FWARE_FORMAT when request.IsWrite:
                    Firmware.Clear();
                    FirmwareOk = null;
                    break;
                case VarId.FWARE_WRITE when request.IsWrite:
                    data = FirmwareFrame(request.Parameter.GetBytes());
                    break;
                case VarId.AT_CMD when request.IsWrite:
                    string command = request.Parameter.GetStringData();
                    if (command.StartsWith("csettime="))
                    {
                        ClockOffset = DateTime.ParseExact(command.Substring(9), "HH:mm:ss dd.MM.yy", System.Globalization.CultureInfo.InvariantCulture) - DateTime.UtcNow;
                    }
                    break;
                case VarId.READ_STATE when !request.IsWrite:
                    data = StateRecord();
                    break;
                case VarId.FormatBB when request.IsWrite:              // commands: done at once
                case VarId.CALIBRATE_GYRO when request.IsWrite:
                case VarId.DrStyleResetAcc when request.IsWrite:
                case VarId.DrStyleApplyAcc when request.IsWrite:
                case VarId.RdCalibrFlag when request.IsWrite:
                    break;
                case VarId.RoadAccidentCalibration when request.IsWrite:  // measures gravity (cm/s²) and its mounting angles
                    foreach (var measured in new[] { ("RdCalibrFlag", Gravity), ("CalibratedRollAngle", Roll), ("CalibratedPitchAngle", Pitch), ("YawCalibratedValue", Yaw) })
                    {
                        Set(measured.Item1, "w", measured.Item2.ToString());
                    }
                    break;
                default:
                    return false;
            }
            Log($"{(request.IsWrite ? "write" : "read")} {request.Parameter.IdNum} {request.Parameter.Id}: {BitConverter.ToString(request.Parameter.GetBytes().ToArray())}, answered {data.Count} bytes");
            VarIdClass answer = new VarIdClass(request.Parameter.Id);
            answer.SetByteArrayData(data);
            Send(stream, UserPacket.GetRequestPacket(answer, request.IsWrite, data).GetBytes());
            return true;
        }

        // A frame: offset (4 LE) + bytes ^ 0x55 (0xFF after the image). Answer: the offset + 0 (done); the last one checks the image.
        List<byte> FirmwareFrame(List<byte> frame)
        {
            int offset = BitConverter.ToInt32(frame.ToArray(), 0);
            for (int i = 4; i < frame.Count; i++)
            {
                int at = offset + i - 4;
                while (Firmware.Count <= at) Firmware.Add(0xFF);
                Firmware[at] = (byte)(frame[i] ^ 0x55);
            }
            int length = Firmware.Count >= 8 ? BitConverter.ToInt32(Firmware.ToArray(), 4) : int.MaxValue;
            if (Firmware.Count >= 8 + (long)length)
            {
                Firmware.RemoveRange(8 + length, Firmware.Count - 8 - length);
                Crc32 crc = new Crc32();
                crc.ComputeHash(Firmware.Skip(8).ToArray());
                FirmwareOk = crc.CrcValue == BitConverter.ToUInt32(Firmware.ToArray(), 0);
                Log($"firmware of {length} bytes received, CRC32 {(FirmwareOk == true ? "ok" : "wrong")}");
            }
            List<byte> answer = BitConverter.GetBytes(offset).ToList();
            answer.Add(0);
            return answer;
        }

        // FORT-111 record (kind 0x02): section 2F = date, GPS status, position (ddmm.mmmm floats), satellites; 1F = external power (BCD).
        public List<byte> StateRecord()
        {
            DateTime now = DateTime.UtcNow + ClockOffset;
            byte bcd(int v) => (byte)(v / 10 * 16 + v % 10);
            float fort(double degrees) => (float)(Math.Truncate(degrees) * 100 + (degrees - Math.Truncate(degrees)) * 60);
            List<byte> record = new List<byte> { 0xDA, 0x02, 0x0B, 0, 0, 0x5A, 0x2F, 0x18, 0x16 };
            record.AddRange(new[] { now.Day, now.Month, now.Year % 100, now.Hour, now.Minute, now.Second }.Select(bcd));
            record.AddRange(new byte[] { (byte)(0x20 | GpsState), 0x42 });
            record.AddRange(BitConverter.GetBytes(fort(Latitude)).Concat(BitConverter.GetBytes(fort(Longitude))));
            record.AddRange(new byte[] { 0, 0, 0, 0, 0, 0, (byte)(0xE0 | Satellites), 0x1F, 0x03, 0x62 });
            int power = (int)Math.Round(ExternalPower * 100);
            record.AddRange(new[] { bcd(power / 100), bcd(power % 100), (byte)0xAA, (byte)0x55, (byte)0x01 });
            record[4] = (byte)record.Count;
            return record;
        }

        /// <summary>Listen mode: serves one configurator connection after another until the listener stops.</summary>
        public void Listen(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                {
                    try { Serve(client.GetStream()); }
                    catch (IOException e) { Log(e.Message); }
                }
                Log("connection closed");
            }
        }

        /// <summary>Client mode: logs in to FortWatcher, waits for "CONNECT", then serves.</summary>
        public void Login(string host, int port)
        {
            using (TcpClient client = new TcpClient(host, port))
            {
                Login(client);
            }
        }

        /// <summary>Client mode on a connection the caller made (and closes).</summary>
        public void Login(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] login = LoginFrame(Imei);
            stream.Write(login, 0, login.Length);
            byte[] connect = new byte[7];
            for (int got = 0, n; got < connect.Length; got += n)
            {
                if ((n = stream.Read(connect, got, connect.Length - got)) == 0)
                {
                    return;
                }
            }
            if (Encoding.ASCII.GetString(connect) != "CONNECT")
            {
                Log("no CONNECT: " + BitConverter.ToString(connect));
                return;
            }
            Serve(stream);
        }

        // FORT-111 login: DA 02 0B lenH lenL 5A <"0" + 15-digit IMEI as 8 BCD bytes> AA 55 <packet number>.
        public static byte[] LoginFrame(string imei)
        {
            string digits = ("0" + imei).PadRight(16, '0');
            List<byte> frame = new List<byte> { 0xDA, 0x02, 0x0B, 0x00, 0x11, 0x5A };
            frame.AddRange(Enumerable.Range(0, 8).Select(i => Convert.ToByte(digits.Substring(i * 2, 2), 16)));
            frame.AddRange(new byte[] { 0xAA, 0x55, 0x01 });
            return frame.ToArray();
        }

        static void Main(string[] args)
        {
            FortTerminal terminal = new FortTerminal();
            string option(string name) { int i = Array.IndexOf(args, name); return i >= 0 && i + 1 < args.Length ? args[i + 1] : null; }
            if (option("--params") != null)
            {
                terminal.Load(option("--params"));
            }
            if (option("--imei") != null)
            {
                terminal.Set("VAR_IMEI", "s", option("--imei"));
            }
            terminal.ClockOffset = TimeSpan.FromSeconds(double.Parse(option("--clock-offset") ?? "0"));
            if (option("--connect") != null)
            {
                string[] hostPort = option("--connect").Split(':');
                terminal.Login(hostPort[0], int.Parse(hostPort[1]));
                return;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(option("--listen") ?? "0"));
            listener.Start();
            Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
            terminal.Listen(listener);
        }
    }
}
