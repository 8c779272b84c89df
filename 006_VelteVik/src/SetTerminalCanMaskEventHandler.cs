/*
 * Callback taking two identifiers, a bit offset, a bit count and a big-endian flag.
 */
namespace VelteVik
{
    public delegate void SetTerminalCanMaskEventHandler(int idInProto, uint idCan, int offset, int bitCnt, bool bigEndian);
}
