/*
 * Shows dialog contexts in a DialogShell window. Before either modeless or modal display, it
 * attaches the window to the main window and sizes it from the context's view model.
 */
using System.Windows;

using Applications.Core;
using Applications.Core.Presentation;
using Applications.Core.ViewModels;

namespace EvsaNia.ViewModels.SystemDialog
{
    /// <summary>
    /// Represents the dialog window shown for a dialog context.
    /// </summary>
    public class ZenvivanDialog : DialogBase<DialogShell>
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ZenvivanDialog"/> class.
        /// </summary>
        /// <param name="dialogContext">The context of the dialog.</param>
        public ZenvivanDialog(IDialogContext dialogContext) : base(dialogContext)
        {
        }

        protected override void OnPreviewShow(DialogShell dialog, IDialogContext context)
        {
            // Base preparation runs first, so the customizations below are applied last.
            base.OnPreviewShow(dialog, context);
            ApplyCustomizations(dialog, context);
        }

        protected override void OnPreviewShowDialog(DialogShell dialog, IDialogContext context)
        {
            base.OnPreviewShowDialog(dialog, context);
            ApplyCustomizations(dialog, context);
        }

        private static void ApplyCustomizations(DialogShell dialog, IDialogContext context)
        {
            if (dialog == null)
            {
                return;
            }

            Window mainWindow = Application.Current.MainWindow;
            // A hidden, inactive or missing main window cannot own the dialog, so the dialog gets
            // its own taskbar entry instead.
            if (mainWindow != null && (mainWindow.IsVisible || mainWindow.IsActive))
            {
                dialog.Owner = mainWindow;
            }
            else
            {
                dialog.ShowInTaskbar = true;
            }

            DialogContextViewModel contextViewModel = context as DialogContextViewModel;
            if (contextViewModel == null)
            {
                return;
            }

            // default(Size) is 0 by 0, and any other size, even 400 by 0, is applied exactly.
            // Otherwise the dialog is capped at 600 wide and at 80 percent of the work area high,
            // for example 832 for a 1040-pixel work area.
            if (contextViewModel.WindowSize != default(Size))
            {
                dialog.Width = contextViewModel.WindowSize.Width;
                dialog.Height = contextViewModel.WindowSize.Height;
            }
            else
            {
                dialog.MaxWidth = 600;
                dialog.MaxHeight = SystemParameters.WorkArea.Height * 0.8;
            }
        }
    }
}
