namespace Common
{
    /// <summary>
    /// The order of the members sets their integer values, with NoError as zero. Adding a member
    /// other than at the end shifts every stored value.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// operation was a great success
        /// </summary>
        NoError,

        ReadFailed,

        WriteFailed,

        TISBlocked,

        RuleBlocked,

        InvalidOperation,

        // A read or write that failed, where the parts do not say which.
        FAILED,

        // NotSupported: the failed read of an unsupported item, as the MSCM services name it; NA: no value.
        NotSupported = FAILED, NA,
        // Access to the item was refused; the controller did not answer in time (DataService).
        Accessdenied, Timeout,

        // Other names the parts use for these values.
        OK = NoError, SUCCESS = NoError, Success = NoError, Failed = FAILED, OperationFailed = FAILED, Passed = NoError,
        FAIL = FAILED, GOOD = NoError, Ok = NoError,
        // TELMERIO: read/write outcomes and the calibration compatibility check results.
        DriverError = Timeout + 1, InvalidParameter, ServiceRejected, CALIBRATION_COMPATIBILITY_CHECK_FAILED_NOT_FLASH, CALIBRATION_COMPATIBILITY_CHECK_NO_INFORMATION_AVAILABLE, CALIBRATION_COMPATIBILITY_CHECK_NOT_IMPLEMENTED,
        Complete = NoError, Completed = NoError, DONE = NoError, IOK = NoError, NORMAL = NoError, PASS = NoError, NONE = NoError, TIS_RULE_BLOCK = TISBlocked, SERVICE_RULE_BLOCK = RuleBlocked,
        Error = FAILED, FAILURE = FAILED, Failure = FAILED
    }
}
