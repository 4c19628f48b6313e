/*
 * Extends DialogContext with plain auto-properties for a file dialog's name, filter, start
 * directory, existence checks, mode and type, and none of them go through SetPropertyValue.
 */
namespace Applications.Core
{
    public class FileDialogContext : DialogContext, IFileDialogContext
    {
        public string FileName { get; set; }

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }

        public DialogFileMode FileMode { get; set; }

        public FileDialogType FileDialogType { get; set; }
    }
}
