namespace Common
{
    public enum ProgressType
    {
        Determinate,

        Indeterminate
    }
}
