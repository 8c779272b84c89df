/*
 * RS232 modes; numbering skips ahead, so Nmea 4, Matrix 5, Mdas9 6, PressurePro 8.
 */
namespace GarvaBex
{
    public enum RS232Mode
    {
        None = -1,
        NotUsed,
        CANlog,
        Nmea = 4,
        Matrix,
        Mdas9,
        PressurePro = 8
    }
}
