/*
 * Numeric data kinds: unsigned, signed, float or double, with Unsigned as default.
 */
using System;

namespace GarvaBex
{
    public enum DataType { Unsigned, Signed, Float, Double }
}
