/*
 * Backs the extract-pack-data dialog. The OK button hands off to the extract command carried by
 * the ExtractPackDataDialogContext, and Cancel records the outcome on that context. The
 * constructor loads a localized title and button labels, and takes the context's failed-parameter
 * dictionary as its own, so this view model and the context share one collection. Each OK run
 * empties that collection, subscribes HandleError once to the context's ErrorOccurred event, and
 * then runs the command. HandleError turns an error code into modal messages: one failure dialog
 * for write, permission and space errors, or lists of failed and succeeded parameters for read
 * errors.
 */
using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using BraviMex.Models;
using System.Collections.Generic;
using System;
using System.Windows;
using VCCUServices.Models;

namespace EvsaNia.ViewModels
{
    public class BP74EExtractPackDataDialogViewModel : ZenvivanDialogContextViewModel
    {
        #region Fields

        /// <summary>
        /// Class name passed to every log entry this view model builds.
        /// </summary>
        private string _className = nameof(BP74EExtractPackDataDialogViewModel);
        #endregion Fields

        #region Public Constructors

        /// <summary>
        /// BP74EExtractPackDataDialogViewModel Constructor
        /// </summary>
        /// <param name="context"></param>
        public BP74EExtractPackDataDialogViewModel(ExtractPackDataDialogContext context)
        : base(string.Empty, MessageType.Info, ResultSelectionOptions.OKCancel, DialogResult.Cancel)
        {
            ViewModelType = nameof(BP74EExtractPackDataDialogViewModel);
            // Commonly reused text
            string buttonLabelOK = "EXTRACT";
            string buttonLabelCancel = "EXIT";
            string dialogTitle = "Extract Pack Data";

            // Entering constructor
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, ViewModelType, null, null, null), LogLevel.Debug);

            // Extract resource strings
            try
            {
                buttonLabelOK = Application.Current.Resources["EXTRACT"] as string;
                dialogTitle = Application.Current.Resources["EXTRACT_PACK_DATA_DIALOG_TITLE"] as string;
                buttonLabelCancel = Application.Current.Resources["EXIT"] as string;
            }
            catch (Exception ex)
            {
                // The catch only logs, so construction carries on and the dialog still opens. Any
                // of the three strings not yet reassigned when a lookup threw keeps its literal
                // default.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, ViewModelType, null, null, ex), LogLevel.Error);
            }

            // Save
            Data = context;
            // The as cast keeps the very dictionary object held by the context, replacing the
            // empty one made by the field initializer. Whatever the context puts into
            // ParametersFailedToRead is then visible here and in the failure dialog shown by
            // HandleError. If Data is null, or the dictionary is of another type, the field
            // becomes null.
            _parametersFailedToRead = Data?.ParametersFailedToRead as ObservableDictionary<string, object>;

            // Set action information
            OverrideButtonDisplayText(DialogResult.OK, buttonLabelOK);
            // Only the text on the buttons changes; OK and Cancel keep their DialogResult values.
            OverrideButtonDisplayText(DialogResult.Cancel, buttonLabelCancel);
            DialogTitle = dialogTitle;

