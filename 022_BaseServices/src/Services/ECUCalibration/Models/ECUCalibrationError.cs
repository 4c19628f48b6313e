/*
 * Pairs an error code with a failure reason code for calibration operations.
 */
namespace BaseServices.Services.ECUCalibration.Models
{
    public class ECUCalibrationError
    {
        public int ErrorCode { get; internal set; }
        public int FailureReasonCode { get; internal set; }
        /// <summary>
        /// The reason code is -1 when it is left out, and code inside this assembly can still
        /// change both codes.
        /// </summary>
        public ECUCalibrationError(int errorCode, int failureReasonCode = -1)
        {
            ErrorCode = errorCode;
            FailureReasonCode = failureReasonCode;
        }
    }
}
