/*
 * Adds plain folder-dialog settings to DialogContext: start directory, selected path, existence
 * check and dialog type, and none of them go through SetPropertyValue.
 */
namespace Applications.Core
{
    public class FolderDialogContext : DialogContext, IFolderDialogContext
    {
        public string InitialDirectory { get; set; }

        public string SelectedPath { get; set; }

        public bool CheckPathExists { get; set; }
        
        public FolderDialogType FolderDialogType { get; set; }
    }
}
