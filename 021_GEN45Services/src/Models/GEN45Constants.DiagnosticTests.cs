/*
 * Declares diagnostic test string constants in an internal class nested in GEN45Constants, which
 * another partial declaration of the same class extends.
 */
namespace GEN45Services.Models
{
    static partial class GEN45Constants
    {
        internal static partial class DiagnosticTests
        {
            public const string InstallationAngleCalibration = "DT_Installation_Angle_Calibration";
            public const string EAxleShiftActuatorTest = "DT_eAxle_Shift_Actuator_Test";
        }
    }
}
