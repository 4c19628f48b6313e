/*
 * Kinds of rule operand: a fixed value, a parameter or a complex expression.
 */
namespace Common
{
    public enum RuleOperandType
    {
        FixedValue,

        Parameter,

        Complex,
        /// <summary>
        /// Each alias shares one of the three values, so a switch needs only three cases.
        /// </summary>
        Constant = FixedValue, ComplexRules = Complex,
        CONSTANT = FixedValue, Value = FixedValue, PARAMETER = Parameter, EXPRESSION = Complex
    }
}
