namespace BMSServices.Models
{
    /// <summary>
    /// Defines whether a DTSF routine is started or stopped.
    /// </summary>
    public enum DTSFRoutineType
    {
        /// <summary>
        /// Indicates the start of a DTSF
        /// </summary>
        Start,
        /// <summary>
        /// Indicates the stop of a DTSF
        /// </summary>
        Stop
    }
}
