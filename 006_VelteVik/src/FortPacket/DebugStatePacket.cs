using ObvaTro;
using System;
using System.Collections.Generic;

namespace VelteVik.FortPacket
{
    // DEBUG_STATE frames. Request: 7E 03 <request type> <debug IF> <task id> <level> CRC.
    // Answer: 7E 03 <1|2> <debug IF> <level of task 1..20 (29-byte form: 1..24)> CRC; the level of task n
    // (DebugTaskId) is at byte 3 + n, CAN (14) reports in the WIFI slot (11).
    public class DebugStatePacket : BasePacket
    {
        public DebugIF DebugIF;
        byte[] levels = new byte[0];

        public DebugStatePacket(UsbFortPacket usbFortPacket) : base(usbFortPacket)
        {
            if (usbFortPacket.packet.Count < 25)
            {
                throw new Exception("Small DebugStatePacket Data");
            }
            DebugIF = (DebugIF)usbFortPacket.packet[3];
            levels = usbFortPacket.packet.GetRange(3, usbFortPacket.packet.Count - 4).ToArray();
        }

        DebugStatePacket()
        {
            PacketType = UsbFortPacketTypes.DEBUG_STATE;
        }

        DebugStateRequestTypes requestType;
        DebugTaskId taskId;
        byte level;

        public static DebugStatePacket GetRequestPacket(DebugStateRequestTypes requestType, DebugIF debugIF, DebugTaskId taskId, byte level)
        {
            return new DebugStatePacket { requestType = requestType, DebugIF = debugIF, taskId = taskId, level = level };
        }

        public override List<byte> GetBytes()
        {
            return new List<byte> { 0x7E, (byte)UsbFortPacketTypes.DEBUG_STATE, (byte)requestType, (byte)DebugIF, (byte)taskId, level };
        }

        byte Level(DebugTaskId task) => (int)task < levels.Length ? levels[(int)task] : (byte)0;

        public byte DebugLevelMASTER => Level(DebugTaskId.MASTER);
        public byte DebugLevelGSM => Level(DebugTaskId.GSM);
        public byte DebugLevelGPS => Level(DebugTaskId.GPS);
        public byte DebugLevelIO => Level(DebugTaskId.IO);
        public byte DebugLevelBB => Level(DebugTaskId.BB);
        public byte DebugLevelSERIAL0 => Level(DebugTaskId.SERIAL0);
        public byte DebugLevelSERIAL1 => Level(DebugTaskId.SERIAL1);
        public byte DebugLevelSERIAL2 => Level(DebugTaskId.SERIAL2);
        public byte DebugLevelSERIAL3 => Level(DebugTaskId.SERIAL3);
        public byte DebugLevelSERIAL4 => Level(DebugTaskId.SERIAL4);
        public byte DebugLevelUSER => Level(DebugTaskId.USER);
        public byte DebugLevelWIFIorCAN => Level(DebugTaskId.WIFI);
    }
}
