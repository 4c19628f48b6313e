namespace Common
{
    public enum RuleOperandType
    {
        FixedValue,

        Parameter,

        Complex,
        Constant = FixedValue, ComplexRules = Complex
    }
}
