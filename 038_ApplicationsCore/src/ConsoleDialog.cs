/*
 * Shows a dialog context's message on the console and reads the user's typed choice. Show prints
 * the message once and subscribes to the context's PropertyChanged so later Message changes are
 * echoed, and Close undoes that; the _subscribed flag keeps either from acting twice. ShowDialog
 * instead runs a blocking prompt loop: GetResultOptions builds the option list with the default
 * marked, RunInteractive repeats the prompt until an answer is accepted, and SetResult maps the
 * text to a DialogResult, stores it on both the dialog and the context, and raises ResultSet.
 */
using System;
using System.ComponentModel;

// ReSharper disable ArrangeThisQualifier

namespace Applications.Core
{
    public class ConsoleDialog : IDialog
    {
        #region Fields

        /// <summary>
        /// True only between a Show and the matching Close, so the PropertyChanged handler is
        /// attached at most once and is removed only if it was attached.
        /// </summary>
        private bool _subscribed;

        private DialogResult _result;

        private IDialogContext _dialogContext;

        #endregion

        #region Properties

        public DialogResult Result
        {
            get => _result;
            private set => _result = value;
        }

        public IDialogContext DialogContext
        {
            get => _dialogContext;
            private set => _dialogContext = value;
        }

        public Type PresenterType => typeof(Console);

        /// <summary>
        /// Starts with an empty handler, so SetResult can raise the event without a null check even
        /// when nobody subscribed.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> ResultSet = (s, e) => { };

        #endregion

        #region Constructor
        public ConsoleDialog(IDialogContext dialogContext)
        {
            DialogContext = dialogContext;
        }
        #endregion

        #region Methods

        public void Close()
        {
            // Without a context or a prior Show there is nothing to detach, so Close does nothing.
            if ((DialogContext != null) && _subscribed)
            {
                DialogContext.PropertyChanged -= DialogContext_OnPropertyChanged;
                _subscribed = false;
            }
        }

        public void Show()
        {
            // A second Show before Close neither prints the message again nor adds a second
            // handler, so each change is echoed once.
            if ((DialogContext != null) && !_subscribed)
            {
                if (!String.IsNullOrEmpty(DialogContext.Message))
                {
                    Console.WriteLine(DialogContext.Message);
                }
                DialogContext.PropertyChanged += DialogContext_OnPropertyChanged;
                _subscribed = true;
            }
        }

        private void DialogContext_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Message changes are echoed; changes to other context properties are ignored.
            if (e.PropertyName == nameof(DialogContext.Message))
            {
                Console.WriteLine(DialogContext.Message);
            }
        }

        /// <summary>
        /// The returned value is the typed choice, also stored in Result and context.Result and
        /// announced through ResultSet; without one (an empty line, no message) it is the default
        /// result read before the prompt runs, or OK with no context.
        /// </summary>
        public DialogResult ShowDialog()
        {
            // Cleared so a choice left from an earlier ShowDialog call is not returned when this
            // prompt yields none.
            Result = DialogResult.None;
            DialogResult result = (DialogContext == null ? DialogResult.OK : DialogContext.DefaultResult);
            RunInteractive(DialogContext);
            // None here means no accepted choice was mapped, which covers an empty line, a missing
            // message and text that matched no case in SetResult.
            return (Result != DialogResult.None ? Result : result);
        }

        private void SetResult(IDialogContext context, string selection)
        {
            // An empty selection (the user just pressed Enter) sets nothing, leaving Result at
            // None so ShowDialog falls back to the default.
            if ((context != null) && !String.IsNullOrEmpty(selection))
            {
                DialogResult result;
                // The input is lowercased before matching, so an option constant can only match if
                // it is itself lowercase.
                switch (selection.ToLower())
                {
                    case DialogConstants.ResultOptionCancel:
                        result = DialogResult.Cancel;
                        break;

                    case DialogConstants.ResultOptionNo:
                        result = DialogResult.No;
                        break;

                    case DialogConstants.ResultOptionAbort:
                        result = DialogResult.Abort;
                        break;

                    case DialogConstants.ResultOptionIgnore:
                        result = DialogResult.Ignore;
                        break;

                    case DialogConstants.ResultOptionOK:
                        result = DialogResult.OK;
                        break;

                    case DialogConstants.ResultOptionRetry:
                        result = DialogResult.Retry;
                        break;

                    case DialogConstants.ResultOptionTryAgain:
                        result = DialogResult.TryAgain;
                        break;

                    case DialogConstants.ResultOptionContinue:
                        result = DialogResult.Continue;
                        break;

                    case DialogConstants.ResultOptionYes:
                        result = DialogResult.Yes;
                        break;
                    default:
                        // Accepted text that matches no case still stores None and raises
                        // ResultSet with None, while ShowDialog then returns the default.
                        result = DialogResult.None;
                        break;
                }
                context.Result = result;
                Result = result;
                ResultSet(this, new DialogResultEventArgs(context.ResultOptions, Result));
            }
        }

