/*
 * Holds the state a dialog shows and returns: title, message, progress range and value, message
 * type, result options and a result that is accepted only once. Bindable properties store their
 * values through the base class's SetPropertyValue. The constructor fills in the message, message
 * type and options, and derives a default result from the options when the caller passes None. The
 * first assignment to Result stores the value, calls the virtual OnResultSet hook, then raises
 * ResultSet with the options and value, and later assignments are ignored.
 */
using System;
using System.Runtime.CompilerServices;



namespace Applications.Core
{
    public class DialogContext : ObservableObject, IDialogContext
    {
        private string title;

        private double progressMinValue;

        private double progressMaxValue;

        private double progress;

        private bool isProgressIndeterminate;

        private bool showProgress;

        private string message;

        /// <summary>
        /// Becomes true after the first accepted Result assignment and is never reset, so a context
        /// takes one result for its lifetime.
        /// </summary>
        private bool resultSetOnce;

        private DialogResult result;



        /// <summary>
        /// The constructor subscribes an empty handler, so the Result setter can invoke this event
        /// directly without a null check.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> ResultSet;



        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogContext() : this(string.Empty)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogContext(string message, MessageType messageType = MessageType.None, ResultSelectionOptions options = ResultSelectionOptions.None, DialogResult defaultResult = DialogResult.None)
        {
            // Initializa events
            this.ResultSet += (s, e) => { };

            // Set default properties.
            this.progressMaxValue = 100;
            this.message = string.Empty;

            // Set properties.
            this.Message = message;
            this.MessageType = messageType;
            this.ResultOptions = options;

            // Set default result by selected RSO if default result has not been defined.
            if (defaultResult == DialogResult.None)
            {
                // For example, options YesNoCancel with defaultResult None gives DefaultResult
                // Yes, while any explicit non-None default is kept whatever the options are.
                this.SetDefaultResult(this.ResultOptions);
            }
            else
            {
                this.DefaultResult = defaultResult;
            }
        }



        /// <summary>
        /// Gets the result selection options which is available in the current <see cref="DialogContext"/> instance.
        /// </summary>
        public ResultSelectionOptions ResultOptions { get; private set; }

        /// <summary>
        /// Not assigned in this class, and only derived types can set it.
        /// </summary>
        public string TypeName { get; protected set; }

        public string Title
        {
            get => this.title;
            set => this.SetPropertyValue(ref this.title, value);
        }

        public DialogResult DefaultResult { get; private set; }

        public MessageType MessageType { get; private set; }

        public double ProgressMinValue
        {
            get => this.progressMinValue;
            set => this.SetPropertyValue(ref this.progressMinValue, value);
        }

        public double ProgressMaxValue
        {
            get => this.progressMaxValue;
            set => this.SetPropertyValue(ref this.progressMaxValue, value);
        }

        public double Progress
        {
            get => this.progress;
            set => this.SetPropertyValue(ref this.progress, value);
        }

        public bool IsProgressIndeterminate
        {
            get => this.isProgressIndeterminate;
            set => this.SetPropertyValue(ref this.isProgressIndeterminate, value);
        }

        public bool ShowProgress
        {
            get => this.showProgress;
            set => this.SetPropertyValue(ref this.showProgress, value);
        }

        public string Message
        {
            get => this.message;
            set => this.SetPropertyValue(ref this.message, value);
        }

        public DialogResult Result
        {
            get => this.result;
            set
            {
                // Assignments after the first are silently dropped, so they neither change the
                // value nor raise events.
                if (this.resultSetOnce is false)
                {
                    // The value is stored before either callback runs, so handlers that read
                    // Result see the new value.
                    this.SetPropertyValue(ref this.result, value);

                    // The same arguments object goes to the protected hook and to the public
                    // event, carrying the options fixed at construction.
                    var eventArgs = new DialogResultEventArgs(this.ResultOptions, value);

                    // Fire auxiliary event.
                    this.OnResultSet(eventArgs);

                    // Fire public event.
                    this.ResultSet(this, eventArgs);

                    // This is set only after both callbacks return, so if the hook or a handler
                    // throws, the flag stays false and a later assignment is still accepted.
                    this.resultSetOnce = true;
                }
            }
        }



        /// <summary>
        /// Runs before the public ResultSet subscribers, and it does nothing in this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnResultSet(DialogResultEventArgs eventArgs)
        {
            // Supports chaining between controller instances.
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDefaultResult(ResultSelectionOptions option)
        {
            // Each option set maps to one button-style default, for example RetryCancel and
            // AbortRetryIgnore both give Retry.
            switch (option)
            {
                case ResultSelectionOptions.YesNo:
                case ResultSelectionOptions.YesNoCancel:
                    this.DefaultResult = DialogResult.Yes;
                    break;

                case ResultSelectionOptions.OK:
                case ResultSelectionOptions.OKCancel:
                case ResultSelectionOptions.Custom:
                    this.DefaultResult = DialogResult.OK;
                    break;

                case ResultSelectionOptions.RetryCancel:
                case ResultSelectionOptions.AbortRetryIgnore:
                    this.DefaultResult = DialogResult.Retry;
                    break;

                case ResultSelectionOptions.CancelTryContinue:
                    this.DefaultResult = DialogResult.Continue;
                    break;

                // This also covers ResultSelectionOptions.None and any value not listed, which
                // gives DialogResult.None.
                default:
                    this.DefaultResult = DialogResult.None;
                    break;
            }
        }
    }
}
