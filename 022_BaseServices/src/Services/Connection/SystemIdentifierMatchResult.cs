namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Result of comparing system identifiers.
    /// </summary>
    public enum SystemIdentifierMatchResult
    {
        /// <summary>
        /// The identifiers match.
        /// </summary>
        Matched,
        /// <summary>
        /// The identifiers do not match.
        /// </summary>
        Mismatched,
        /// <summary>
        /// A mismatch was accepted by override.
        /// </summary>
        MatchOverrode,
    }
}
