using ObvaTro;
using System;
using System.Collections.Generic;

namespace VelteVik.FortPacket
{
    // USER frame: 7E 01 lenH lenL <id> <value> CRC, len = id bytes + value + 2. An id below 64 takes one byte,
    // a bigger one two: ((id >> 8) & 0x3F) | 0x40, id & 0xFF. 0x80 in the first id byte marks a write.
    // The terminal answers a read with the value, a write with its result in the byte before the CRC (0 = done).
    public class UserPacket : BasePacket
    {
        public bool IsWrite;
        public VarIdClass Parameter;
        public bool isError;

        public UserPacket(UsbFortPacket usbFortPacket) : base(usbFortPacket)
        {
            List<byte> packet = usbFortPacket.packet;
            if (packet.Count < 6)
            {
                throw new Exception("Small UserPacket Data");
            }
            byte h = packet[4];
            int ptr = (h & 0x40) == 0x40 ? 6 : 5;
            int id = ptr == 6 ? (h & 0x3F) * 256 + packet[5] : h & 0x3F;
            IsWrite = (h & 0x80) == 0x80;
            Parameter = new VarIdClass((VarId)id);
            Parameter.FillData(packet, ptr);
            isError = IsWrite && (packet.Count - 1 <= ptr || packet[packet.Count - 2] != 0);
        }

        UserPacket()
        {
            PacketType = UsbFortPacketTypes.USER;
        }

        public static UserPacket GetRequestPacket(VarIdClass p, bool isWrite, List<byte> paramBytes = null)
        {
            return new UserPacket { IsWrite = isWrite, Parameter = p, paramBytes = paramBytes };
        }

        List<byte> paramBytes;

        public override List<byte> GetBytes()
        {
            List<byte> data = new List<byte>();
            byte write = (byte)(IsWrite ? 0x80 : 0);
            if (Parameter.IdNum < 64)
            {
                data.Add((byte)(Parameter.IdNum | write));
            }
            else
            {
                data.Add((byte)(((Parameter.IdNum >> 8) & 0x3F) | 0x40 | write));
                data.Add((byte)(Parameter.IdNum & 0xFF));
            }
            data.AddRange(IsWrite ? Parameter.GetBytes() : paramBytes ?? new List<byte>());

            List<byte> frame = new List<byte> { 0x7E, (byte)UsbFortPacketTypes.USER, (byte)((data.Count + 2) >> 8), (byte)(data.Count + 2) };
            frame.AddRange(data);
            return frame;
        }
    }
}
