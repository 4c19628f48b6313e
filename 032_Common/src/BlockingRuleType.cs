namespace Common
{
    /// <summary>
    /// The ordinals follow the declaration order. LimitRule here is a separate type from
    /// RuleType.LimitRule.
    /// </summary>
    public enum BlockingRuleType
    {
        TISRule,

        ServiceRule,

        LimitRule,

        LowerLimit,

        UpperLimit,

        LengthLimit,

        SecurityDomainRule,

        StringLengthRule
    }
}
