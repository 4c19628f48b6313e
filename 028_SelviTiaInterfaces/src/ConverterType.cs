/*
 * Names the three kinds of value conversion: numeric, enumeration and ASCII text.
 */
using System;

namespace SelviTia.Interfaces
{
    public enum ConverterType
    {
        Numeric,
        Enum,
        ASCII
    }
}
