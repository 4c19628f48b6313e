namespace Applications.Core
{
    /// <summary>
    /// Specifies the folder dialogs context interface to show a folder dialog
    /// </summary>
    public interface IFolderDialogContext : IDialogContext
    {
        /// <summary>
        /// Gets or sets the initial directory displayed by the folder dialog box.
        /// </summary>
        string InitialDirectory { get; set; }

        /// <summary>
        /// Gets or sets the path selected in the folder dialog box.
        /// </summary>
        string SelectedPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a path that
        /// does not exist.
        /// </summary>
        bool CheckPathExists { get; set; }

        /// <summary>
        /// FolderDialog type to use, see <see cref="FolderDialogType"/>
        /// </summary>
        FolderDialogType FolderDialogType { get; set; }
    }
}
