/*
 * Kinds of rule that can block an operation. Most names here are aliases that share one value, so
 * aliased names compare equal and ToString may print any of them.
 */
namespace Common
{
    public enum BlockingRuleType
    {
        TISRule,

        ServiceRule,

        LimitRule,

        LowerLimit,

        UpperLimit,

        LengthLimit,

        SecurityDomainRule,

        StringLengthRule,
        /// <summary>
        /// ToolUnlock through Required continue from StringLengthRule (7) and take 8 to 12. Runtime
        /// later builds on Required (12).
        /// </summary>
        ToolUnlock, ZenvivanServiceWriteRule, InvalidInput, Regex, Required,
        TISReadRule = TISRule, ServiceReadRule = ServiceRule, LIMITRULE = LimitRule, LOWERLIMITRULE = LowerLimit,
        /// <summary>
        /// ALLOWEDSTRINGLENGTHRULE equals LengthLimit (5), while STRINGLENGTHRULE equals
        /// StringLengthRule (7), so these are two distinct values.
        /// </summary>
        UPPERLIMITRULE = UpperLimit, STRINGLENGTHRULE = StringLengthRule, ALLOWEDSTRINGLENGTHRULE = LengthLimit,
        MIN_INCLUSIVE = LowerLimit, MAX_INCLUSIVE = UpperLimit, MAX_STRING_LENGTH = StringLengthRule,
        // TELMERIO: complex runtime rules, enable rules, step limits; the rest are other names of the rules above.
        Runtime = Required + 1, EnableRule, StepRefLibRule,
        Security = SecurityDomainRule, SecurityDomain = SecurityDomainRule, CONTROL = SecurityDomainRule, CONTROL_TIS = TISRule, SERVICE = ServiceRule,
        LimitMinRefLibRule = LowerLimit, LimitMaxRefLibRule = UpperLimit, StringLengthLimitRefLibRule = StringLengthRule
    }
}
