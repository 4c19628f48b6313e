/*
 * A dialog view model that holds a message, title, progress range and a one-shot dialog result,
 * and can mirror a second IDialogContext assigned to InternalContext. On assignment it copies the
 * inner context's values and then keeps them in step through PropertyChanged. Message and Result
 * set on this object are pushed back to the inner one. Each button command writes a DialogResult
 * into Result. Only the first result is stored, and only that one raises OnResultSet and the
 * ResultSet event. Button captions and visibility start from fixed defaults and change only
 * through the two Override methods.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Applications.Core.Mvvm;

namespace Applications.Core.ViewModels
{
    /// <summary>
    /// Both a dialog context in its own right and an adapter over another one, so views can bind to
    /// this one type either way.
    /// </summary>
    public class DialogContextViewModel : CollectionItemViewModel, IDialogContext
    {
        /// <summary>
        /// Starts with an empty handler, so ResultSet can be invoked in SetResult without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> ResultSet = (sender, e) => { };

        private ResultSelectionOptions _Options;
        public ResultSelectionOptions ResultOptions
        {
            get { return _Options; }
            // Protected, so only this class and subclasses pick the option set. The constructor
            // and the InternalContext sync are the callers shown.
            protected set
            {
                SetPropertyValue(ref _Options, value);
                // Runs after the store on every assignment, whether or not the value changed,
                // because the call is not conditional.
                OnResultOptionsChanged(value);
            }
        }

        /// <summary>
        /// Override point for subclasses that react to a new option set. Because the constructor
        /// assigns ResultOptions, an override also runs before the subclass constructor body has
        /// executed.
        /// </summary>
        protected virtual void OnResultOptionsChanged(ResultSelectionOptions value)
        {
        }

        /// <summary>
        /// Plain auto-properties with no change notification. The bound title is DialogTitle, which
        /// the InternalContext sync fills from the inner context's Title, not from this Title.
        /// </summary>
        public Size WindowSize { get; set; }
        public string Title { get; set; }

        private string _DialogTitle;
        public string DialogTitle
        {
            get { return _DialogTitle; }
            set { SetPropertyValue(ref _DialogTitle, value); }
        }

        /// <summary>
        /// ProgressMinValue starts at 0 and ProgressMaxValue is set to 100 in the constructor, so
        /// Progress reads as a percentage unless a caller changes the range.
        /// </summary>
        private double _ProgressMinValue;
        public double ProgressMinValue
        {
            get { return _ProgressMinValue; }
            set { SetPropertyValue(ref _ProgressMinValue, value); }
        }

        private double _ProgressMaxValue;
        public double ProgressMaxValue
        {
            get { return _ProgressMaxValue; }
            set { SetPropertyValue(ref _ProgressMaxValue, value); }
        }

        private double _Progress;
        public double Progress
        {
            get { return _Progress; }
            set { SetPropertyValue(ref _Progress, value); }
        }

        private bool _IsProgressIndeterminate;
        public bool IsProgressIndeterminate
        {
            get { return _IsProgressIndeterminate; }
            set { SetPropertyValue(ref _IsProgressIndeterminate, value); }
        }

        private bool _ShowProgress;
        public bool ShowProgress
        {
            get { return _ShowProgress; }
            set { SetPropertyValue(ref _ShowProgress, value); }
        }

        private IDialogContext _InternalContext;
        /// <summary>
        /// Assigning a context first detaches the handler from the previous one. Reassigning the
        /// same instance therefore never leaves two subscriptions. Assigning null only detaches and
        /// leaves the copied values in place.
        /// </summary>
        protected IDialogContext InternalContext
        {
            get { return _InternalContext; }
            set
            {
                // Unhook context
                if (_InternalContext != null)
                    _InternalContext.PropertyChanged -= OnInternalContextPropertyChanged;

                _InternalContext = value;

                // Hook context
                if (_InternalContext != null)
                {
                    // Snapshot of the inner context's state so this object shows it at once.
                    // Result, ErrorCode, HasWindowChrome and WindowSize are not copied here, so
                    // Result only follows later change notifications.
                    SetMessage(_InternalContext.Message, _InternalContext);
                    MessageType = _InternalContext.MessageType;
                    DialogTitle = _InternalContext.Title;
                    ResultOptions = _InternalContext.ResultOptions;
                    DefaultResult = _InternalContext.DefaultResult;
                    IsProgressIndeterminate = _InternalContext.IsProgressIndeterminate;
                    ShowProgress = _InternalContext.ShowProgress;
                    ProgressMinValue = _InternalContext.ProgressMinValue;
                    ProgressMaxValue = _InternalContext.ProgressMaxValue;
                    Progress = _InternalContext.Progress;

                    // Subscribing after the copy means the handler only sees changes made after
                    // this point.
                    _InternalContext.PropertyChanged += OnInternalContextPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Mirrors one changed inner property by name. Names not listed are ignored. The null check
        /// covers a notification arriving after the context has been cleared.
        /// </summary>
        private void OnInternalContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InternalContext != null)
            {
                switch (e.PropertyName)
                {
                    case nameof(ResultOptions):
                        ResultOptions = InternalContext.ResultOptions;
                        break;
                    // The inner context's Title feeds this object's DialogTitle, not its Title
                    // property.
                    case nameof(Title):
                        DialogTitle = InternalContext.Title;
                        break;
                    case nameof(DefaultResult):
                        DefaultResult = InternalContext.DefaultResult;
                        break;
                    case nameof(MessageType):
                        MessageType = InternalContext.MessageType;
                        break;
                    // The inner context is passed as source, so SetMessage does not write the
                    // value back and start an endless echo.
                    case nameof(Message):
                        SetMessage(InternalContext.Message, InternalContext);
                        break;
                    // Passing the inner context as source stops the value being forwarded back. If
                    // a result is already set locally, this call changes nothing.
                    case nameof(Result):
                        SetResult(InternalContext.Result, InternalContext);
                        break;
                    case nameof(ProgressMinValue):
                        ProgressMinValue = InternalContext.ProgressMinValue;
                        break;
                    case nameof(ProgressMaxValue):
                        ProgressMaxValue = InternalContext.ProgressMaxValue;
                        break;
                    case nameof(Progress):
                        Progress = InternalContext.Progress;
                        break;
                    case nameof(ShowProgress):
                        ShowProgress = InternalContext.ShowProgress;
                        break;
                    case nameof(IsProgressIndeterminate):
                        IsProgressIndeterminate = InternalContext.IsProgressIndeterminate;
                        break;
                }
            }
        }

        /// <summary>
        /// Defaults to true. The constructor assigns the same value again.
        /// </summary>
        private bool _HasWindowChrome = true;
        public bool HasWindowChrome
        {
            get { return _HasWindowChrome; }
            set { SetPropertyValue(ref _HasWindowChrome, value); }
        }

        private DialogResult _DefaultResult;
        /// <summary>
        /// Button choice the dialog treats as preselected. It is set from the constructor argument,
        /// from SetDefaultResult, or from the inner context.
        /// </summary>
        public DialogResult DefaultResult
        {
            get { return _DefaultResult; }
            protected set { SetPropertyValue(ref _DefaultResult, value); }
        }

        private MessageType _MessageType;
        public MessageType MessageType
        {
            get { return _MessageType; }
            protected set { SetPropertyValue(ref _MessageType, value); }
        }

        private int _ErrorCode;
        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { SetPropertyValue(ref _ErrorCode, value); }
        }

        /// <summary>
        /// Starts as an empty string so bindings never see null before the constructor assigns the
        /// message.
        /// </summary>
        private string _Message = string.Empty;
        public string Message
        {
            get { return _Message; }
            set { SetMessage(value, this); }
        }

        /// <summary>
        /// Stores the message locally. It forwards to the inner context only when the change came
        /// from this object (source == this), which is how updates coming from the inner context
        /// avoid being echoed back.
        /// </summary>
        private void SetMessage(string value, object source)
        {
            SetPropertyValue(ref _Message, value, true, nameof(Message), false);
            if (source == this && InternalContext != null)
                InternalContext.Message = value;
        }

        private DialogResult _Result;
        public DialogResult Result
        {
            get { return _Result; }
            set { SetResult(value, this); }
        }

        /// <summary>
        /// The result is one-shot: the first call stores it and raises notifications, and later
        /// calls leave Result unchanged. Example: a command sets OK, which is stored and forwarded
        /// to the inner context. The inner context then raises Result, the handler calls here with
        /// the inner context as source, the flag is already true and the source is not this, so
        /// nothing happens.
        /// </summary>
        private void SetResult(DialogResult value, object source)
        {
            if (!ResultHasBeenSet)
            {
                SetPropertyValue(ref _Result, value, true, nameof(Result), false);
                // The event arguments capture the option set in force at the moment the result is
                // chosen.
                DialogResultEventArgs args = new DialogResultEventArgs(ResultOptions, value);
                // The subclass hook runs before external ResultSet subscribers.
                OnResultSet(args);
                ResultSet(this, args);
                // The flag is only raised after both the hook and the event have run.
                ResultHasBeenSet = true;
            }

            // Forwarding happens even when the local result was already set, so a second command
            // still reaches the inner context although this object ignores it.
            if (source == this && InternalContext != null)
                InternalContext.Result = value;
        }

        /// <summary>
        /// False until the first SetResult. Nothing shown resets it, so one instance yields at most
        /// one ResultSet event.
        /// </summary>
        private bool ResultHasBeenSet;
        protected virtual void OnResultSet(DialogResultEventArgs eventArgs)
        {
        }

        /// <summary>
        /// When defaultResult is None, the default button is derived from the option set instead.
        /// </summary>
        public DialogContextViewModel(string message, MessageType messageType = MessageType.Information, ResultSelectionOptions options = ResultSelectionOptions.Default, DialogResult defaultResult = DialogResult.None)
        {
            // Backing fields are written directly here, so no change notification is raised for
            // these initial values.
            _DialogTitle = string.Empty;
            _ProgressMaxValue = 100;
            _HasWindowChrome = true;
            // InternalContext is still null here, so the message is stored but not forwarded.
            Message = message;
            MessageType = messageType;
            // This triggers the virtual OnResultOptionsChanged during construction.
            ResultOptions = options;

            if (defaultResult != DialogResult.None)
                DefaultResult = defaultResult;
            else
                SetDefaultResult(ResultOptions);

            // Commands are created last. All of them can execute by default, and subclasses narrow
            // that through the OnCanExecute overrides.
            OKCommand = new RelayCommand(OnExecute_OKCommand, OnCanExecute_OKCommand);
            CancelCommand = new RelayCommand(OnExecute_CancelCommand, OnCanExecute_CancelCommand);
            YesCommand = new RelayCommand(OnExecute_YesCommand, OnCanExecute_YesCommand);
            NoCommand = new RelayCommand(OnExecute_NoCommand, OnCanExecute_NoCommand);
            ContinueCommand = new RelayCommand(OnExecute_ContinueCommand, OnCanExecute_ContinueCommand);
            TryAgainCommand = new RelayCommand(OnExecute_TryAgainCommand, OnCanExecute_TryAgainCommand);
            RetryCommand = new RelayCommand(OnExecute_RetryCommand, OnCanExecute_RetryCommand);
            AbortCommand = new RelayCommand(OnExecute_AbortCommand, OnCanExecute_AbortCommand);
            IgnoreCommand = new RelayCommand(OnExecute_IgnoreCommand, OnCanExecute_IgnoreCommand);
        }

        /// <summary>
        /// Default captions. Their setters are private, so OverrideButtonDisplayText is the only
        /// way to change them.
        /// </summary>
        string _OKButtonDisplayText = "OK";
        public string OKButtonDisplayText
        {
            get { return _OKButtonDisplayText; }
            private set { SetPropertyValue(ref _OKButtonDisplayText, value); }
        }

        string _CancelButtonDisplayText = "Cancel";
        public string CancelButtonDisplayText
        {
            get { return _CancelButtonDisplayText; }
            private set { SetPropertyValue(ref _CancelButtonDisplayText, value); }
        }

        string _YesButtonDisplayText = "Yes";
        public string YesButtonDisplayText
        {
            get { return _YesButtonDisplayText; }
            private set { SetPropertyValue(ref _YesButtonDisplayText, value); }
        }

        string _NoButtonDisplayText = "No";
        public string NoButtonDisplayText
        {
            get { return _NoButtonDisplayText; }
            private set { SetPropertyValue(ref _NoButtonDisplayText, value); }
        }

        string _ContinueButtonDisplayText = "Continue";
        public string ContinueButtonDisplayText
        {
            get { return _ContinueButtonDisplayText; }
            private set { SetPropertyValue(ref _ContinueButtonDisplayText, value); }
        }

        string _TryButtonDisplayText = "Try";
        public string TryButtonDisplayText
        {
            get { return _TryButtonDisplayText; }
            private set { SetPropertyValue(ref _TryButtonDisplayText, value); }
        }

        string _RetryButtonDisplayText = "Retry";
        public string RetryButtonDisplayText
        {
            get { return _RetryButtonDisplayText; }
            private set { SetPropertyValue(ref _RetryButtonDisplayText, value); }
        }

        string _AbortButtonDisplayText = "Abort";
        public string AbortButtonDisplayText
        {
            get { return _AbortButtonDisplayText; }
            private set { SetPropertyValue(ref _AbortButtonDisplayText, value); }
        }

        string _IgnoreButtonDisplayText = "Ignore";
        public string IgnoreButtonDisplayText
        {
            get { return _IgnoreButtonDisplayText; }
            private set { SetPropertyValue(ref _IgnoreButtonDisplayText, value); }
        }

        /// <summary>
        /// Every button starts visible. Nothing shown ties visibility to ResultOptions, so only
        /// OverrideButtonVisibility hides one.
        /// </summary>
        bool _IsOkButtonVisible = true;
        public bool IsOkButtonVisible
        {
            get { return _IsOkButtonVisible; }
            private set { SetPropertyValue(ref _IsOkButtonVisible, value); }
        }

        bool _IsCancelButtonVisible = true;
        public bool IsCancelButtonVisible
        {
            get { return _IsCancelButtonVisible; }
            private set { SetPropertyValue(ref _IsCancelButtonVisible, value); }
        }

        bool _IsYesButtonVisible = true;
        public bool IsYesButtonVisible
        {
            get { return _IsYesButtonVisible; }
            private set { SetPropertyValue(ref _IsYesButtonVisible, value); }
        }

        bool _IsNoButtonVisible = true;
        public bool IsNoButtonVisible
        {
            get { return _IsNoButtonVisible; }
            private set { SetPropertyValue(ref _IsNoButtonVisible, value); }
        }

        bool _IsContinueButtonVisible = true;
        public bool IsContinueButtonVisible
        {
            get { return _IsContinueButtonVisible; }
            private set { SetPropertyValue(ref _IsContinueButtonVisible, value); }
        }

        bool _IsTryButtonVisible = true;
        public bool IsTryButtonVisible
        {
            get { return _IsTryButtonVisible; }
            private set { SetPropertyValue(ref _IsTryButtonVisible, value); }
        }

        bool _IsRetryButtonVisible = true;
        public bool IsRetryButtonVisible
        {
            get { return _IsRetryButtonVisible; }
            private set { SetPropertyValue(ref _IsRetryButtonVisible, value); }
        }

        bool _IsAbortButtonVisible = true;
        public bool IsAbortButtonVisible
        {
            get { return _IsAbortButtonVisible; }
            private set { SetPropertyValue(ref _IsAbortButtonVisible, value); }
        }

        bool _IsIgnoreButtonVisible = true;
        public bool IsIgnoreButtonVisible
        {
            get { return _IsIgnoreButtonVisible; }
            private set { SetPropertyValue(ref _IsIgnoreButtonVisible, value); }
        }

        /// <summary>
        /// Maps a result to its button caption. Results without a case, such as None, leave every
        /// caption unchanged.
        /// </summary>
        public void OverrideButtonDisplayText(DialogResult result, string displayText)
        {
            switch (result)
            {
                case DialogResult.OK:
                    OKButtonDisplayText = displayText;
                    break;
                case DialogResult.Cancel:
                    CancelButtonDisplayText = displayText;
                    break;
                case DialogResult.Abort:
                    AbortButtonDisplayText = displayText;
                    break;
                case DialogResult.Retry:
                    RetryButtonDisplayText = displayText;
                    break;
                case DialogResult.Ignore:
                    IgnoreButtonDisplayText = displayText;
                    break;
                case DialogResult.Yes:
                    YesButtonDisplayText = displayText;
                    break;
                case DialogResult.No:
                    NoButtonDisplayText = displayText;
                    break;
                // TryAgain is the result whose caption is TryButtonDisplayText.
                case DialogResult.TryAgain:
                    TryButtonDisplayText = displayText;
                    break;
                case DialogResult.Continue:
                    ContinueButtonDisplayText = displayText;
                    break;
            }
        }

        /// <summary>
        /// Same mapping as OverrideButtonDisplayText, but for visibility. Unmatched results change
        /// nothing.
        /// </summary>
        public void OverrideButtonVisibility(DialogResult result, bool isVisible)
        {
            switch (result)
            {
                case DialogResult.OK:
                    IsOkButtonVisible = isVisible;
                    break;
                case DialogResult.Cancel:
                    IsCancelButtonVisible = isVisible;
                    break;
                case DialogResult.Abort:
                    IsAbortButtonVisible = isVisible;
                    break;
                case DialogResult.Retry:
                    IsRetryButtonVisible = isVisible;
                    break;
                case DialogResult.Ignore:
                    IsIgnoreButtonVisible = isVisible;
                    break;
                case DialogResult.Yes:
                    IsYesButtonVisible = isVisible;
                    break;
                case DialogResult.No:
                    IsNoButtonVisible = isVisible;
                    break;
                case DialogResult.TryAgain:
                    IsTryButtonVisible = isVisible;
                    break;
                case DialogResult.Continue:
                    IsContinueButtonVisible = isVisible;
                    break;
            }
        }

        /// <summary>
        /// Picks the preselected button for an option set when the caller gave none.
        /// </summary>
        private void SetDefaultResult(ResultSelectionOptions options)
        {
            switch (options)
            {
                case ResultSelectionOptions.RetryAbort:
                case ResultSelectionOptions.CancelIgnoreAbort:
                    DefaultResult = DialogResult.Yes;
                    break;
                // For the two sets that include Retry alongside Abort or Ignore, Retry becomes the
                // default.
                case ResultSelectionOptions.AbortRetry:
                case ResultSelectionOptions.IgnoreRetry:
                    DefaultResult = DialogResult.Retry;
                    break;
                // The try-and-continue set preselects Continue rather than the try button.
                case ResultSelectionOptions.TryAndContinue:
                    DefaultResult = DialogResult.Continue;
                    break;
                // Every other option set, including Default, falls back to OK.
                default:
                    DefaultResult = DialogResult.OK;
                    break;
            }
        }

        /// <summary>
        /// Each command pairs a can-execute check, which returns true unless overridden, with an
        /// execute method that writes one DialogResult through the Result setter. Because Result is
        /// one-shot, only the first command executed decides the stored result.
        /// </summary>
        public ICommand OKCommand { get; private set; }
        protected virtual bool OnCanExecute_OKCommand(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Going through the Result setter makes this object the source, so the choice is also
        /// forwarded to any inner context.
        /// </summary>
        protected virtual void OnExecute_OKCommand(object commandParameter)
        {
            Result = DialogResult.OK;
        }

        public ICommand CancelCommand { get; private set; }
        protected virtual bool OnCanExecute_CancelCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_CancelCommand(object commandParameter)
        {
            Result = DialogResult.Cancel;
        }

        public ICommand YesCommand { get; private set; }
        protected virtual bool OnCanExecute_YesCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_YesCommand(object commandParameter)
        {
            Result = DialogResult.Yes;
        }

        public ICommand NoCommand { get; private set; }
        protected virtual bool OnCanExecute_NoCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_NoCommand(object commandParameter)
        {
            Result = DialogResult.No;
        }

        public ICommand RetryCommand { get; private set; }
        protected virtual bool OnCanExecute_RetryCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_RetryCommand(object commandParameter)
        {
            Result = DialogResult.Retry;
        }

        public ICommand AbortCommand { get; private set; }
        protected virtual bool OnCanExecute_AbortCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_AbortCommand(object commandParameter)
        {
            Result = DialogResult.Abort;
        }

        public ICommand IgnoreCommand { get; private set; }
        protected virtual bool OnCanExecute_IgnoreCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_IgnoreCommand(object commandParameter)
        {
            Result = DialogResult.Ignore;
        }

        public ICommand ContinueCommand { get; private set; }
        protected virtual bool OnCanExecute_ContinueCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_ContinueCommand(object commandParameter)
        {
            Result = DialogResult.Continue;
        }

        public ICommand TryAgainCommand { get; private set; }
        protected virtual bool OnCanExecute_TryAgainCommand(object commandParameter)
        {
            return true;
        }

        protected virtual void OnExecute_TryAgainCommand(object commandParameter)
        {
            // The TryAgain button is labelled by TryButtonDisplayText and shown by
            // IsTryButtonVisible.
            Result = DialogResult.TryAgain;
        }
    }
}
