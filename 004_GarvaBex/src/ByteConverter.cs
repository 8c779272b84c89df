/*
 * Converts raw bytes into integers, floats, doubles, bits, bit fields, BCD numbers and strings,
 * and turns hex text back into bytes. Most readers come in pairs with the same decoding, one
 * taking a byte[] and one taking a buffer. The LI names assemble bytes low byte first, and the BI
 * names assemble them high byte first. Every method is static and keeps no state, so calls can
 * come in any order. Apart from the bit and bit-field helpers, none checks its arguments, so a
 * start too close to the end fails with the indexer's exception.
 */
using FortProtocols;
using System;
using System.Linq;
using System.Text;

namespace FM.Digy
{
    public class ByteConverter
    {

        /// <summary>
        /// Masks the upper nibble and shifts it down, so 0xA7 gives 0x0A.
        /// </summary>
        public static byte GetLeftHalfByte(byte b)
        {
            return (byte)((b & 0xF0) >> 4);
        }
        /// <summary>
        /// Masks the lower nibble only, so 0xA7 gives 0x07.
        /// </summary>
        public static byte GetRightHalfByte(byte b)
        {
            return (byte)(b & 0x0F);
        }

        // Get two-byte int(LE) by conjogating data array from start index
        public static ushort getUshortFromLI(byte[] data, int start)
        {
            // Adds the first byte to the second shifted left by 8, so the bytes 0x34, 0x12 give
            // 0x1234 (4660).
            return (ushort)(data[start] + (ushort)((int)data[start + 1] << 8));
        }

        /// <summary>
        /// Uses the same arithmetic as the byte[] version, reading through the buffer's indexer.
        /// </summary>
        public static ushort GetUshortFromLI(buffer data, int start)
        {
            return (ushort)(data[start] + (ushort)((int)data[start + 1] << 8));
        }

        // Get float(LE) by conjogating data array from start index
        public static float getFloatFromLI(byte[] data, int start)
        {
            // BitConverter reads the four bytes in the machine's own byte order, so the
            // little-endian reading holds only on a little-endian host.
            return BitConverter.ToSingle(data, start);
        }

        public static float GetFloatFromLI(buffer data, int start)
        {
            // Copies the bytes at start to start+3 into a fresh array, because BitConverter needs
            // a byte[]. Each pre-increment moves start to the next byte.
            byte[] bBuff = new byte[] { data[start],
                                        data[++start],
                                        data[++start],
                                        data[++start]};
            return BitConverter.ToSingle(bBuff, 0);
        }

        /// <summary>
        /// Reverses the four bytes before BitConverter decodes them on a little-endian host, so 3F
        /// 80 00 00 becomes 00 00 80 3F and decodes to 1.0.
        /// </summary>
        public static float GetFloatFromBI(byte[] data, int start)
        {
            byte[] lArr = new byte[4];
            // index starts at the last of the four bytes and each pre-decrement steps back one, so
            // lArr[0] gets data[start+3] and lArr[3] gets data[start].
            int index = start + 3;
            lArr[0] = data[index];
            lArr[1] = data[--index];
            lArr[2] = data[--index];
            lArr[3] = data[--index];
            return BitConverter.ToSingle(lArr, 0);
        }

        /// <summary>
        /// Does the same byte reversal as the byte[] overload, reading through the buffer's
        /// indexer.
        /// </summary>
        public static float GetFloatFromBI(buffer data, int start)
        {
            byte[] lArr = new byte[4];
            int index = start + 3;
            lArr[0] = data[index];
            lArr[1] = data[--index];
            lArr[2] = data[--index];
            lArr[3] = data[--index];
            return BitConverter.ToSingle(lArr, 0);
        }

        // Get double(LE) by conjogating data array from start index
        public static double getDoubleFromLI(byte[] data, int start)
        {
            // As with floats, the eight bytes are taken in the machine's byte order.
            return BitConverter.ToDouble(data, start);
        }

        public static double GetDoubleFromLI(buffer data, int start)
        {
            // Gathers the eight bytes from start to start+7, in order, into an array for
            // BitConverter.
            byte[] bBuff = new byte[] { data[start],
                                        data[++start],
                                        data[++start],
                                        data[++start],
                                        data[++start],
                                        data[++start],
                                        data[++start],
                                        data[++start]};
            return BitConverter.ToDouble(bBuff, 0);
        }

