/*
 * Sets the shared defaults for the application's dialog view models: no window chrome, a title and
 * localized button captions read from application resources, and debug logging around
 * construction. Derived dialogs call the message-based constructor and then overwrite
 * ViewModelType with their own name.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using System;
using System.Windows;


namespace EvsaNia.ViewModels
{
    public class ZenvivanDialogContextViewModel : DialogContextViewModel
    {
        private string _className = typeof(ZenvivanDialogContextViewModel).Name;

        /// <summary>
        /// Initializes an instance of the <see cref="ZenvivanDialogContextViewModel"/> class.
        /// </summary>
        /// <param name="dialogContext">The dialog context representing the dialog's context.</param>
        public ZenvivanDialogContextViewModel(IDialogContext dialogContext) : this(dialogContext != null ? dialogContext.Message : string.Empty)
        {
            // The chained constructor runs first with the context's message, or an empty string
            // for a null context; the context itself is stored only afterwards.
            this.InternalContext = dialogContext;
        }

        public ZenvivanDialogContextViewModel(string message, MessageType messageType = MessageType.None, ResultSelectionOptions options = ResultSelectionOptions.None, DialogResult defaultResult = DialogResult.None) : base(message, messageType, options, defaultResult)
        {

            // Do not display the ActiveBox window chrome
            this.HasWindowChrome = false;

            // Derived constructors run after this one, so their own ViewModelType assignments
            // replace this value.
            this.ViewModelType = "ZenvivanDialogContextViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, this.ViewModelType),
                LogLevel.Debug);

            try
            {
                // The indexer gives null for a missing key and the as string cast gives null for a
                // non-string value, so neither throws. An exception here, such as one from a null
                // Application.Current, skips every remaining caption and is only logged.
                this.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"] as string;
                this.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OK"] as string);
                this.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.Cancel"] as string);
               this.OverrideButtonDisplayText(DialogResult.Yes, Application.Current.Resources["UI.DialogOptions.Yes"] as string);
                this.OverrideButtonDisplayText(DialogResult.No, Application.Current.Resources["UI.DialogOptions.No"] as string);
                this.OverrideButtonDisplayText(DialogResult.Abort, Application.Current.Resources["UI.DialogOptions.Abort"] as string);
                this.OverrideButtonDisplayText(DialogResult.Retry, Application.Current.Resources["UI.DialogOptions.Retry"] as string);
                this.OverrideButtonDisplayText(DialogResult.Ignore, Application.Current.Resources["UI.DialogOptions.Ignore"] as string);
                this.OverrideButtonDisplayText(DialogResult.TryAgain,
                    Application.Current.Resources["UI.DialogOptions.TryAgain"] as string);
                this.OverrideButtonDisplayText(DialogResult.Continue,
                    Application.Current.Resources["UI.DialogOptions.Continue"] as string);

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, this.ViewModelType, null, null, ex),
                                LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, this.ViewModelType),
                LogLevel.Debug);
        }

    }
}
