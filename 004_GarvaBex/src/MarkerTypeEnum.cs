/*
 * Marker kinds, where Unknown is value 0 and so the default.
 */
namespace GarvaBex
{
    public enum MarkerTypeEnum {
        Unknown,
        Acceleration,
        Slowdowning,
        SideAcceleration,
        Time,
        Speed
    }
}
