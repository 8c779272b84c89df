/*
 * Debug tasks are numbered from 1 upward; CAN is fixed at 14, so 13 has no name.
 */
namespace VelteVik
{
    public enum DebugTaskId
    {
        MASTER = 1,
        GSM,
        GPS,
        IO,
        BB,
        SERIAL0,
        SERIAL1,
        SERIAL2,
        SERIAL3,
        USER,
        WIFI,
        SERIAL4,
        CAN = 14
    }

}
