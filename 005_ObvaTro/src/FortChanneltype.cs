/*
 * Names the connection kinds. Only the first five members have their own values; the rest are
 * aliases, so COM, RS485 and Tcp all equal TCP (3).
 */
namespace ObvaTro
{
    public enum FortChanneltype
    {
        NONE = 0,
        DFU = 1,
        USB = 2,
        TCP = 3,
        TCPClient = 4,
        None = NONE,
        Usb = USB,
        FT_CHANNEL_USB = USB,
        RightConnector = USB,
        Tcp = TCP,
        LeftConnector = TCP,
        ChannelTypeUDP = TCP,
        COM = TCP,
        RS485 = TCP,
        TcpClient = TCPClient,
        ChannelTypeRS232ForUI = TCPClient,
        USB_emul_RS232 = TCPClient,
        Jlinkchannel_27 = DFU,
    }
}
