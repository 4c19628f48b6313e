/*
 * Holds string identifiers as compile-time constants in two nested groups, DTs and SFs, so that
 * callers refer to them by name instead of repeating the literals.
 */
namespace ELFA3Services.Models
{
    /// <summary>
    /// Most common ELFA3 Constants
    /// </summary>
    internal static class ELFA3Constants
    {
        /// <summary>
        /// Every value in this group begins with the DT_ prefix.
        /// </summary>
        internal static class DTs
        {
            public const string RestoreElectricMotorDatalogger = "DT_Restore_Electric_Motor_Datalogger";
            public const string ResetInverterDatalogger = "DT_Reset_Inverter_Datalogger";

            public const string HVDCShortCircuitTes = "DT_HVDC_Short_Circuit_Test";
        }

        internal static class SFs
        {
            public const string Histograms = "SF_Histograms";
        }
    }
}
