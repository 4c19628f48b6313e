namespace GEN45Services.Services.Features.DTSF
{
    internal partial class TransmissionAdaptiveShiftLearningResetSFService
    {
        // Ids of the routines the reset runs, as the system metadata defines them.
        private const string ButtonResetRoutine_RunID = "AdaptiveShiftLearningReset";
        private const string ButtonReadRoutine_RunID = "AdaptiveShiftLearningRead";
        private const string RearResetRoutine_RunID = "RearAdaptiveShiftLearningReset";
        private const string RearOutputRoutine_RunID = "RearAdaptiveShiftLearningRead";
    }
}
