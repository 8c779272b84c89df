/*
 * Base for packet wrappers: keeps the source USB packet and its type, and GetBytes returns null
 * unless a derived class overrides it.
 */
using ObvaTro;
using System.Collections.Generic;

namespace VelteVik.FortPacket
{
    public class BasePacket
    {
        public UsbFortPacketTypes PacketType;
        public UsbFortPacket UsbPacket;

        public BasePacket(UsbFortPacket usbFortPacket)
        {
            this.PacketType = usbFortPacket.PacketType;
            this.UsbPacket = usbFortPacket;
        }

        public BasePacket()
        {
        }

        public virtual List<byte> GetBytes()
        {
            return null;
        }
    }
}
