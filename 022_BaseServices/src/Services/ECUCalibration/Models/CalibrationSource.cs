namespace BaseServices.Services.ECUCalibration.Models
{
    /// <summary>
    /// Where to look for calibrations.
    /// </summary>
    public enum CalibrationSource
    {
        /// <summary>
        /// Local storage only.
        /// </summary>
        Local,
        /// <summary>
        /// The server only.
        /// </summary>
        Server,
        /// <summary>
        /// Both local storage and the server.
        /// </summary>
        Both
    }
}
