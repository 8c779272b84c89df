/*
 * Lists CAN modes; None is -1 and Can aliases Off at value 0.
 */
namespace GarvaBex
{
    public enum CanMode { None = -1, Off = 0, J1939, CanMask29, CanMask11, Can = Off }
}
