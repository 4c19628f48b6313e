namespace Applications.Core
{
    /// <summary>
    /// Data structure of the log message
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Values are explicit, so reordering the members leaves the stored numbers unchanged.
        /// </summary>
        JSON = 0,
        CSV = 1,
        Json = JSON
    }
}
