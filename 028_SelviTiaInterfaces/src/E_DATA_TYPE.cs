using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Members get implicit values in declared order (UNKNOWN=0, BOOL1=1 and so on), so inserting
    /// one shifts every value after it.
    /// </summary>
    public enum E_DATA_TYPE
    {
        UNKNOWN,                                   /* Unknown */
        BOOL1,                                     /* Boolean, 1 bit */
        UINT1,                                     /* Unsigned integer, 1 byte */
        UINT2,                                     /* Unsigned integer, 2 bytes */
        UINT3,                                     /* Unsigned integer, 3 bytes */
        UINT4,                                     /* Unsigned integer, 4 bytes */
        SINT1,                                     /* Signed integer, 1 byte */
        SINT2,                                     /* Signed integer, 2 bytes */
        SINT3,                                     /* Signed integer, 3 bytes */
        SINT4,                                     /* Signed integer, 4 bytes */
        REAL4,                                     /* Floating point, 4 bytes */
        REAL8,                                     /* Floating point, 8 bytes */
        TEXTCHAR,                                  /* ASCII Character */
        ENUMTEXT                                   /* Enumeration */
    }
}
