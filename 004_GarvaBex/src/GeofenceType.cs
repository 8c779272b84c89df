/*
 * Geofence shapes, with NOT_SET at 0 and the rest numbered from 1.
 */
namespace GarvaBex
{
    public enum GeofenceType
    {
        NOT_SET=0,
        CIRCLE,
        QUADRANGLE,
        ROAD,
        POLYGON,
        DYNAMIC,
        DEMO_POINT
    }
}
