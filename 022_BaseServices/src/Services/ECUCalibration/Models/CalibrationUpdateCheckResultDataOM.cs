/*
 * Carries the result of checking for a newer calibration revision: whether one exists, its code,
 * the source the check reports, and any error.
 */
namespace BaseServices.Services.ECUCalibration.Models
{
    public class CalibrationUpdateCheckResultDataOM
    {
        public bool IsRevisionAvailable { get; private set; }
        public string AvailableRevisionCode { get; private set; }
        public ECUCalibrationError Error { get; private set; }
        public CalibrationSource Source { get; private set; }

        /// <summary>
        /// Only the availability flag is required. If the other arguments are left out, the
        /// revision code is an empty string, the source is Local and the error is null.
        /// </summary>
        public CalibrationUpdateCheckResultDataOM(bool isRevisionAvailable,string availableRevisionCode = "",
            CalibrationSource source = CalibrationSource.Local,ECUCalibrationError error = null)
        {
            IsRevisionAvailable = isRevisionAvailable;
            Source = source;
            AvailableRevisionCode = availableRevisionCode;
            Error = error;
        }
    }
}
