/*
 * Declares the callback that receives one user packet per event.
 */
namespace VelteVik
{
    public delegate void UserPacketReceivedEventHandler(FortPacket.UserPacket userPacket);
}