        // Get double(BE) by conjogating data array from start index
        public static double GetDoubleFromBI(byte[] data, int start)
        {
            // Reverses the eight bytes so the last input byte lands first, so 3F F0 00 00 00 00 00
            // 00 decodes as 1.0 on a little-endian host.
            byte[] lArr = new byte[8];
            int index = start + 7;
            lArr[0] = data[index];
            lArr[1] = data[--index];
            lArr[2] = data[--index];
            lArr[3] = data[--index];
            lArr[4] = data[--index];
            lArr[5] = data[--index];
            lArr[6] = data[--index];
            lArr[7] = data[--index];
            return BitConverter.ToDouble(lArr, 0);
        }
        /// <summary>
        /// Does the same eight-byte reversal for the buffer overload.
        /// </summary>
        public static double GetDoubleFromBI(buffer data, int start)
        {
            byte[] lArr = new byte[8];
            int index = start + 7;
            lArr[0] = data[index];
            lArr[1] = data[--index];
            lArr[2] = data[--index];
            lArr[3] = data[--index];
            lArr[4] = data[--index];
            lArr[5] = data[--index];
            lArr[6] = data[--index];
            lArr[7] = data[--index];
            return BitConverter.ToDouble(lArr, 0);
        }

        // Get short(BE) by conjogating data array from start index
        public static short GetShortFromBI(byte[] data, int start)
        {
            // The first byte is the high byte. In the default unchecked context the cast keeps the
            // low 16 bits, so 0xFF, 0xFE gives 0xFFFE, which is -2.
            return (short)(((int)data[start] << 8) + data[start + 1]);
        }

        public static short GetShortFromBI(buffer data, int start)
        {
            return (short)(((int)data[start] << 8) + data[start + 1]);
        }

        // Get short(LE) by conjogating data array from start index
        public static short getShortFromLI(byte[] data, int start)
        {
            // Takes the low byte first, so 0xFE, 0xFF combine to 0xFFFE, which becomes -2 as a
            // short.
            return (short)(data[start] + ((int)data[start + 1] << 8));
        }

        public static short GetShortFromLI(buffer data, int start)
        {
            return (short)(data[start] + ((int)data[start + 1] << 8));
        }

        // Get ushort(BE) by conjogating data array from start index
        public static ushort getUshortFromBI(byte[] data, int start)
        {
            // Takes the high byte first, so 0x12, 0x34 give 0x1234. Every sum fits in 16 bits, so
            // no sign handling is needed.
            return (ushort)(((int)data[start] << 8) + data[start + 1]);
        }

        public static ushort GetUshortFromBI(buffer data, int start)
        {
            return (ushort)(((int)data[start] << 8) + data[start + 1]);
        }

        // Get four-byte UInt(LE) by conjogating data array from start index
        public static uint getUintFromLI(byte[] data, int start)
        {
            // Each byte is widened to uint before shifting, so a top byte of 0x80 or more sets bit
            // 31 as a plain bit. For example, 01 00 00 80 gives 0x80000001.
            return (uint)data[start] + ((uint)data[start + 1] << 8) + ((uint)data[start + 2] << 16) + ((uint)data[start + 3] << 24);
        }

        public static uint GetUintFromLI(buffer data, int start)
        {
            return (uint)data[start] + ((uint)data[start + 1] << 8) + ((uint)data[start + 2] << 16) + ((uint)data[start + 3] << 24);
        }

        // Get four-byte UInt(BE) by conjogating data array from start index
        public static uint GetUintFromBI(byte[] data, int start)
        {
            return ((uint)data[start] << 24) + ((uint)data[start + 1] << 16) + ((uint)data[start + 2] << 8) + (uint)data[start + 3];
        }

        public static uint GetUintFromBI(buffer data, int start)
        {
            return ((uint)data[start] << 24) + ((uint)data[start + 1] << 16) + ((uint)data[start + 2] << 8) + (uint)data[start + 3];
        }


        // Get four-byte Int(LE) by conjogating data array from start index
        public static int getIntFromLI(byte[] data, int start)
        {
            // The bytes are promoted to int before shifting, so a last byte of 0x80 or more lands
            // in the sign bit and makes the result negative. For example, 00 00 00 80 gives
            // int.MinValue.
            return (int)data[start] + (data[start + 1] << 8) + (data[start + 2] << 16) + (data[start + 3] << 24);
        }

        public static int GetIntFromLI(buffer data, int start)
        {
            return (int)data[start] + (data[start + 1] << 8) + (data[start + 2] << 16) + (data[start + 3] << 24);
        }

