using LanviTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaTro
{
    /// <summary>
    /// Builds one frame byte by byte. Byte 1 is the 0x7E header, since the manager starts a packet
    /// only on it. Byte 2 is the type, and bytes 3–5 give the length depending on the type. The
    /// frame passes when CRC.Calculate over all of its bytes is zero.
    /// </summary>
    public class UsbFortPacket
    {
        //***************************************************************************** 
        // каждый пакет состоит из 4 типа данных
        // 1. 0x7E - это константа элемент
        public List<byte> packet = new List<byte>();
        // 2. elem - 2 элемент - это тип пакета (command, debug, user, encrypt) 
        public UsbFortPacketTypes PacketType;
        // 3 и 4 элемент - это данные. Они могут быть разной длины и в обединии с 1-м 
        // и 2-м элементом и константы 0x7E образуют общий пакет

        // длина пакета (зависит от типа)
        // Каждый тип имеет свою длинну
        //    USER и COMMAND
        //          DATA длиной два байта (3 и 4 элемент)  Length (количество байт) = data * 256 + Length + (-7E + type + data) 
        //    DEBUG DATA длиной три и два байта !!!!(4 и 5 элемент)    Length (количество байт) = data + length + 1 +crc
        //    DEBUG_STATE (если data = 1 или 25, если data = 2 или 29)

        // КРС - это контрольная сумма. Вычисляется по определенному алгоритму. 
        // 7E see UART_CRC_Check !!!!
        private int packetLength = 0;

        /// <summary>
        /// По одному байту вырезать из потока и построить из них пакет. Если пакет готов, вернуть true
        /// </summary>
        /// <param name="receivedByte"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool ProcessNextByte(byte receivedByte)
        {
            packet.Add(receivedByte);
            //                          ВТОРОЙ БАЙТ
            if (packet.Count == 2) {
                // An undefined type byte leaves PacketType at its default value. The manager drops
                // a finished packet whose type is UNKNOWN.
                if (Enum.IsDefined(typeof(UsbFortPacketTypes), receivedByte))
                {
                    PacketType = (UsbFortPacketTypes)receivedByte;
                }

                return false;
            }


            //                          ТРЕТИЙ БАЙТ
            if(packet.Count == 3 && PacketType == UsbFortPacketTypes.DEBUG_STATE)
            {
                // Any other value leaves packetLength at 0, so the packet ends only at the
                // 1024-byte limit.
                if (receivedByte == 1)
                {
                    packetLength = 25;
                }

                if (receivedByte == 2)
                {
                    packetLength = 29;
                }
                return false;
            }


            //                          ЧЕТВЕРТЫЙ БАЙТ
            if (packet.Count == 4)
            {
                // USER и COMMAND и SERVER
                if (PacketType == UsbFortPacketTypes.USER || PacketType == UsbFortPacketTypes.COMMAND || PacketType == UsbFortPacketTypes.SERVER)
                {
                    // Total frame length. For example, length bytes 0x00 0x10 give 16 + 3 = 19
                    // bytes.
                    packetLength = packet[2] * 256 + packet[3] + 3;
                    return CheckPacketLength();
                }

                
            }


            //                          ЧЕТВЕРТЫЙ И ПЯТЫЙ БАЙТЫ
            if (PacketType == UsbFortPacketTypes.DEBUG)
            {
                if (packet.Count == 3)
                {
                    // A DEBUG frame whose third byte is 21 is complete at three bytes, with no CRC
                    // check.
                    if (packet[2] == 21)
                    {
                        return true;
                    }
                }

                // Debug
                if (packet.Count == 5)
                {
                    // For example, bytes 4 and 5 of 0x01 0x00 give 256 + 4 = 260 bytes.
                    packetLength = packet[3] * 256 + packet[4] + 4;
                    return CheckPacketLength();
                }
            }

            // Если буфер приема переполнился, то стоит его очистить
            if (packet.Count > 1024)
            {
                // Reached at 1025 bytes when no length was ever set or the set length was never
                // matched.
                var count = packet.Count;
                packet.Clear();
                this.PacketType = UsbFortPacketTypes.UNKNOWN;
                throw new Exception($"{Translator.GetTranslate("Big packet in buffer. Len")}: {count}");
            }

            //                          ПАКЕТ УЖЕ ПОЛНОСТЬЮ ГОТОВ
            if (packet.Count == packetLength)
            {
                // A mismatch clears the packet and throws with its hex dump.
                if (CRC.Check(packet))
                {
                    // Если контрольная сумма сошлась, то можно возвращаться
                    return true;
                }
                else
                {
                    var strPacket = PacketToString(packet);
                    packet.Clear();
                    this.PacketType = UsbFortPacketTypes.UNKNOWN;
                    throw new Exception(Translator.GetTranslate("CRC failed for packet") + ": " + strPacket);
                }
            }

            return false;


        }

        /// <summary>
        /// Never reports completion. It only rejects a declared length over 1024, although two
        /// length bytes allow up to 65535 + 4. Clearing before the throw lets the manager start
        /// over.
        /// </summary>
        private bool CheckPacketLength()
        {
            if (packetLength > 1024 || packetLength < 0)
            {
                packet.Clear();
                this.PacketType = UsbFortPacketTypes.UNKNOWN;
                throw new Exception($"{Translator.GetTranslate("Error length recived")} - {packetLength}");
            }

            return false;
        }

        private string PacketToString(List<Byte> packet)
        {
            try
            {
                StringBuilder builder = new StringBuilder(packet.Count * 2);
                for (var i = 0; i < packet.Count; i++)
                {
                    builder.Append(packet[i].ToString("X2"));
                }
                return builder.ToString();
            }
            catch
            {

            }
            return Translator.GetTranslate("Error parse byte to string");

        }

        public override string ToString()
        {
            return $"{PacketType}: {PacketToString(packet)}";
        }
    }
}
