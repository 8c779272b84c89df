// Stand-in for FortProtocols.buffer of the maker's server library: a receive buffer whose section start moves as packets are consumed.
using System.Collections.Generic;

namespace FortProtocols
{
    public class buffer
    {
        private readonly List<byte> data = new List<byte>();
        private int start;

        public byte this[int index] => getByte(index);

        public void add(byte[] bytes, int offset, int count)
        {
            data.RemoveRange(0, start);
            start = 0;
            for (int i = 0; i < count; i++)
                data.Add(bytes[offset + i]);
        }

        public bool BuffHaveData() { return start < data.Count; }
        public int getLength() { return data.Count - start; }
        public int getBuffLength() { return data.Count; }
        public int getStartSection() { return start; }
        public byte getByte(int index) { return data[start + index]; }

        public void NextByteStartSection(int count = 1)
        {
            start = System.Math.Min(start + count, data.Count);
        }

        public void getPaket(int count, out byte[] paket)
        {
            paket = data.GetRange(start, count).ToArray();
        }

        public void clear()
        {
            data.Clear();
            start = 0;
        }
    }
}
