/*
 * A contact page view model whose commands each read a string from the application resources by
 * key and either copy it to the clipboard or hand it to the shell. Two keys hold mail addresses,
 * which are opened with a "mailto:" prefix. The other two hold addresses that are passed to
 * Process.Start unchanged. Each value serves a copy command and an open command, so the text a
 * user copies and the target that opens always come from the same resource entry.
 */
using Applications.Core;
using Common.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class ContactUsViewmodel : SystemFeatureViewModel
    {
        #region Fields
        private string _className = nameof(ContactUsViewmodel);
        #endregion
        #region Constructor
        public ContactUsViewmodel()
        {
            ViewModelType = nameof(ContactUsViewmodel);
            // Each command wraps one private handler and passes null as the RelayCommand's second
            // argument.
            CopyFeedbackCommand = new RelayCommand(new Action<object>(Execute_CopyFeedbackCommand), null);
            CopyDortaTroCommand = new RelayCommand(new Action<object>(Execute_CopyDortaTroCommand), null);
            CopyDigitalProductsCommand = new RelayCommand(new Action<object>(Execute_CopyDigitalProductsCommand), null);
            CopyServiceSupportCommand = new RelayCommand(new Action<object>(Execute_CopyServiceSupportCommand), null);
            ZenvivanFeedbackCommand = new RelayCommand(new Action<object>(Execute_ZenvivanFeedbackCommand), null);
            ContactSnapCommand = new RelayCommand(new Action<object>(Execute_ContactSnapCommand), null);
            DigitalProductsCommand = new RelayCommand(new Action<object>(Execute_DigitalProductsCommand), null);
            ServiceToolCommand = new RelayCommand(new Action<object>(Execute_ServiceToolCommand), null);
        }
        #endregion
        #region Public Properties

        public ICommand CopyFeedbackCommand { get; private set; }
        public ICommand CopyDortaTroCommand { get; private set; }
        public ICommand CopyDigitalProductsCommand { get; private set; }
        public ICommand CopyServiceSupportCommand { get; private set; }
        /// <summary>
        /// These four commands have public setters, unlike the copy commands above, so code outside
        /// this class can replace them after construction.
        /// </summary>
        public ICommand ZenvivanFeedbackCommand { get; set; }
        public ICommand ContactSnapCommand { get; set; }
        public ICommand DigitalProductsCommand { get; set; }
        public ICommand ServiceToolCommand { get; set; }


        #endregion Public Properties
        #region Private Methods

        private void Execute_CopyFeedbackCommand(object obj)
        {
            // The "Zenvivan_Feedback" value is copied as stored, while
            // Execute_ZenvivanFeedbackCommand sends the same value as a mail target.
            Clipboard.SetText(Application.Current.Resources["Zenvivan_Feedback"].ToString());
        }
        private void Execute_CopyDortaTroCommand(object obj)
        {
            // "Zenvivan_Zero" is also read by Execute_ContactSnapCommand, which opens it with
            // Process.Start rather than copying it.
            Clipboard.SetText(Application.Current.Resources["Zenvivan_Zero"].ToString());
        }
        private void Execute_CopyDigitalProductsCommand(object obj)
        {
            Clipboard.SetText(Application.Current.Resources["DIGITAL_PRODUCTS_WEBSITE"].ToString());
        }
        private void Execute_CopyServiceSupportCommand(object obj)
        {
            // The copy puts the bare "Service_Tool" value on the clipboard, with no "mailto:"
            // prefix.
            Clipboard.SetText(Application.Current.Resources["Service_Tool"].ToString());
        }

        private void Execute_ServiceToolCommand(object obj)
        {
            // ToString is called on the lookup before the empty check, so the "Service_Tool" key
            // must exist in the resources.
            string serviceToolEmail = Application.Current.Resources["Service_Tool"].ToString();
            // Mailto link with standard Windows  email client
            if (!string.IsNullOrEmpty(serviceToolEmail))
            {
                // A resource value of x becomes "mailto:x", which the shell opens in the default
                // mail handler.
                System.Diagnostics.Process.Start("mailto:" + serviceToolEmail);
            }
        }
        private void Execute_DigitalProductsCommand(object obj)
        {
            string digitalProductUrl = Application.Current.Resources["DIGITAL_PRODUCTS_WEBSITE"].ToString();
            // An empty value is skipped, so nothing opens and no error is shown.
            if (!string.IsNullOrEmpty(digitalProductUrl))
            {
                System.Diagnostics.Process.Start(digitalProductUrl);
            }
        }

        private void Execute_ContactSnapCommand(object obj)
        {
            string contactSnapUrl = Application.Current.Resources["Zenvivan_Zero"].ToString();
            if (!string.IsNullOrEmpty(contactSnapUrl))
            {
                System.Diagnostics.Process.Start(contactSnapUrl);
            }
        }
        private void Execute_ZenvivanFeedbackCommand(object obj)
        {
            // This follows the same path as Execute_ServiceToolCommand, but reads the
            // "Zenvivan_Feedback" key.
            string feedbackMailId = Application.Current.Resources["Zenvivan_Feedback"].ToString();
            if (!string.IsNullOrEmpty(feedbackMailId))
            {
                System.Diagnostics.Process.Start("mailto:" + feedbackMailId);
            }
        }

        #endregion Private Methods
    }
}
