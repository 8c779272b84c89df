/*
 * Computes and checks an 8-bit CRC over a packet's bytes, shifting out the least significant bit
 * first and folding in the constant 0x8C.
 */
using System.Collections.Generic;

namespace ObvaTro
{
    public static class CRC
    {
        public static bool Check(List<byte> packet)
        {
            // A packet that ends with the CRC of its earlier bytes gives 0 here. For example,
            // [0x01] yields 0x5E, so [0x01, 0x5E] passes. An empty list also gives 0 and passes.
            if (Calculate(packet) == 0)
                return true;
            return false;
        }

        public static byte Calculate(List<byte> packet)
        {
            byte outCrc = 0;

            // Крайний левый бит CRC приходится на 0 бит первого байта кадра 
            for (int j = 0; j < packet.Count; j++ )
            {
                outCrc ^= packet[j];

                for (int i = 0; i < 8; i++)
                {
                    if ((0x01 & outCrc) > 0)
                    {
                        outCrc = (byte)((outCrc >> 1) ^ 0x8C);
                    }
                    else
                    {
                        outCrc = (byte)(outCrc >> 1);
                    }
                }
            }

            return outCrc;
        }
    }
}
