using GEN45Services.Models;

namespace GEN45Services.Services.Features
{
    public partial class GEN45DTSFContainerService
    {
        private const string DTSF_INSTALLATION_ANGLE_CALIBRATION_SERVICE_ID = GEN45Constants.DiagnosticTests.InstallationAngleCalibration;
        private const string DTSF_EAXLE_SHIFT_ACTUATOR_TEST_SERVICE_ID = GEN45Constants.DiagnosticTests.EAxleShiftActuatorTest;
        private const string DTSF_TRANS_ADAPTIVE_SHIFT_ACTION_RESET_SERVICE_ID = GEN45Constants.SpecialFeatures.TransmissionAdaptiveShiftLearningReset;
    }
}
