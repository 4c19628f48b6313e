namespace BaseServices.Services.ECUCalibration
{
    /// <summary>
    /// Result of a calibration compatibility check.
    /// </summary>
    public interface ICalibrationCompatibilityCheckResultOM
    {
        /// <summary>
        /// ErrorCode if the CalibrationCompatibility Indicator Rule failed. if the Rule succeeded, the Error Code will be `0`.
        /// logic for RULE behind this parameter is not changable [hardcoded].
        /// </summary>
        int ErrorCode { get; set; }
    }
}
