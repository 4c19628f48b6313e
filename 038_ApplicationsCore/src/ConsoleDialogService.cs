using Applications.Core;

namespace Applications.Core
{
    /// <summary>
    /// Hands each dialog context to a new ConsoleDialog, so every request gets its own dialog.
    /// </summary>
    public class ConsoleDialogService : IDialogService
    {
        #region Methods
        public IDialog CreateDialog(IDialogContext dialogContext)
        {
            return (new ConsoleDialog(dialogContext));
        }
        #endregion
    }
}