        // Get four-byte Int(BE) by conjogating data array from start index
        public static int GetIntFromBI(byte[] data, int start)
        {
            // Assembles four bytes with the first byte as the most significant. A first byte of
            // 0x80 or more yields a negative value.
            return ((int)data[start] << 24) + (data[start + 1] << 16) + (data[start + 2] << 8) + (int)data[start + 3];
        }

        public static int GetIntFromBI(buffer data, int start)
        {
            return ((int)data[start] << 24) + (data[start + 1] << 16) + (data[start + 2] << 8) + (int)data[start + 3];
        }

        // Get eight-byte UInt(BE) by conjogating data array from start index
        public static ulong GetUlongFromBI(byte[] data, int start)
        {
            // Widens each byte to ulong before shifting, so shifts of 32 and more keep their bits.
            // The first byte becomes bits 56 to 63.
            return ((ulong)data[start] << 56) + ((ulong)data[start + 1] << 48) + ((ulong)data[start + 2] << 40) + ((ulong)data[start + 3] << 32)
                + ((ulong)data[start + 4] << 24) + ((ulong)data[start + 5] << 16) + ((ulong)data[start + 6] << 8) + (ulong)data[start + 7];
        }

        public static ulong GetUlongFromBI(buffer data, int start)
        {
            return ((ulong)data[start] << 56) + ((ulong)data[start + 1] << 48) + ((ulong)data[start + 2] << 40) + ((ulong)data[start + 3] << 32)
                + ((ulong)data[start + 4] << 24) + ((ulong)data[start + 5] << 16) + ((ulong)data[start + 6] << 8) + (ulong)data[start + 7];
        }
        // Get eight-byte UInt(LE) by conjogating data array from start index
        public static ulong getUlongFromLI(byte[] data, int start)
        {
            // The byte at start becomes bits 0 to 7 and the byte at start+7 becomes bits 56 to 63.
            return (ulong)data[start] + ((ulong)data[start + 1] << 8) + ((ulong)data[start + 2] << 16) + ((ulong)data[start + 3] << 24) +
                ((ulong)data[start + 4] << 32) + ((ulong)data[start + 5] << 40) + ((ulong)data[start + 6] << 48) + ((ulong)data[start + 7] << 56);
        }

        public static ulong GetUlongFromLI(buffer data, int start)
        {
            return (ulong)data[start] + ((ulong)data[start + 1] << 8) + ((ulong)data[start + 2] << 16) + ((ulong)data[start + 3] << 24) +
                ((ulong)data[start + 4] << 32) + ((ulong)data[start + 5] << 40) + ((ulong)data[start + 6] << 48) + ((ulong)data[start + 7] << 56);
        }

        // Get eight-byte Int(BE) by conjogating data array from start index
        public static long GetLongFromBI(byte[] data, int start)
        {
            // The casts to long let shifts up to 56 keep their bits. A first byte of 0x80 or more
            // gives a negative result.
            return ((long)data[start] << 56) + ((long)data[start + 1] << 48) + ((long)data[start + 2] << 40) + ((long)data[start + 3] << 32)
                + ((long)data[start + 4] << 24) + ((long)data[start + 5] << 16) + ((long)data[start + 6] << 8) + (long)data[start + 7];
        }
        public static long GetLongFromBI(buffer data, int start)
        {
            return ((long)data[start] << 56) + ((long)data[start + 1] << 48) + ((long)data[start + 2] << 40) + ((long)data[start + 3] << 32)
                + ((long)data[start + 4] << 24) + ((long)data[start + 5] << 16) + ((long)data[start + 6] << 8) + (long)data[start + 7];
        }
        // Get eight-byte Int(LE) by conjogating data array from start index
        public static long getLongFromLI(byte[] data, int start)
        {
            // Builds a long low byte first. A byte at start+7 of 0x80 or more makes the value
            // negative.
            return (long)data[start] + ((long)data[start + 1] << 8) + ((long)data[start + 2] << 16) + ((long)data[start + 3] << 24) +
                ((long)data[start + 4] << 32) + ((long)data[start + 5] << 40) + ((long)data[start + 6] << 48) + ((long)data[start + 7] << 56);
        }
        public static long GetLongFromLI(buffer data, int start)
        {
            return (long)data[start] + ((long)data[start + 1] << 8) + ((long)data[start + 2] << 16) + ((long)data[start + 3] << 24) +
                ((long)data[start + 4] << 32) + ((long)data[start + 5] << 40) + ((long)data[start + 6] << 48) + ((long)data[start + 7] << 56);
        }



