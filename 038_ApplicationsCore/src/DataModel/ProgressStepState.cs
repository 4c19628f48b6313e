namespace Applications.Core.DataModel
{
    /// <summary>
    /// For implementations to use
    /// </summary>
    public enum ProgressStepState
    {
        /// <summary>
        /// Unknown is zero, so default instances of this enum hold it.
        /// </summary>
        Unknown,
        InProgress,
        Completed,
        Failed
    }
}
