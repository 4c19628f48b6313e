/*
 * Lower or upper limit (0 and 1), with several alias names for each.
 */
namespace Common
{
    public enum LimitType
    {
        LowerLimit,
        UpperLimit,
        Low = LowerLimit, High = UpperLimit,
        LOWER_LIMIT = LowerLimit, UPPER_LIMIT = UpperLimit, Minimum = LowerLimit, Maximum = UpperLimit
    }
}
