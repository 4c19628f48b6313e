namespace Common
{
    /// <summary>
    /// LowerLimit is zero, the default.
    /// </summary>
    public enum LimitType
    {
        LowerLimit,
        UpperLimit,
        Low = LowerLimit, High = UpperLimit
    }
}
