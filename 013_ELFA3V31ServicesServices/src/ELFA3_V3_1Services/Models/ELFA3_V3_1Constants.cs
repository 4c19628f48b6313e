/*
 * Holds shared enums for routine start/stop and lower/upper limits, plus fixed test and
 * signal-function name strings grouped in nested static classes.
 */
namespace ELFA3_V3_1Services.Models
{
    public enum DTSFRoutineType
    {
        Start,
        Stop
    }
    /// <summary>
    /// Internal, so these name strings are reachable only inside this assembly, unlike the public
    /// enums around it.
    /// </summary>
    internal static class ELFA3_V3_1Constants
    {
        internal static class TestNames
        {
            public const string RestoreElectricMotorDatalogger = "DT_Restore_Electric_Motor_Datalogger";
            public const string ResetInverterDatalogger = "DT_Reset_Inverter_Datalogger";
            public const string HVDCShortCircuitTes = "DT_HVDC_Short_Circuit_Test";
        }
        internal static class SignalFunctions
        {
            public const string Histograms = "SF_Histograms";
        }
    }
    public enum LimitType
    {
        LowerLimit,
        UpperLimit
    }
}
