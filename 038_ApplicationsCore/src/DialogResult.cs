namespace Applications.Core
{
    /// <summary>
    /// Possible results from a dialog
    /// </summary>
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        /// <summary>
        /// Values 8 and 9 are unused; these two stay fixed at 10 and 11.
        /// </summary>
        TryAgain = 10,
        Continue = 11,

        // Other names the parts use for these values.
        Ok = OK, NONE = None, YES = Yes, Unknown = None, Empty = None, NA = None, ResultNotSet = None, Unselected = None,
        OKButton = OK, OKButtonClicked = OK, YesButton = Yes, YesButtonClicked = Yes,
        NO = No, NoButton = No,
        // The second button of an OK/Cancel dialog (MasterDomainViewModel's, shown as Close).
        NoButtonClicked = Cancel,
        CANCEL = Cancel, Canceled = Cancel, Cancelled = Cancel, Cancle = Cancel,
        CLOSE = Cancel, Positive = OK, SendToScm = Yes, NoOperation = None
    }
}
