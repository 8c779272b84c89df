/*
 * Byte order choices, where LittleEndian is value 0 and the default.
 */
namespace GarvaBex
{
    public enum Endianness { LittleEndian, BigEndian }
}
