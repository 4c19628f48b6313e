namespace Common
{
    public enum ProgressType
    {
        Determinate,

        Indeterminate,

        // Other names the parts use for these values.
        DETERMINATE = Determinate, INDETERMINATE = Indeterminate
    }
}
