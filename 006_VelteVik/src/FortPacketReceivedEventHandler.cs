/*
 * Declares the callback that receives one base packet per event.
 */
namespace VelteVik
{
    public delegate void FortPacketReceivedEventHandler(FortPacket.BasePacket fortPacket);
}
