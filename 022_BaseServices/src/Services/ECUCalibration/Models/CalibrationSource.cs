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
        Both,
        /// <summary>
        /// The address mapping (the default scan source of a calibration details context).
        /// </summary>
        addrMapping,
        // Sources the parts name that none of the above stands for.
        ECM = 4, Unknown = 6,
        // Other names the parts use for the values above.
        FromOnline = Server, Online = Server, TorlalorDexter = Server, LocalStoredCopy = Local, UnknownCalibrationSource = Unknown,
    }
}
