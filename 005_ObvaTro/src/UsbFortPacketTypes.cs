namespace ObvaTro
{
    public enum UsbFortPacketTypes : byte
    {
        UNKNOWN = 0,
        USER = 1,
        DEBUG = 2,
        DEBUG_STATE = 3,
        COMMAND = 4,
        SERVER = 5,
        UserPacket = USER,
        DebugPacket = DEBUG,
        DebugStatePacket = DEBUG_STATE,
        Command = COMMAND,
    }
}
