/*
 * Lists GNSS module kinds with UNKNOWN first at 0, which is the default.
 */
namespace GarvaBex
{
    public enum GNSSModules
    {
        UNKNOWN,
        UBLOX,
        MTK,
        STM,
        SIRF,
        NAVIS,
        ALLYSTAR,
        QUECTEL,
        LYNQ,
        ALLY1103,
        ALLY1105,
        ALLY1202
    }
}
