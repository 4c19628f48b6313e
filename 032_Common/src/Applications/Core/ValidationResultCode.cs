namespace Applications.Core
{
    /// <summary>
    /// Error codes of a <see cref="ValidationResult"/>; None (0) carries no error of its own.
    /// </summary>
    public static class ValidationResultCode
    {
        public const int None = 0;
    }
}
