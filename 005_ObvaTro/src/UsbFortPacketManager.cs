/*
 * Turns a byte stream into packets. Bytes are ignored until a 0x7E header arrives; after that,
 * every byte goes into one UsbFortPacket until it reports completion.
 */
using LanviTor;
using System;

namespace ObvaTro
{
    public class UsbFortPacketManager
    {
        private const Byte PacketHeader = 0x7E;

        private UsbFortPacket fortPacket;

        public UsbFortPacket ProcessNextByte(byte receivedByte)
        {
            if (fortPacket == null && receivedByte == PacketHeader) //Если считали из порта заголовок пакета
            {
                fortPacket = new UsbFortPacket();  //создали новый пакет для дальнейшего заполнения
            }
                
            try
            {
                if (fortPacket != null && fortPacket.ProcessNextByte(receivedByte))
                {
                    // Completed packets whose type is still UNKNOWN are dropped instead of
                    // returned.
                    if (fortPacket.PacketType != UsbFortPacketTypes.UNKNOWN)
                    {
                        UsbFortPacket ret = fortPacket;
                        fortPacket = null;
                        return ret;
                    }
                    else
                    {
                        fortPacket = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // A CRC or length error drops the partial packet, so the next 0x7E starts fresh,
                // and the exception is passed on to the caller.
                fortPacket = null;
                throw ex;
            }

            return null;

        }

    }
}
