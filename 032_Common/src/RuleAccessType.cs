namespace Common
{
    public enum RuleAccessType
    {
        Read,

        Write,

        Runtime

    }
}
