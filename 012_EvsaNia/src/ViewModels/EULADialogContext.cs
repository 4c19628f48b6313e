using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Windows;
using System.Windows.Input;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// The EULA dialog context view model contains logic for accepting the EULA or cancelling the agreement process.
    /// </summary>
    public class EULADialogContext : ZenvivanDialogContextViewModel
    {
        private bool _isEULAAccepted;
        private bool _hasAllContentViewed;
        private string _className = "EULADialogContext";

        /// <summary>
        /// Gets/sets the value for whether the EULA has been accepted or not.
        /// </summary>
        public bool IsEULAAccepted
        {
            get => this._isEULAAccepted;
            set
            {
                SetPropertyValue(ref this._isEULAAccepted, value);
            }
        }

        /// <summary>
        /// Gets the status for whether Acceptance is required or not.
        /// </summary>
        public bool SeekAcceptance { get; private set; }

        /// <summary>
        /// Gets the header text for the EULA.
        /// </summary>
        public string EULAHeader { get; private set; }

        /// <summary>
        /// Gets the 'Read & Agree' text for the EULA.
        /// </summary>
        public string ReadAndAgreeText { get; private set; }

        /// <summary>
        /// Gets/sets the status for whether all content on the EULA has been viewed.
        /// </summary>
        public bool HasAllContentViewed
        {
            // The getter is private, so the view can only set this flag; it is read only by the OK
            // command check.
            private get => this._hasAllContentViewed;
            set
            {
                // Commands re-evaluate CanExecute only when WPF requeries, so the OK button would
                // otherwise stay disabled after the last content is viewed.
                SetPropertyValue(ref this._hasAllContentViewed, value);
                // Force requery so CanExecute will be called for commands
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Constructs an EULADialogContext object with the provided EULA content in the form of a RTF String.
        /// </summary>
        /// <param name="rtfContent">RTF content of the EULA.</param>
        /// <param name="seekAcceptance">Status for whether Acceptance is required or not.</param>
        /// <remarks>
        /// When seekAcceptance is set to False, this dialog context will be display in a mode where it doesn't prompt user for acceptance.
        /// </remarks>
        public EULADialogContext(string rtfContent, bool seekAcceptance)
            : base(rtfContent, MessageType.Information, ResultSelectionOptions.OkCancel, DialogResult.Cancel)
        {
            ViewModelType = "EULADialogContext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", this._className, ViewModelType), LogLevel.Verbose);

            string acceptString = "ACCEPT";
            string eulaTitle = "License Agreement";
            string eulaDescription_1 = "Please read the following license agreement carefully.";
            string eulaReadAndAgree = "I have read and agreed to the application terms of service";
            SeekAcceptance = seekAcceptance;
            try
            {
                // These lookups are "as string", so a missing key gives null and overwrites the
                // English default; the catch only handles exceptions, such as Application.Current
                // being null.
                acceptString = Application.Current.Resources["ACCEPT"] as string;
                eulaTitle = Application.Current.Resources["EULA_TITLE"] as string;
                eulaDescription_1 = Application.Current.Resources["EULA_HEADER"] as string;
                eulaReadAndAgree = Application.Current.Resources["EULA_READ_AND_AGREE"] as string;
            }
            catch { }

            // In the non-acceptance mode the OK button is hidden, leaving only Cancel to close the
            // dialog.
            if (seekAcceptance) { this.OverrideButtonDisplayText(DialogResult.OK, acceptString); }
            else { this.OverrideButtonVisibility(DialogResult.OK, false); }

            this.EULAHeader = eulaDescription_1;
            this.ReadAndAgreeText = eulaReadAndAgree;
            this.DialogTitle = eulaTitle;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, ViewModelType), LogLevel.Verbose);
        }
        /// <summary>
        /// Checks whether the OK command can execute or not.
        /// </summary>
        /// <param name="commandParameter">Object</param>
        /// <returns></returns>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            // OK needs both the checkbox ticked and the full content viewed; either one alone
            // keeps the button disabled.
            return this._isEULAAccepted && this.HasAllContentViewed;
        }
    }
}
