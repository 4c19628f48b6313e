using System;

namespace EltaNia.Services.ECUCalibration
{
    /// <summary>
    /// Preference names used as keys in the preferences table. Changing a string orphans rows
    /// already stored under the old name.
    /// </summary>
    internal static class ZenvivanEcuCalibrationCommonConstants
    {
        internal static class Preferences
        {
            public static readonly String SelectedCertifications = @"selectedCertifications";
            public static readonly String DefaultDrive = @"defaultDrive";
            public static readonly String ShowActiveCalibrationsOnly = @"show_active_calibrations_only";
            public static readonly String ShowAvailableCalibrationsOnly = @"show_available_calibrations_only";
        }
    }
}