        //получение одного бита в байте, нумерация с нуля
        public static byte getBit(byte b, int number)
        {
            // Positions outside 0 to 7 return 0 instead of throwing. Otherwise the byte is shifted
            // right and masked, so getBit(0x05, 2) returns 1.
            if (number > 7 || number < 0) return 0;
            else
                return (byte)((b >> number) & 1);
        }

        public static byte GetBit(uint b, int number)
        {
            // Uses the same range guard, widened to 0 to 31.
            if (number > 31 || number < 0) return 0;
            else
                return (byte)((b >> number) & 1);
        }
        public static uint SetBit(uint num, int bitPosition, bool value)
        {
            // An out-of-range position returns 0, not num.
            if (bitPosition > 31 || bitPosition < 0) return 0;
            else
            {
                // Setting ORs in the mask and clearing ANDs with its complement. So SetBit(0x0F,
                // 2, false) gives 0x0B, and SetBit(0, 31, true) gives 0x80000000.
                if(value) num |= (uint)(1 << bitPosition);
                else num &= ~(uint)(1 << bitPosition);
            }
            return num;
        }
        public static byte GetBit(int b, int number)
        {
            // Reinterpreting the int as uint keeps the bit pattern, so bit 31 of a negative number
            // reads as 1.
            return GetBit((uint)b, number);
        }

        public static byte GetBit(ulong b, int number)
        {
            // Guards the range 0 to 63. b is a ulong, so the shift is logical.
            if (number > 63 || number < 0) return 0;
            else
                return (byte)((b >> number) & 1);
        }

        public static byte GetBit(long b, int number)
        {
            // Reinterprets the long's bits, so bit 63 of a negative value reads as 1.
            return GetBit((ulong)b, number);
        }



        /// <summary>
        /// Extracts length bits starting at bit start. For example, GetPartUInt(0xABCD, 4, 8)
        /// shifts to 0xABC and masks with 0xFF to give 0xBC. A zero length, a negative start or a
        /// field running past bit 31 returns 0.
        /// </summary>
        public static int GetPartUInt(uint number, int start, int length)
        {
            if (start < 0 || length == 0 || start + length > 32) return 0;
            else
            {
                int r = (int)number >> start;
                r = r & ((1 << length) - 1);
                return r;
            }
        }

        public static int GetPartInt(int number, int start, int length)
        {
            // Passes the int's bit pattern to the unsigned version.
            return GetPartUInt((uint)number, start, length);
        }

        public static short GetPartShort(short number, int start, int length)
        {
            // Passes the short's bit pattern to the 16-bit unsigned version.
            return GetPartUShort((ushort)number, start, length);
        }

        public static short GetPartUShort(ushort number, int start, int length)
        {
            // Extracts the field within 16 bits and returns it as a short. A 16-bit field with its
            // top bit set therefore comes back negative; for example, start 0 and length 16 on
            // 0xFFFF give -1.
            if (start < 0 || length == 0 || start + length > 16) return 0;
            else
            {
                int r = number >> start;
                r = r & ((1 << length) - 1);
                return (short)r;
            }
        }

        public static long GetPartLong(Int64 number, int start, int length)
        {
            // Passes the long's bits to the 64-bit unsigned version.
            return GetPartULong((ulong)number, start, length);
        }

        public static long GetPartULong(ulong number, int start, int length)
        {
            if (start < 0 || length == 0 || start + length > 64) return 0;
            else
            {
                // The ulong is shifted before the cast, so the shift is logical. The mask is built
                // with 1L, so lengths above 31 don't wrap the way an int shift would.
                long r = (long)(number >> start);
                r = r & ((1L << length) - 1L);
                return r;
            }
        }

        public static byte GetPartByte(byte number, int start, int length)
        {
            // Extracts a field from a byte. For example, GetPartByte(0xB4, 2, 3) gives (0xB4 >> 2)
            // & 0x7 = 0x2D & 0x7 = 5.
            if (start < 0 || length == 0 || start + length > 8  ) return 0;
            else
            {
                int r = number >> start;
                r = r & ((1 << length) - 1);
                return (byte)r;
            }
        }

