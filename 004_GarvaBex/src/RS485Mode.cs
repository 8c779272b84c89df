/*
 * RS485 modes; gaps give DutLLS 0, BioSmart 1, DV1 3, CANlog 4, Matrix 6, CardReader 7.
 */
namespace GarvaBex
{
    public enum RS485Mode
    {
        None = -1,
        DutLLS,
        BioSmart,
        DV1 = 3,
        CANlog,
        Matrix = 6,
        CardReader
    }
}
