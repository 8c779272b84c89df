/*
 * Byte-sized debug payload type codes from 0x10 through 0x24, each set explicitly. Apart from
 * SIG_CMD and REJECT, every name starts with ID_ or TEXT_ and then gives a value kind.
 */
namespace VelteVik
{

    public enum DebugTypeId : byte
    {
        ID_TEXT = 0x10,
        TEXT_TEXT = 0x11,
        ID_BIN = 0x12,
        TEXT_BIN = 0x13,
        SIG_CMD = 0x14,
        REJECT = 0x15,
        ID_UINT = 0x16,
        TEXT_UINT = 0x17,
        TEXT_INT = 0x18,
        TEXT_INT16_ARR = 0x19,
        TEXT_INT32_ARR = 0x1A,
        ID_CHART_INT16_ARR = 0x1B,
        TEXT_FLOAT = 0x1C,
        TEXT_DOUBLE = 0x1D,
        ID_INT = 0x1E,
        ID_FLOAT = 0x1F,
        ID_DOUBLE = 0x20,
        TEXT_FLOAT_ARR = 0x21,
        TEXT_DOUBLE_ARR = 0x22,
        ID_FLOAT_ARR = 0x23,
        ID_DOUBLE_ARR = 0x24,
    }
}
