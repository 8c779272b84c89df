using System;

namespace VelteVik.Can
{
    // One CAN message as the terminal reports it in a DEBUG ID_BIN frame (ID_CAN_DBG); kept as raw bytes.
    public class CanMsgClass
    {
        public byte[] Bin;
        public int FakeInterval;
        public DateTime RcvTime;

        public static CanMsgClass Parse(byte[] bin)
        {
            if (bin == null || bin.Length == 0)
            {
                return null;
            }
            return new CanMsgClass { Bin = (byte[])bin.Clone(), RcvTime = DateTime.Now };
        }
    }
}
