namespace BMSServices.Services
{
    /// <summary>
    /// Status mnemonics, control values and log texts that the BMS tests share. The mnemonics are the
    /// keys of the tests' status texts in their feature metadata.
    /// </summary>
    public partial class BMSDTSFService
    {
        protected const string OperatinStatusMnemonic_InProgress = "DT_STATUS_IN_PROGRESS", OperatinStatus_IsInProgress = OperatinStatusMnemonic_InProgress;
        protected const string OperatinStatusMnemonic_Completed = "DT_STATUS_COMPLETED", OperatinStatusMnemonic_Ready = "DT_STATUS_READY";
        protected const string OperatingStatusMnemonic_RequestHmi = "DT_STATUS_REQUEST_HMI";
        protected const string ContactorOperationFailed_ContactorOperationMainOn = "DT_CONTACTOR_MAIN_ON_FAILED", ContactorOperationFailed_ContactorOperationMainOff = "DT_CONTACTOR_MAIN_OFF_FAILED";
        protected const string ContactorOperationFailed_ContactorPwmOn = "DT_CONTACTOR_PWM_ON_FAILED", ContactorOperationFailed_ContactorPwmOff = "DT_CONTACTOR_PWM_OFF_FAILED";
        protected const string ContactorOperationFailed_K2On = "DT_CONTACTOR_K2_ON_FAILED", ContactorOperationFailed_K2Off = "DT_CONTACTOR_K2_OFF_FAILED";
        /// <summary>The I/O control option that hands the output back to the ECU (the drive values are "0x.." bytes).</summary>
        protected const string ControlValue_ReturnControlToEcu = "0xFF";
        /// <summary>Output value of the HV withstand result routine while the test still runs.</summary>
        protected const string fetch_in_progress = "IN_PROGRESS";
        protected const string MethodEntryString = "Entering", MethodExitString = "Exiting", ExceptionString = "Exception";
        protected const string strmsg_MethodEntry = MethodEntryString, strmsg_MethodExit = MethodExitString, strmsg_ErrorMsg = "Error", strmsg_WARN_Msg = "Warning";
        protected const string buildin_type_int = "int", buildin_type_object = "object", buildin_type_string = "string";

        /// <summary>Status keys of the HV withstand test.</summary>
        protected static class BMSStatusKeyMetadata
        {
            public const string Key1 = "DT_HV_WITHSTAND_NOT_RUNNING", Key2 = "DT_HV_WITHSTAND_RUNNING";
        }

        protected static class StatusKeyMetadata
        {
            public const string Key13 = "DT_HV_WITHSTAND_ERROR";
        }
    }
}
