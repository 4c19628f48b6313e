namespace Common
{
    /// <summary>
    /// The order of the members sets their integer values, with NoError as zero. Adding a member
    /// other than at the end shifts every stored value.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// operation was a great success
        /// </summary>
        NoError,

        ReadFailed,

        WriteFailed,

        TISBlocked,

        RuleBlocked,

        InvalidOperation
    }
}
