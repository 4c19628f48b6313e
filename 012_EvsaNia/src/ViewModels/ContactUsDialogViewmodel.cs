/*
 * Backs a Contact Us dialog that offers only a Close choice. Four commands each pass a fixed
 * mailto: address or web page to Process.Start, and none of them checks or returns a result. Close
 * reports the outcome as OK.
 */
using Applications.Core;

using System.Diagnostics;
using System.Windows.Input;
using Common;
using Common.Models;
using Applications.Core.ViewModels;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Class ContactUsDialogViewmodel - Derived from ZenvivanDialogContextViewModel
    /// This class defines the Contact Us Dialog Settings and Results.
    /// </summary>
    public class ContactUsDialogViewmodel : ZenvivanDialogContextViewModel
    {

        /// <summary>
        /// Supplies the class label in the log messages.
        /// </summary>
        private string _className = "ContactUsDialogViewmodel";
        /// <summary>
        /// Returns the close Command.
        /// </summary>
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// These commands have public setters, but the constructor assigns all of them.
        /// </summary>
        public ICommand ZenvivanFeedbackCommand { get; set; }
        public ICommand ContactSnapCommand { get; set; }
        public ICommand DigitalProductsCommand { get; set; }
        public ICommand ServiceToolCommand { get; set; }

        /// <summary>
        /// The selection options are always Close, whatever the arguments are. The message, type
        /// and default result are optional and are passed straight to the base.
        /// </summary>
        public ContactUsDialogViewmodel(string message = "", MessageType messageType = MessageType.NONE, DialogResult defaultResult = DialogResult.None)
        : base(message, messageType, ResultSelectionOptions.Close, defaultResult)
        {
            #region Debug
            // log entry into function
            ViewModelType = GetType().FullName;
            // The full type name is logged as the procedure name, because it is assigned to
            // ViewModelType just before.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, ViewModelType));
            #endregion
            CloseCommand = new RelayCommand(Execute_CloseCommand);
            ZenvivanFeedbackCommand = new RelayCommand(Execute_ZenvivanFeedbackCommand);
            ContactSnapCommand = new RelayCommand(Execute_ContactSnapCommand);
            DigitalProductsCommand = new RelayCommand(Execute_DigitalProductsCommand);
            ServiceToolCommand = new RelayCommand(Execute_ServiceToolCommand);
     
            #region Debug
            // log exit from function
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, ViewModelType));
            #endregion
        } // ContactUsDialogViewmodel


        private void Execute_ServiceToolCommand(object obj)
        {
            // Process.Start receives a mailto: URI rather than a program path, so whatever handles
            // that scheme must open it. Nothing here catches a failure.
            Process.Start("mailto:" + "servicetoolsupport@vendor.example");
        }



        private void Execute_DigitalProductsCommand(object obj)
        {
            // Hands a web address to Process.Start, which opens it with the handler for that URI.
            Process.Start("https://www.vendor.example/support/digital-products-and-services-support");
        }


        private void Execute_ContactSnapCommand(object obj)
        {
            Process.Start("https://partner.example");
        }
        private void Execute_ZenvivanFeedbackCommand(object obj)
        {
            Process.Start("mailto:" + "feedback@vendor.example");
        }

        /// <summary>
        /// Executes the Close Command.
        /// </summary>
        /// <param name="obj">Command Parameter</param>
        private void Execute_CloseCommand(object obj)
        {
            // Closing is reported as OK, which is the only result this dialog sets itself.
            Result = DialogResult.OK;
        }//Execute_CloseCommand
    }
}
