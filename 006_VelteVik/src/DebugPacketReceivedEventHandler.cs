/*
 * Declares two callbacks: one for debug packets and one for debug state packets.
 */
namespace VelteVik
{
    public delegate void DebugPacketReceivedEventHandler(FortPacket.DebugPacket debugPacket);

    public delegate void DebugStatePacketReceivedEventHandler(FortPacket.DebugStatePacket debugStatePacket);
}
