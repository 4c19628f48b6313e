namespace Applications.Core
{
    /// <summary>
    /// Defines which results are possible to select. i.e which buttons to show in the dialog.
    /// </summary>
    public enum ResultSelectionOptions
    {
        None,
        OK,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel,
        CancelTryContinue,
        Abort,
        CancelOnly,
        /// <summary>
        /// Fixed at 65535, well clear of the sequential presets 0 to 7.
        /// </summary>
        Custom = ushort.MaxValue,

        // Other names the parts use for these values.
        Ok = OK, OKButton = OK, Close = OK, Default = None,
        // Names of the option sets in the view model's default-answer switch, which mirrors
        // DialogContext's: Yes for RetryAbort and CancelIgnoreAbort, Retry for AbortRetry and
        // IgnoreRetry, Continue for TryAndContinue.
        RetryAbort = YesNo, CancelIgnoreAbort = YesNoCancel, AbortRetry = AbortRetryIgnore, IgnoreRetry = RetryCancel,
        TryAndContinue = CancelTryContinue,
        NONE = None, Empty = None,
        OKAY = OK, OkButton = OK, OKOnly = OK, OkOnly = OK, OkOption = OK,
        OkCancel = OKCancel, OK_Cancel = OKCancel, Ok_Cancel = OKCancel, OKOrCancel = OKCancel, OkCancelOption = OKCancel,
        OKCancelButtons = OKCancel, OkAndCancelButtons = OKCancel, ShowOK_Cancel = OKCancel,
        AbortAndRetryAndIgnoreButtons = AbortRetryIgnore, YesAndNoAndCancelButtons = YesNoCancel,
        YESNO = YesNo, YES_NO = YesNo, Yes_No = YesNo, YesAndNoButtons = YesNo,
        RetryAndCancelButtons = RetryCancel, CancelAndTryAndContinueButtons = CancelTryContinue,
        Cancel = CancelOnly, ShowCancel = CancelOnly, Single_Close = CancelOnly, OverrideClose = CancelOnly, OverrideResponse = CancelOnly,
        ONE = OK, CloseModal = OK, CancelOkay = OKCancel, Continue = YesNo, RetyrViewLogsClose = Custom
    }
}
