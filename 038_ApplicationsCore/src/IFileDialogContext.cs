namespace Applications.Core
{
    /// <summary>
    /// Specifies the dialogs context interface to show a file dialog
    /// </summary>
    public interface IFileDialogContext : IDialogContext
    {
        /// <summary>
        /// Gets or sets a string containing the file name selected in the file dialog box.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Gets or sets the filter string that determines what types of files are displayed.
        /// </summary>
        string Filter { get; set; }

        /// <summary>
        /// Gets or sets the initial directory displayed by the file dialog box.
        /// </summary>
        string InitialDirectory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a file name
        /// that does not exist.
        /// </summary>
        bool CheckFileExists { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a path that
        /// does not exist.
        /// </summary>
        bool CheckPathExists { get; set; }

        /// <summary>
        /// <see cref="System.IO.FileMode"/> to access the file
        /// </summary>
        DialogFileMode FileMode { get; set; }

        /// <summary>
        /// FileDialog type to use, see <see cref="FileDialogType"/>
        /// </summary>
        FileDialogType FileDialogType { get; set; }
    }
}
