/*
 * Turns a calibration error context into a warning dialog. When the context is non-null, the OK
 * button's text is replaced by a resource string (falling back to "CLOSE"), and the context's
 * title, error code and message are copied onto the dialog. A null context leaves all of these
 * unset.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using System;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    public class CalibrationErrorDialogViewModel : ZenvivanDialogContextViewModel
    {
        private string _className = "CalibrationErrorDialogViewModel";

        public CalibrationErrorDialogViewModel(EltaNia.Services.ECUCalibration.Models.ZenvivanECUCalibrationErrorDialogContext context) : base(string.Empty, MessageType.Warning, ResultSelectionOptions.ONE, DialogResult.OK)
        {
            ViewModelType = nameof(CalibrationErrorDialogViewModel);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", this._className, ViewModelType));
            if (context != null)
            {
                // A failed resource lookup is only logged. Title, error code and message are still
                // copied below.
                try
                {
                    string closeText = System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string ?? "CLOSE";
                    this.OverrideButtonDisplayText(DialogResult.OK, closeText);
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred while initializing new instance of CalibrationErrorDialogViewModel class", this._className, nameof(CalibrationCertificateSelectionDialogContext), exception: ex));
                }

                this.DialogTitle = context.Title;
                this.ErrorCode = context.ErrorCode;
                this.Message = context.Message;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", this._className, ViewModelType));
        }
    }
}
