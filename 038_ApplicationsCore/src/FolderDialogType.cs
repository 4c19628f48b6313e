/*
 * Three folder dialog kinds; ChooseFolder and CreateNewFolder alias Browse and Save.
 */
namespace Applications.Core
{
    public enum FolderDialogType
    {
        Open,
        Browse,
        Save,
        ChooseFolder = Browse,
        CreateNewFolder = Save
    }
}
