/*
 * Public CreateDialog forwards to a virtual factory, which subclasses can override to replace the
 * default console dialog.
 */
namespace Applications.Core.ViewModels
{
    public class DialogService : ObservableObject, IDialogService
    {
        protected virtual IDialog OnCreateDialog(IDialogContext dialogContext)
        {
            return new ConsoleDialog(dialogContext);
        }

        public IDialog CreateDialog(IDialogContext dialogContext)
        {
            return OnCreateDialog(dialogContext);
        }
    }
}
