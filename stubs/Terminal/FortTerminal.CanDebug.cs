// Stand-in for a Fort terminal (the device itself), its debug side: debug levels per task set by DEBUG_STATE requests
// (7E 03 <type> <IF> <task> <level> CRC, answered 7E 03 01 <IF> <levels of tasks 1..20> CRC, CAN in the WIFI slot),
// DEBUG frames (7E 02 <type> lenHi lenLo <task> ... CRC, length = total - 4) the way 006 DebugPacket decodes them:
// a TEXT_TEXT line per served USER request while the USER level is on, the AT command "cbuild" answered by MASTER
// with comment BUILDTIME, and, while IO is at level 3 or CAN is on, the CAN bus it sees as ID_BIN / ID_CAN_DBG
// frames: CAN id (4 bytes LE), DLC, 8 data bytes, time in ms (4 bytes LE), as the CAN scanner captures them.
using ObvaTro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VelteVik;
using VelteVik.FortPacket;

namespace Terminal
{
    public partial class FortTerminal
    {
        public readonly byte[] DebugLevels = new byte[21];
        List<byte> stateRequest;
        int framed;
        Timer canTimer;
        readonly DateTime bootTime = DateTime.Now;

        // Cuts the frames the configurator sends; DEBUG_STATE requests here, as its framer knows only their answers' lengths.
        UsbFortPacket Frame(ref UsbFortPacketManager framer, byte b, Stream stream)
        {
            if (stateRequest != null || framed == 1 && b == (byte)UsbFortPacketTypes.DEBUG_STATE)
            {
                if (stateRequest == null)
                {
                    stateRequest = new List<byte> { 0x7E };
                    framer = new UsbFortPacketManager();
                }
                stateRequest.Add(b);
                if (stateRequest.Count == 7)
                {
                    AnswerDebugState(stateRequest, stream);
                    stateRequest = null;
                    framed = 0;
                }
                return null;
            }
            framed = framed > 0 || b == 0x7E ? framed + 1 : 0;
            try
            {
                UsbFortPacket packet = framer.ProcessNextByte(b);
                framed = packet == null ? framed : 0;
                return packet;
            }
            catch (Exception)
            {
                framed = 0;
                throw;
            }
        }

        void AnswerDebugState(List<byte> request, Stream stream)
        {
            int task = request[4] == (byte)DebugTaskId.CAN ? (int)DebugTaskId.WIFI : request[4];
            if (request[2] == (byte)DebugStateRequestTypes.DEBUG_LEVEL_SET && task < DebugLevels.Length)
            {
                DebugLevels[task] = request[5];
            }
            Log($"debug state {(DebugStateRequestTypes)request[2]} task {(DebugTaskId)request[4]} level {request[5]}");
            Send(stream, new List<byte> { 0x7E, (byte)UsbFortPacketTypes.DEBUG_STATE, 1, request[3] }.Concat(DebugLevels.Skip(1).Take(20)).ToList());
            bool capture = DebugLevels[(int)DebugTaskId.IO] >= 3 || DebugLevels[(int)DebugTaskId.WIFI] >= 1;
            if (capture && canTimer == null)
            {
                canTimer = new Timer(_ => SendCan(stream), null, 0, 200);
            }
            else if (!capture)
            {
                canTimer?.Dispose();
                canTimer = null;
            }
        }

        // Parameters the debug side reads: HW_VERSION (unless set) tells the HW the terminal reports, AT_CMD takes AT commands.
        void BeforeAnswer(UserPacket request)
        {
            if (!Values.ContainsKey((int)VarId.HW_VERSION) && Values.TryGetValue((int)VarId.F_CURRENT_HW_VERSION, out List<byte> hw))
            {
                Values[(int)VarId.HW_VERSION] = hw;
            }
            if (!Values.ContainsKey((int)VarId.AT_CMD))
            {
                Values[(int)VarId.AT_CMD] = new List<byte>();
            }
        }

        void AfterAnswer(UserPacket request, Stream stream)
        {
            string command = Encoding.ASCII.GetString(request.Parameter.GetBytes().TakeWhile(b => b != 0).ToArray());
            if (DebugLevels[(int)DebugTaskId.USER] > 0)
            {
                Send(stream, TextFrame(DebugTaskId.USER, request.IsWrite ? "write" : "read", $"{request.Parameter.IdNum} {request.Parameter.Id} {command}"));
            }
            if (request.IsWrite && request.Parameter.Id == VarId.AT_CMD && command == "cbuild")
            {
                Send(stream, TextFrame(DebugTaskId.MASTER, "BUILDTIME", File.GetLastWriteTime(typeof(FortTerminal).Assembly.Location).ToString("dd.MM.yyyy HH:mm:ss")));
            }
        }

        static List<byte> DebugFrame(DebugTypeId type, DebugTaskId task, IEnumerable<byte> body)
        {
            List<byte> frame = new List<byte> { 0x7E, (byte)UsbFortPacketTypes.DEBUG, (byte)type, 0, 0, (byte)task };
            frame.AddRange(body);
            frame[3] = (byte)((frame.Count - 3) >> 8);
            frame[4] = (byte)(frame.Count - 3);
            return frame;
        }

        static List<byte> TextFrame(DebugTaskId task, string comment, string message)
        {
            Encoding cp1251 = Encoding.GetEncoding(1251);
            byte[] c = cp1251.GetBytes(comment);
            return DebugFrame(DebugTypeId.TEXT_TEXT, task, new[] { (byte)c.Length }.Concat(c).Concat(cp1251.GetBytes(message)));
        }

        // One round of the bus: engine speed (EEC1), wheel speed (CCVS) and fuel level (LFE) of a running J1939 vehicle.
        void SendCan(Stream stream)
        {
            uint ms = (uint)(DateTime.Now - bootTime).TotalMilliseconds;
            double t = ms / 1000.0;
            ushort rpm = (ushort)((900 + 600 * Math.Abs(Math.Sin(t / 10))) * 8);
            ushort speed = (ushort)((40 + 30 * Math.Abs(Math.Sin(t / 20))) * 256);
            byte fuel = (byte)(Math.Max(0, 200 - t / 60));
            try
            {
                foreach (var can in new[] {
                    new { id = 0x0CF00400u, data = new byte[] { 0xF0, 0x7D, 0x7D, (byte)rpm, (byte)(rpm >> 8), 0, 0xF0, 0x7D } },
                    new { id = 0x18FEF100u, data = new byte[] { 0xFF, (byte)speed, (byte)(speed >> 8), 0x1F, 0, 0, 0xC0, 0xFF } },
                    new { id = 0x18FEFC00u, data = new byte[] { 0xFF, fuel, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF } } })
                {
                    IEnumerable<byte> bin = BitConverter.GetBytes(can.id).Concat(new byte[] { 8 }).Concat(can.data).Concat(BitConverter.GetBytes(ms));
                    Send(stream, DebugFrame(DebugTypeId.ID_BIN, DebugTaskId.IO, new byte[] { (byte)((int)DebugMsgId.ID_CAN_DBG >> 8), (byte)DebugMsgId.ID_CAN_DBG }.Concat(bin)));
                }
            }
            catch (Exception e)
            {
                Log("CAN capture stopped: " + e.Message);
                canTimer?.Dispose();
                canTimer = null;
            }
        }

        void Send(Stream stream, List<byte> frame)
        {
            frame.Add(CRC.Calculate(frame));
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, frame.Count);
            }
        }
    }
}
