/*
 * Drives an error dialog that switches between a short message and its details. Two commands flip
 * four Visibility properties in matching pairs, so the view shows either the message with a
 * Details button or the details with a Hide button. The OK command records the dialog result. Each
 * setter goes through SetPropertyValue with the property name so that bindings are notified.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents an error message dialog view model.
    /// </summary>
    public class ErrorDialogViewModel : ZenvivanDialogContextViewModel
    {
        private string _className = typeof(ErrorDialogViewModel).Name;

        private string _messageDetails;
        private Visibility _messageVisibility;
        /// <summary>
        /// Starts collapsed, while _messageVisibility and _detailsButtonVisibility start at
        /// default(Visibility), which is Visible, so the dialog opens showing the short message and
        /// the Details button.
        /// </summary>
        private Visibility _messageDetailsVisibility = Visibility.Collapsed;
        private Visibility _detailsButtonVisibility;
        private Visibility _hideButtonVisibility = Visibility.Collapsed;

        public ICommand DetailsCommand { get; private set; }
        public ICommand OKCommand { get; private set; }
        public ICommand HideCommand { get; private set; }

        public ICommand CloseDialog { get; set; }

        public string MessageDetails
        {
            get { return _messageDetails; }
            set { SetPropertyValue<string>(ref this._messageDetails, value, true, "MessageDetails"); }
        }

        public Visibility MessageVisibility
        {
            get { return _messageVisibility; }
            set { SetPropertyValue<Visibility>(ref this._messageVisibility, value, true, "MessageVisibility"); }
        }

        public Visibility MessageDetailsVisibility
        {
            get { return _messageDetailsVisibility; }
            set { SetPropertyValue<Visibility>(ref this._messageDetailsVisibility, value, true, "MessageDetailsVisibility"); }
        }

        public Visibility DetailsButtonVisibility
        {
            get { return _detailsButtonVisibility; }
            set { SetPropertyValue<Visibility>(ref this._detailsButtonVisibility, value, true, "DetailsButtonVisibility"); }
        }

        public Visibility HideButtonVisibility
        {
            get { return _hideButtonVisibility; }
            set { SetPropertyValue<Visibility>(ref this._hideButtonVisibility, value, true, "HideButtonVisibility"); }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ErrorDialogViewModel"/> class.
        /// </summary>
        /// <param name="message">The messaged displayed to the user.</param>
        /// <param name="defaultResult">The default result for the dialog.</param>
        public ErrorDialogViewModel(string message = "", MessageType messageType = MessageType.None, DialogResult defaultResult = DialogResult.None) : base(message, MessageType.None,ResultSelectionOptions.YesNoCancel,defaultResult)
        {
            this.ViewModelType = this.GetType().FullName;
            // Entry and exit are logged at Debug level around construction, and ViewModelType is
            // already the full type name so the log names this class.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, this.ViewModelType),
                LogLevel.Debug);
            this.OKCommand = new RelayCommand(this.Execute_OKCommand);
            this.DetailsCommand = new RelayCommand(this.Execute_DetailsCommand);
            this.HideCommand = new RelayCommand(this.Execute_HideCommand);
            // Turns off the No button of the YesNoCancel set chosen in the base call.
            this.OverrideButtonVisibility(DialogResult.No, false);
        

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, this.ViewModelType),
                LogLevel.Debug);
        }



        private void Execute_OKCommand(object commandParameter)
        {
            // OK reports Yes, which matches the YesNoCancel result set passed to the base.
            this.Result = DialogResult.Yes;
        }

        private void Execute_DetailsCommand(object commandParameter)
        {

            // The order of these four assignments does not matter, because every setter raises its
            // own change notification; Hide below sets the exact opposite of these values.
            HideButtonVisibility = Visibility.Visible;
            MessageDetailsVisibility = Visibility.Visible;
            MessageVisibility = Visibility.Collapsed;
            DetailsButtonVisibility = Visibility.Collapsed;
        }

        private void Execute_HideCommand(object commandParameter)
        {
            HideButtonVisibility = Visibility.Collapsed;
            MessageDetailsVisibility = Visibility.Collapsed;
            MessageVisibility = Visibility.Visible;
            DetailsButtonVisibility = Visibility.Visible;
        }
    }
}
