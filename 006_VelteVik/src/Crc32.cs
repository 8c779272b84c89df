namespace VelteVik
{
    // CRC-32 (reflected polynomial 0xEDB88320, initial value and final xor 0xFFFFFFFF) of firmware and config files.
    public class Crc32 : System.Security.Cryptography.HashAlgorithm
    {
        uint crc = 0xFFFFFFFF;

        public uint CrcValue { get; private set; }

        public override void Initialize() { crc = 0xFFFFFFFF; }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                crc ^= array[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
        }

        protected override byte[] HashFinal()
        {
            CrcValue = crc ^ 0xFFFFFFFF;
            crc = 0xFFFFFFFF;
            return System.BitConverter.GetBytes(CrcValue);
        }
    }
}
