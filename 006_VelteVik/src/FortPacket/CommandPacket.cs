/*
 * Command packet wrapper that only stores the USB packet through BasePacket.
 */
using ObvaTro;

namespace VelteVik.FortPacket
{
    class CommandPacket : BasePacket
    {
        public CommandPacket(UsbFortPacket usbFortPacket) :base(usbFortPacket)
        {
        }

        CommandTypeId commandTypeId;
    }
}
