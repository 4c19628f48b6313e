namespace Applications.Core
{
    /// <summary>
    /// Texts of the console dialog: the answers (lowercase, as typed), the answer lists per
    /// option set, and the marked form of the default answer.
    /// </summary>
    public static class DialogConstants
    {
        public const string ConsoleDialogFormat = "{0} ({1})";

        public const string ResultOptionOK = "ok";
        public const string ResultOptionCancel = "cancel";
        public const string ResultOptionAbort = "abort";
        public const string ResultOptionRetry = "retry";
        public const string ResultOptionIgnore = "ignore";
        public const string ResultOptionYes = "yes";
        public const string ResultOptionNo = "no";
        public const string ResultOptionTryAgain = "try again";
        public const string ResultOptionContinue = "continue";

        public const string ResultOptionOKText = "[" + ResultOptionOK + "]";
        public const string ResultOptionCancelText = "[" + ResultOptionCancel + "]";
        public const string ResultOptionAbortText = "[" + ResultOptionAbort + "]";
        public const string ResultOptionRetryText = "[" + ResultOptionRetry + "]";
        public const string ResultOptionIgnoreText = "[" + ResultOptionIgnore + "]";
        public const string ResultOptionYesText = "[" + ResultOptionYes + "]";
        public const string ResultOptionNoText = "[" + ResultOptionNo + "]";
        public const string ResultOptionTryAgainText = "[" + ResultOptionTryAgain + "]";
        public const string ResultOptionContinueText = "[" + ResultOptionContinue + "]";

        public const string ResultSelectionOptionsOK = ResultOptionOK;
        public const string ResultSelectionOptionsOKCancel = ResultOptionOK + "/" + ResultOptionCancel;
        public const string ResultSelectionOptionsAbortRetryIgnore = ResultOptionAbort + "/" + ResultOptionRetry + "/" + ResultOptionIgnore;
        public const string ResultSelectionOptionsYesNoCancel = ResultOptionYes + "/" + ResultOptionNo + "/" + ResultOptionCancel;
        public const string ResultSelectionOptionsYesNo = ResultOptionYes + "/" + ResultOptionNo;
        public const string ResultSelectionOptionsRetryCancel = ResultOptionRetry + "/" + ResultOptionCancel;
        public const string ResultSelectionOptionsCancelTryContinue = ResultOptionCancel + "/" + ResultOptionTryAgain + "/" + ResultOptionContinue;
    }
}
