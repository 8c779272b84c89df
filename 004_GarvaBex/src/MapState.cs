/*
 * Default, then an Over state and a Down state for each of five map element kinds, in that order.
 */
namespace GarvaBex
{
    public enum MapState
    {
        Default,
        OverCenter,
        OverCenterDown,
        OverRing,
        OverRingDown,
        OverDemoPoint,
        OverDemoPointDown,
        OverPolyPoint,
        OverPolyPointDown,
        OverPolygon,
        OverPolygonDown
    }
}
