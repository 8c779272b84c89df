/*
 * Numeric command type codes; values jump from 0x05 to 0x08, so 0x06 and 0x07 have no named member
 * here.
 */
namespace VelteVik
{
    public enum CommandTypeId
    {
        ANSWER             = 0x00,
        SERVER_CONNECT     = 0x01,
        SERVER_DISCONNECT  = 0x02,
        SERVER_CONNECTED   = 0x03,
        SERVER_DISCONNECTED= 0x04,
        PING               = 0x05,
        SET_MIC            = 0x08,
        SET_SPK            = 0x09,
        GET_MIC            = 0x0A,
        GET_SPK            = 0x0B
    }

}
