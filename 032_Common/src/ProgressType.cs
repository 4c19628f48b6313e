/*
 * How progress is shown: Determinate (0), Indeterminate (1) or None (2).
 */
namespace Common
{
    public enum ProgressType
    {
        Determinate,

        Indeterminate,

        None,

        // Other names the parts use for these values.
        DETERMINATE = Determinate, INDETERMINATE = Indeterminate, StepProgress = Determinate, MINOR = Determinate, MAJOR = Determinate,
        /// <summary>
        /// Every alias maps to Determinate or Indeterminate, and None has no other name, so a
        /// switch needs only three cases.
        /// </summary>
        FromZeroTo100 = Determinate, FromZeroTo0 = Indeterminate,
        TARGETED = Determinate, GENERAL = Indeterminate, StepsCompleted = Determinate, Percentage = Determinate, Determined = Determinate,
        StandardTime = Determinate, SingleTime = Indeterminate
    }
}
