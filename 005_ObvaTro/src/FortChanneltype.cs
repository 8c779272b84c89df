namespace ObvaTro
{
    public enum FortChanneltype
    {
        NONE = 0,
        DFU = 1,
        USB = 2,
        TCP = 3,
        TCPClient = 4,
    }
}
