namespace SelreBex.Models
{
    /// <summary>
    /// DTSF Routine Types
    /// </summary>
    public enum DTSFRoutineType
    {
        /// <summary>
        /// Implicitly 0, so an unset or default value reads as Start.
        /// </summary>
        Start,
        Stop
    }
}
