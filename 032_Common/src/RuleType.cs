namespace Common
{
    /// <summary>
    /// Defines the Rule Types
    /// </summary>
    public enum RuleType
    {
        /// <summary>
        /// Defines the Simple rule with a Operand on both sides 
        /// </summary>
        SimpleRule,

        /// <summary>
        /// Defines the complex rule with Simple Rules on both sides
        /// </summary>
        ComplexRule,

        /// <summary>
        /// Defines the limit rule with a operand on either side 
        /// </summary>
        LimitRule,
        ParameterActionRule,
        SIMPLE = SimpleRule, COMPLEX = ComplexRule, LIMITS = LimitRule
    }
}
