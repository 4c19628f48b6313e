using System;

namespace EltaNia.Services.ECUCalibration
{
    /// <summary>
    /// Preference names used as keys in the preferences table, as the calibration screens write
    /// them. Changing a string orphans rows already stored under the old name.
    /// </summary>
    internal static class ZenvivanEcuCalibrationCommonConstants
    {
        internal static class Preferences
        {
            public static readonly String SelectedCertifications = @"SelectedCertification";
            public static readonly String DefaultDrive = @"DefaultDrive";
            public static readonly String ShowActiveCalibrationsOnly = @"ShowActiveCalibrationsOnly";
            public static readonly String ShowAvailableCalibrationsOnly = @"ShowAvailableCalibrationsOnly";
        }
    }
}
