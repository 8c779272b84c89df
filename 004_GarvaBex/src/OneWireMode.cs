/*
 * One-wire modes; None is -1 and NotUsed is 0, then upward.
 */
namespace GarvaBex
{
    public enum OneWireMode { None=-1, NotUsed, RFIDmatrix, iButton, TempSensors }
}
