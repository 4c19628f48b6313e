/*
 * Work-order file operations, create or cancel, each with a mixed-case alias.
 */
namespace Common
{
    public enum WOFileOperationType
    {
        CREATE,
        CANCEL,
        Create = CREATE, Cancel = CANCEL
    }
}
