/*
 * Lists the CAN types: Disabled, J1939, and 29-bit or 11-bit mask.
 */
namespace GarvaBex
{
    public enum CANType { Disabled, CanJ1939, CanMask29bit, CanMask11bit }
}