        private void RunInteractive(IDialogContext dialogContext)
        {
            // With no message there is no prompt at all and ShowDialog returns the default result.
            if ((dialogContext != null) && !String.IsNullOrEmpty(dialogContext.Message))
            {
                string resultOptions = GetResultOptions(dialogContext);
                // Brackets are stripped and the list is wrapped in slashes so only whole options
                // match and the marked default can still be typed: if the list read [Ok]/Cancel it
                // becomes /ok/cancel/, so "cancel" matches but "can" does not.
                string optionsToMatch = "/" + resultOptions.ToLower().Replace("[", "").Replace("]", "") + "/";
                bool isValid = false;
                do
                {
                    Console.WriteLine(String.Format(DialogConstants.ConsoleDialogFormat, dialogContext.Message, resultOptions));
                    string answer = Console.ReadLine();
                    // An empty line takes the default answer; other text must be one whole option
                    // of the list. When the option text is empty, any input is accepted. ReadLine
                    // returns null at end of input, and ToLower on that throws.
                    isValid = (String.IsNullOrEmpty(resultOptions) || (answer == String.Empty) || optionsToMatch.Contains("/" + answer.ToLower() + "/"));
                    if (isValid)
                    {
                        // Runs only for accepted input; rejected input reprints the prompt and
                        // reads again.
                        SetResult(dialogContext, answer);
                    }
                }
                while (!isValid);
            }
        }

        /// <summary>
        /// Builds the option text shown in the prompt from the context's ResultOptions, then swaps
        /// the default choice for its marked text.
        /// </summary>
        private string GetResultOptions(IDialogContext dialogContext)
        {
            string resultOptions = String.Empty;
            switch (dialogContext.ResultOptions)
            {
                case ResultSelectionOptions.OK:
                // Custom gets the same list as OK.
                case ResultSelectionOptions.Custom:
                    resultOptions = DialogConstants.ResultSelectionOptionsOK;
                    break;

                case ResultSelectionOptions.OKCancel:
                    resultOptions = DialogConstants.ResultSelectionOptionsOKCancel;
                    break;

                case ResultSelectionOptions.AbortRetryIgnore:
                    resultOptions = DialogConstants.ResultSelectionOptionsAbortRetryIgnore;
                    break;

                case ResultSelectionOptions.YesNoCancel:
                    resultOptions = DialogConstants.ResultSelectionOptionsYesNoCancel;
                    break;

                case ResultSelectionOptions.YesNo:
                    resultOptions = DialogConstants.ResultSelectionOptionsYesNo;
                    break;

                case ResultSelectionOptions.RetryCancel:
                    resultOptions = DialogConstants.ResultSelectionOptionsRetryCancel;
                    break;

                case ResultSelectionOptions.CancelTryContinue:
                    resultOptions = DialogConstants.ResultSelectionOptionsCancelTryContinue;
                    break;

                // Any other ResultOptions value gives an empty list, and RunInteractive then
                // accepts any answer.
                default:
                    resultOptions = String.Empty;
                    break;
            }
            // A default of None, or one with no case here, leaves the list unmarked.
            switch (dialogContext.DefaultResult)
            {
                case DialogResult.OK:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionOK, DialogConstants.ResultOptionOKText);
                    break;
                case DialogResult.Cancel:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionCancel, DialogConstants.ResultOptionCancelText);
                    break;
                case DialogResult.Abort:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionAbort, DialogConstants.ResultOptionAbortText);
                    break;
                case DialogResult.Retry:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionRetry, DialogConstants.ResultOptionRetryText);
                    break;
                case DialogResult.Ignore:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionIgnore, DialogConstants.ResultOptionIgnoreText);
                    break;
                case DialogResult.Yes:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionYes, DialogConstants.ResultOptionYesText);
                    break;
                case DialogResult.No:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionNo, DialogConstants.ResultOptionNoText);
                    break;
                case DialogResult.TryAgain:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionTryAgain, DialogConstants.ResultOptionTryAgainText);
                    break;
                case DialogResult.Continue:
                    resultOptions = resultOptions.Replace(DialogConstants.ResultOptionContinue, DialogConstants.ResultOptionContinueText);
                    break;
            }
            return (resultOptions);
        }

        #endregion
    }
}
