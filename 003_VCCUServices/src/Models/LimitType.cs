/*
 * Tells a lower limit apart from an upper one.
 */
namespace VCCUServices.Models
{
    public enum LimitType
    {
        /// <summary>
        /// LowerLimit is value 0, so an unset LimitType reads as LowerLimit.
        /// </summary>
        LowerLimit,
        UpperLimit
    }
}
