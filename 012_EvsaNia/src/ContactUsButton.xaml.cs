/*
 * Backs a contact-us button: the control itself only loads its XAML, while a separate view model
 * exposes a command that opens a modal support dialog. The command logs entry, builds the dialog
 * view model with an info message type, titles it from application resources, shows it through the
 * dialog service, and logs exit only after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;

namespace EvsaNia
{
    /// <summary>
    /// Interaction logic for ContactUsButton.xaml
    /// </summary>
    public partial class ContactUsButton : UserControl
    {
        public ContactUsButton()
        {
            InitializeComponent();
        }
    }

    public class ContactUsViewmodel
    {
        public ICommand ContactUsCommand { get; private set; }
        private string _className = "ContactUsViewmodel";

        public ContactUsViewmodel()
        {
            ContactUsCommand = new RelayCommand(Execute_ContactUsCommand, CanExecute_ContactUsCommand);
        }

        /// <summary>
        /// Always returns true, so the command stays enabled at all times.
        /// </summary>
        private bool CanExecute_ContactUsCommand(object obj)
        {
            return true;
        }

        private void Execute_ContactUsCommand(object obj)
        {
            string methodName = "Execute_ContactUsCommand";

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, methodName), LogLevel.Verbose);

            ContactUsDialogViewmodel dialogViewmodel = new ContactUsDialogViewmodel(messageType: MessageType.Info);
            ZenvivanDialogService dialogService = new ZenvivanDialogService();
            // The title comes from the application-level resource dictionary, so the
            // Contact_Support key must be defined there; a missing key yields null and ToString
            // then throws.
            dialogViewmodel.DialogTitle = System.Windows.Application.Current.Resources["Contact_Support"].ToString();
            dialogService.CreateDialog(dialogViewmodel).ShowDialog();

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, methodName), LogLevel.Verbose);
        }

    }
}
