/*
 * Result object for a calibration compatibility check: an integer error code and a
 * string-to-string dictionary, null until assigned, intended for the parameters that failed.
 */
using BaseServices.Services.ECUCalibration;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.ECUCalibration
{
    public class CalibrationCompatibilityCheckResultOM : ICalibrationCompatibilityCheckResultOM
    {
        /// <summary>
        /// Starts at a fixed nonzero code until a caller assigns one.
        /// </summary>
        public int ErrorCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        } = 0x2008008E;

        public Dictionary<string, string> CalibrationCompatibilityCheckFailedParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