            // Exiting constructor
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.Debug);
        }
        #endregion Public Constructors

        #region Public Properties

        public ExtractPackDataDialogContext Data { get; private set; }

        /// <summary>
        /// Read-only view of the shared failed-parameter dictionary. HandleError casts it back to
        /// ObservableDictionary to pass to the failure dialog.
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersFailedToRead
        {
            get
            {
                return _parametersFailedToRead;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// The initializer runs before the constructor body, which then overwrites this instance
        /// with the context's dictionary. The readonly modifier still allows that assignment inside
        /// the constructor.
        /// </summary>
        private readonly ObservableDictionary<string, object> _parametersFailedToRead = new ObservableDictionary<string, object>();
        #region Protected Methods

        /// <summary>
        /// OK is enabled only when a context exists, it carries an extract command, and that
        /// command's CanExecute allows the same parameter. The dialog adds no conditions of its
        /// own.
        /// </summary>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return Data != null && Data.ExtractPackDataCommand != null && Data.ExtractPackDataCommand.CanExecute(commandParameter);
        }

        protected override void OnExecute_CancelCommand(object commandParameter)
        {
            // Command name
            string commandName = nameof(OnExecute_CancelCommand);
            // Entering command
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>() { new Argument() { Name = nameof(commandParameter), Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, entryArguments, null, null), LogLevel.Debug);
            }
            base.OnExecute_CancelCommand(commandParameter);
            // The base handling runs first. Cancel is then also written to the context, so code
            // that holds only the context can read how the dialog ended.
            if (Data != null)
            {
                Data.Result = DialogResult.Cancel;
            }
            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        protected override void OnExecute_OKCommand(object commandParameter)
        {
            // Command name
            string commandName = nameof(OnExecute_OKCommand);
            // Entering command
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>() { new Argument() { Name = nameof(commandParameter), Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, entryArguments, null, null), LogLevel.Debug);
            }
            // Re-checking the guard means Data and its command are known to be non-null for the
            // lines below, even when this method is called directly.
            if (OnCanExecute_OKCommand(commandParameter))
            {
                // Clearing first means the failure list starts empty for each extract run.
                _parametersFailedToRead.Clear();
                // Removing and then adding keeps exactly one HandleError subscription however many
                // times OK is pressed. Without the removal, each press would add another handler,
                // and one error would raise its dialogs several times.
                Data.ErrorOccurred -= HandleError;
                Data.ErrorOccurred += HandleError;
                Data.ExtractPackDataCommand.Execute(commandParameter);
            }
            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }
        /// <summary>
        /// Handler for the context's ErrorOccurred event. It marks this dialog's Result as Cancel,
        /// then picks texts by error code. For example, NoDiskSpace sets the OPERATION_FAILED title
        /// and the NO_DISK_SPACE message and reaches the single error dialog at the end.
        /// ErrorReadingParams clears isSuccessError, so that final dialog is skipped and the
        /// parameter lists are shown instead.
        /// </summary>
        private void HandleError(object sender, DiagnosticErrorCodes errorCode)
        {
            Result = DialogResult.Cancel;
            string errorMessage = string.Empty;
            string errorTitle = string.Empty;
            // When true, the generic error dialog at the end is shown. Only the ErrorReadingParams
            // case sets it false. Codes not listed in the switch leave it true, with an empty
            // title and message.
            bool isSuccessError = true;
            switch (errorCode)
            {
                case DiagnosticErrorCodes.ErrorWritingSRecord:
                    errorTitle = Application.Current.Resources["OPERATION_FAILED"] as string;
                    errorMessage = Application.Current.Resources["UNKNOWN_ERROR_WHILE_EXTRACTING_PACK_DATA"] as string;
                    break;
                case DiagnosticErrorCodes.NoDiskPermission:
                    errorTitle = Application.Current.Resources["OPERATION_FAILED"] as string;
                    errorMessage = Application.Current.Resources["NO_DISK_PERMISSION"] as string;
                    break;
                case DiagnosticErrorCodes.NoDiskSpace:
                    errorTitle = Application.Current.Resources["OPERATION_FAILED"] as string;
                    errorMessage = Application.Current.Resources["NO_DISK_SPACE"] as string;
                    break;
                case DiagnosticErrorCodes.ErrorReadingParams:
                    isSuccessError = false;
                    // Cast back from the read-only property to get the shared ObservableDictionary
                    // that the failure dialog takes.
                    ObservableDictionary<string, object> failedDictionary = this.ParametersFailedToRead as ObservableDictionary<string, object>;
                    var failedDialogContext = new ParametersOperationDialogContext(Application.Current.Resources["PARAMETER_READ_FAILED_ERROR_TITLE"].ToString(),
                                                                                   failedDictionary,
                                                                                   "",
                                                                                   null,
                                                                                   Application.Current.Resources["FAILED_TO_READ_PARAMETERS_DIALOG_FOOTER"].ToString(),
                                                                                   MessageType.Error);
                    // The enum's numeric value is carried into the dialog context, the same
                    // conversion used for the generic error dialog below. The value column is then
                    // switched off for this list.
                    failedDialogContext.ErrorCode = (int)errorCode;
                    failedDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                    failedDialogContext.IsValueCoulumnRequired = false;
                    // Each dialog gets its own new ZenvivanDialogService instance. The failure
                    // list is shown before the success check below.
                    var ZenvivanDialogService = new ZenvivanDialogService();
                    ZenvivanDialogService.CreateDialog(failedDialogContext).ShowDialog();
                    // A second dialog, listing the context's ParametersReadSuccessfully entries,
                    // appears only when at least one entry exists. With zero entries the user sees
                    // just the failure list.
                    if (0 < Data.ParametersReadSuccessfully.Count)
                    {
                        var successDictionary = Data.ParametersReadSuccessfully as ObservableDictionary<string, object>;
                        ParametersOperationDialogContext successDialogContext = new ParametersOperationDialogContext(Application.Current.Resources["BP74E_PARAMS_WRITE_SUCCESS_TO_FILE"].ToString(),
                                                                                                            successDictionary,
                                                                                                            "");
                        successDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_WRITE_SUCCESS_TITLE"].ToString();
                        var ModifiedZenvivanDialogService = new ZenvivanDialogService();
                        ModifiedZenvivanDialogService.CreateDialog(successDialogContext).ShowDialog();
                    }
                    break;
            }
            if (isSuccessError)
            {
                // Generic error dialog with a single OK choice whose text is replaced by the close
                // resource. The title and message come from the switch above.
                ZenvivanDialogContextViewModel results = new ZenvivanDialogContextViewModel(errorMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                results.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                results.ErrorCode = (int)errorCode;
                results.DialogTitle = errorTitle;
                ZenvivanDialogService ZenvivanDialogService = new ZenvivanDialogService();
                ZenvivanDialogService.CreateDialog(results).ShowDialog();
            }
        }
        #endregion Protected Methods
    }
}
