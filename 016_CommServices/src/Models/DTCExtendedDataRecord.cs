/*
 * Public-field holder for a LampColor and two 64-bit values, LampStatus and DTCCount.
 */
using System;

namespace CommServices.Models
{
    public class DTCExtendedDataRecord
    {
        public LampColor LampColor;
        public Int64 LampStatus;
        public Int64 DTCCount;
    }
}
