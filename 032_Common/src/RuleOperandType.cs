namespace Common
{
    public enum RuleOperandType
    {
        FixedValue,

        Parameter,

        Complex
    }
}
