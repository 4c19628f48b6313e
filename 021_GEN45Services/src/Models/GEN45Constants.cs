/*
 * Declares special feature string constants in a nested internal class of the partial
 * GEN45Constants class.
 */
namespace GEN45Services.Models
{
    static partial class GEN45Constants
    {
        internal static partial class SpecialFeatures
        {
            public const string TransmissionAdaptiveShiftLearningReset = "SF_Transmission_Adaptive_Shift_Learning_Reset";
        }
    }
}
