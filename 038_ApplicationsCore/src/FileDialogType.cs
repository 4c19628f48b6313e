namespace Applications.Core
{
    /// <summary>
    /// Selects the file dialog variant stored in IFileDialogContext.FileDialogType.
    /// </summary>
    public enum FileDialogType
    {
        Open,
        Save,
        SaveAs,

        // Other names the parts use for these values.
        OpenFileDialog = Open, OpenFile = Open, SaveFileDialog = Save,
        // A folder picker (BMS Histograms), own value.
        OpenFolder = 3
    }
}
