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

        InvalidOperation,

        // A read or write that failed, where the parts do not say which.
        FAILED,

        // Other names the parts use for these values.
        OK = NoError
    }
}
