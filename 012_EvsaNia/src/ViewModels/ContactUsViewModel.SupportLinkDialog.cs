/*
 * Drives a contact-support dialog that offers a single OK choice. Its constructor records the
 * runtime type name, wires a close command and a hyperlink command, and hides the Cancel button,
 * all wrapped in verbose entry and exit log lines. The close command sets the dialog result to OK,
 * and the hyperlink command starts a process for a fixed support address.
 */
using Applications.Core;
using Common;
using System.Diagnostics;
using System.Windows.Input;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class ContactUsViewModel : ZenvivanDialogContextViewModel
    {
        public ICommand TorlalorHyperlinkCommand { get; set; }
        public ICommand CloseWindowCommand { get; }
        private string _className = "ContactUsViewModel";

        public ContactUsViewModel(
            string message = "",
            MessageType messageType = MessageType.Info,
            DialogResult defaultResult = DialogResult.ResultNotSet)
            : base(message: message,
                  messageType: messageType,
                  options: ResultSelectionOptions.OK,
                  defaultResult: defaultResult)
        {
            // GetType returns the runtime type, so a derived class would record its own full name
            // here; that same name also serves as the method name in both log lines.
            ViewModelType = GetType().FullName;
            string methodName = ViewModelType;
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, methodName), LogLevel.Verbose);


            TorlalorHyperlinkCommand = new RelayCommand(ExecuteTorlalorHyperlinkCommand, CanExecuteTorlalorHyperlinkCommand);
            CloseWindowCommand = new RelayCommand(ExecuteCloseWindowCommand, CanExecute_CloseWindowCommand);
            // Passing false for Cancel keeps that button hidden, leaving OK as the only button
            // shown.
            this.OverrideButtonVisibility(DialogResult.Cancel, false);


            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, methodName), LogLevel.Verbose);
        }

        private bool CanExecute_CloseWindowCommand(object commandParameter)
        {
            return true;
        }

        private void ExecuteCloseWindowCommand(object parameter)
        {
            // Reports OK as the outcome; this class sets no other result.
            Result = DialogResult.OK;
        }
        private bool CanExecuteTorlalorHyperlinkCommand(object obj)
        {
            return true;
        }

        private void ExecuteTorlalorHyperlinkCommand(object obj)
        {
            Process.Start("https://www.vendor.example/support/digital-products-and-services-support");
        }
    }
}
