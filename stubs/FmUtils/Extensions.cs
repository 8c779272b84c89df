// Stand-in for FmUtils.Extensions, an outside utility library no registry serves: the three List<byte> extensions
// that 003's AdditionalDataProcessor calls.
using System.Collections.Generic;

namespace FmUtils.Extensions
{
    public static class ByteListExtensions
    {
        public static void AddLittleEndianUShort(this List<byte> list, ushort value)
        {
            list.Add((byte)value);
            list.Add((byte)(value >> 8));
        }

        public static void AddLittleEndianUInt(this List<byte> list, uint value)
        {
            list.AddLittleEndianUShort((ushort)value);
            list.AddLittleEndianUShort((ushort)(value >> 16));
        }

        // CRC-16/CCITT-FALSE (poly 0x1021, init 0xFFFF); the code does not name the variant.
        public static ushort CRC16CCITT(this List<byte> list)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in list)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
