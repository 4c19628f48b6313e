namespace Applications.Core
{
    /// <summary>
    /// Message types for the dialog
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// None is zero, so it is the default of an unset value.
        /// </summary>
        None,
        Information,
        Warning,
        Error,
        Success,
        Question,
        Confirmation
    }
}
