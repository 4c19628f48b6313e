/*
 * Turns a dialog context into a displayable dialog. File and folder contexts get their own dialog
 * classes, and other known context kinds are wrapped in dedicated view models. Everything else is
 * wrapped in the shared dialog context view model before being shown in a ZenvivanDialog.
 */
using Common;
using Common.Models;
using Applications.Core;
using Applications.Core.Presentation;
using Applications.Core.ViewModels;

using VCCUServices;
using BraviMex.Models;

using EltaNia.Services.ECUCalibration.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents an Zenvivan-specific dialog service.
    /// </summary>
    public class ZenvivanDialogService : DialogService
    {
        /// <summary>
        /// Creates the dialog for the specified dialog context.
        /// </summary>
        /// <param name="dialogContext">The context of the dialog to create.</param>
        protected override IDialog OnCreateDialog(IDialogContext dialogContext)
        {
            string method = "OnCreateDialog";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, method),
                       LogLevel.Debug);
            IDialogContext dialogCtx = dialogContext;
            // A context that is not a DialogContext, including null, skips the switch and is
            // handed to ZenvivanDialog unchanged.
            DialogContext context = dialogContext as DialogContext;
            if(context != null)
            {
                // Contexts that set no TypeName (only KeyCycleDialogContext sets one) go by their class name.
                switch (context.TypeName ?? context.GetType().Name)
                {
                    // These two cases return at once, so the Exiting log line is not written for
                    // them.
                    case "FileDialogContext":
                        return new ZenvivanFileDialog(context as FileDialogContext);
                    case "FolderDialogContext":
                        return new ZenvivanFolderDialog(context as FolderDialogContext);
                    case "CCUFileDialogContext":
                        // When TypeName names this case but the object is of a different class,
                        // the as cast yields null and that null is what gets wrapped.
                        dialogCtx = new CertificateDialogContextViewModel(context as CCUFileDialogContext);
                        break;
                    case "BP74ESerialNumbersUpdateContext":
                        dialogCtx = new ChangeSerialNumberDialogViewModel(context as BP74ESerialNumbersUpdateContext);
                        break;
                    case "ExtractPackDataDialogContext":
                        dialogCtx = new BP74EExtractPackDataDialogViewModel(context as ExtractPackDataDialogContext);
                        break;
                    case "ApplyPackDataDialogContext":
                        dialogCtx = new BP74EApplyPackDataDialogViewModel(context as ApplyPackDataDialogContext);
                        break;
                    case "ZenvivanECUCalibrationErrorDialogContext":
                        dialogCtx = new CalibrationErrorDialogViewModel(context as ZenvivanECUCalibrationErrorDialogContext);
                        break;
                    default:
                         // The default wraps the original dialogContext, whose message becomes the
                         // view model's message.
                         dialogCtx = new ZenvivanDialogContextViewModel(dialogContext);
                        break;
                }                
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, method),
                       LogLevel.Debug);
            return new EvsaNia.ViewModels.SystemDialog.ZenvivanDialog(dialogCtx);
        }

        /// <summary>
        /// This field is initialized when the service is constructed, so OnCreateDialog can use it
        /// even though it is declared after the method.
        /// </summary>
        private string _className = typeof(ZenvivanDialogService).Name;
    }
}
