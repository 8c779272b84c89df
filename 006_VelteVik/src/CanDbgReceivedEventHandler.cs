/*
 * Declares the callback type that receives one CAN message object per event.
 */
namespace VelteVik
{
    public delegate void CanDbgReceivedEventHandler(Can.CanMsgClass canMsg);
}
