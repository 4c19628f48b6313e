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
        /// <summary>
        /// Fixed at 65535, well clear of the sequential presets 0 to 7.
        /// </summary>
        Custom = ushort.MaxValue
    }
}