        // получение целых 4 байт в формате BCD c big из 4 байт начиная с индекса start
        public static long GetBcdFromBI(byte[] data, int start, int count)
        {
            // Prints each byte as two hex digits and parses the joined string as a decimal number,
            // so packed BCD 0x12, 0x34 gives 1234. A nibble from A to F, an index past the array,
            // or more digits than a long holds makes it throw, and the catch returns 0.
            try
            {
                string r = string.Empty;
                for (int i = 0; i < count; i++)
                {
                    r += data[start + i].ToString("X2");
                }
                return Convert.ToInt64(r);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        // получение целых 4 байт в формате BCD c little из 4 байт начиная с индекса start
        public static long GetBcdFromLI(byte[] data, int start, int count)
        {
            try
            {
                string r = string.Empty;
                // Walks the bytes from last to first, so the byte at start supplies the lowest two
                // digits. For example, 0x34, 0x12 gives 1234.
                for (int i = count - 1; i >= 0; i--)
                {
                    r += data[start + i].ToString("X2");
                }
                return Convert.ToInt64(r);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        //Перевод строки в byte array
        public static byte[] ConvertToByteArray(String value)
        {
            // Skips a leading "0x". An odd digit count is handled as if a 0 were prefixed, so
            // "0x1A2" gives { 0x01, 0xA2 }.
            int valueLength = value.Length;
            var startIndex = value.StartsWith("0x", StringComparison.Ordinal) ? 2 : 0;
            var charCount = valueLength - startIndex;
            var oddValue = false;

            if ((charCount % 2) != 0)
            {
                oddValue = true;
                charCount++; // padding for the odd value handler.
            }

            byte[] resultByteArray = new byte[charCount / 2];
            int byteIndex = 0;

            // With an odd count, the first digit alone forms the first byte as a low nibble, and
            // the loop then pairs the remaining digits.
            if (oddValue)
            {
                resultByteArray[byteIndex++] = FromCharacterToByte(value[startIndex], startIndex, 0);
                startIndex++;
            }

            for (int i = startIndex; i < value.Length; i += 2)
            {
                // Shifts the first digit of each pair into the high nibble and ORs it with the
                // second, so "A2" gives 0xA0 | 0x02.
                var msb = FromCharacterToByte(value[i], i, shift: 4);
                var lsb = FromCharacterToByte(value[i + 1], i + 1);

                resultByteArray[byteIndex++] = (byte)(msb | lsb);
            }

            return resultByteArray;
        }

        /// <summary>
        /// Maps one hex digit to its value, shifted left by shift. The index is used only in the
        /// exception message. Letters A to F and a to f map to 10 to 15, and any character outside
        /// the accepted ranges throws InvalidOperationException.
        /// </summary>
        private static byte FromCharacterToByte(char character, int index, int shift = 0)
        {
            var value = (byte)character;
            if (((0x40 < value) && (0x47 > value)) || ((0x60 < value) && (0x67 > value)))
            {
                // Both letter ranges have bit 0x40 set, and bit 0x20 then picks out lowercase. For
                // example, 'c' (0x63) becomes 0x63 + 10 - 0x61 = 12.
                if (0x40 == (0x40 & value))
                {
                    if (0x20 == (0x20 & value))
                    {
                        value = (byte)(((value + 10) - 0x61) << shift);
                    }
                    else
                    {
                        value = (byte)(((value + 10) - 0x41) << shift);
                    }
                }
            }
            else if ((0x29 < value) && (0x40 > value))
            {
                // Digits subtract 0x30, so '7' becomes 7, or 0x70 with shift 4.
                value = (byte)((value - 0x30) << shift);
            }
            else
            {
                throw new InvalidOperationException(String.Format("Character '{0}' at index '{1}' is not valid alphanumeric character.", character, index));
            }

            return value;
        }

        public static string getStringAscii(byte[] data, int start, int count)
        {
            // Encoding.ASCII turns bytes above 0x7F into '?'.
            return Encoding.ASCII.GetString(data, start, count);
        }

        public static string GetStringAscii(buffer data, int start, int count)
        {
            var str = new StringBuilder();
            for(int i=0; i< count; i++)
            {
                // Convert.ToChar maps each byte to the character with the same code. Bytes above
                // 0x7F therefore become Latin-1 characters here, where getStringAscii would give
                // '?'.
                str.Append(Convert.ToChar(data[start + i]));
            }
            return str.ToString();
        }

        public static string GetHexString(byte[] data)
        {
            return GetHexString(data, 0, data.Length);
        }

        public static string GetHexString(byte[] data, int startIndex, int length)
        {
            // BitConverter.ToString yields uppercase pairs joined by dashes, such as "0A-1B".
            // Removing the dashes gives "0A1B".
            return BitConverter.ToString(data, startIndex, length).Replace("-", string.Empty);
        }
    }
}
