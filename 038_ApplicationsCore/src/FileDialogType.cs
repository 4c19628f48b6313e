namespace Applications.Core
{
    /// <summary>
    /// Selects the file dialog variant stored in IFileDialogContext.FileDialogType.
    /// </summary>
    public enum FileDialogType
    {
        Open,
        Save,
        SaveAs
    }
}
