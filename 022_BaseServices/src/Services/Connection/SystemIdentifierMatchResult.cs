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
        // Results the parts give that none of the above stands for.
        MissingExpected = 4, NO_IDENTIFIERS_PROVIDED = 5, MILD_MATCH = 6,
        // Other names the parts use for the values above.
        FoundUnexpected = Mismatched, MATCH_FOUND = Matched, FullMatch = Matched, Success = Matched,
    }
}
