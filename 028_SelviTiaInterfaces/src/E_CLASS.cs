using System;
using System.Linq;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// UNKNOWN is 0, so an unset field reads as UNKNOWN. The order fixes the numeric values, so add
    /// new members only at the end.
    /// </summary>
    public enum E_CLASS
    {
        UNKNOWN,                                   /* Unknown */
        ARRAY,                                     /* Array */
        BITFIELD,                                  /* Bit Field */
        ENUM,                                      /* Enumeration */
        ENUMARR,                                   /* Array of Enumerations */
        INTERPOLATION_1D,                          /* 1-D Interpolation */
        INTERPOLATION_2D,                          /* 2-D Interpolation */
        PRELOOKUP,                                 /* Pre-Lookup */
        TEXT,                                      /* Text */
        VAR,                                       /* Variable */
        VAROFST                                    /* Offset Variable */
    }
}
