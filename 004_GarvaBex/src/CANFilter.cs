using System.Collections.Generic;

namespace GarvaBex
{
    /// <summary>
    /// Один CAN-фильтр терминала (переменные CANFilter1..CANFilter256), хранится как пришедшие байты
    /// </summary>
    public class CANFilter
    {
        public List<byte> Bytes;

        public CANFilter(List<byte> bytes)
        {
            Bytes = new List<byte>(bytes);
        }

        public override string ToString()
        {
            return FM.Digy.ByteConverter.GetHexString(Bytes.ToArray());
        }
    }
}
