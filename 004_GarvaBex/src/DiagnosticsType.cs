/*
 * Diagnostics choices are None, UDS or OBD, and None is the default.
 */
namespace GarvaBex
{
    public enum DiagnosticsType { None, UDS, OBD }
}
