/*
 * Backs the dialog for an unexpected error. The message is shown as plain text inside a
 * FlowDocument, and the title comes from a localised resource, with a fixed fallback if the lookup
 * throws. OpenLinkCommand opens the system handler for a mailto link, but only when the address
 * host is the fixed domain or one of its subdomains. Failures in the title lookup and in the link
 * handling are logged and swallowed, so neither can stop the dialog.
 */
using Applications.Core;
using Common.Models;
using System;
using System.Windows;
using System.Windows.Documents;

namespace EvsaNia.ViewModels
{
    public class UnhandledErrorDialogContext : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// This label is what the log lines carry, and it differs from the type name.
        /// </summary>
        private string _className = "ErrorDialogViewModel";

        public UnhandledErrorDialogContext(string message = "") : base(message, MessageType.None, ResultSelectionOptions.Ok, DialogResult.OK)
        {
            ViewModelType = "UnhandledErrorDialogContext";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, ViewModelType));
           
            // Any exception from the resource lookup, such as a missing key whose null value is
            // then converted with ToString, falls to the fixed title below.
            try
            {
                DialogTitle = Application.Current.Resources["UNEXPECTED_ERROR_TITLE"].ToString();
            }
            catch (Exception ex)
            {
                DialogTitle = "Zenvivan™ Diagnostics - Unexpected Error";
                global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred while fetching resource for Unexpected Error Dialog Title ", _className, "UnhandledErrorDialogContext", null, null, ex), LogLevel.ERROR);
            }
            // The message goes into one Run in one Paragraph, so it is shown as literal text and
            // is not parsed as markup. An empty message gives an empty paragraph.
            document = new FlowDocument();
            var para = new Paragraph();

            para.Inlines.Add(new Run(message));

            document.Blocks.Add(para);

            OpenLinkCommand = new RelayCommand(ExecuteOpenLinkCommand);

            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, ViewModelType));
        }

        private void ExecuteOpenLinkCommand(object obj)
        {
            // Trying to launch a message for email. Restrict to torlalor.com email domain(s).
            try
            {
                // Anything that is not a Uri, including null, becomes null and is ignored without
                // any action.
                var uri = obj as Uri;

                if (uri != null && uri.IsAbsoluteUri && uri.Scheme == Uri.UriSchemeMailto)
                {
                    string host = uri.Host.ToLowerInvariant();
                    // The host must be the domain itself or one of its subdomains; comparing
                    // against ".torlalor.com" stops names that merely end in the same letters.
                    if (host == "torlalor.com" || host.EndsWith(".torlalor.com", StringComparison.OrdinalIgnoreCase))
                    {
                        // UseShellExecute hands the mailto URI to whatever mail handler the system
                        // has registered.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri)
                        {
                            UseShellExecute = true
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // log the exception, and suppress it
                global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred while clicking to email link.", _className, string.Empty, null, null, ex), LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Get-only and set once in the constructor, so the view always binds to the same command.
        /// </summary>
        public System.Windows.Input.ICommand OpenLinkCommand { get; }

        FlowDocument document;
        public FlowDocument Document
        {
            get
            {
                return document;
            }
            set
            {
                document = value;
                SetPropertyValue(ref document, value, true);
            }
        }
    }
}
