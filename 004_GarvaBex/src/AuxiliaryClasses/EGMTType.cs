/*
 * Enumerates the ASN and UVEOS values, with UNKNOWN set to -1.
 */
namespace GarvaBex
{
    public enum EGMTType
    {
        UNKNOWN = -1,
        ASN = 0,
        UVEOS = 1
    }
}
