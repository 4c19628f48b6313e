namespace Common
{
    /// <summary>
    /// The ordinal values follow the declaration order, so they change if members are reordered.
    /// </summary>
    public enum RuleOperator
    {
        LessThan,
        GreaterThan,
        LessThanEqual,
        GreaterThanEqual,
        NotEqual,
        Equal,
        // Other names the parts use for these values.
        GreaterThanOrEqual = GreaterThanEqual, LowerThan = LessThan, LowerThanOrEqual = LessThanEqual
    }
}
