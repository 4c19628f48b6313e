/*
 * Drives an apply/exit dialog that applies pack data through a command owned by the dialog
 * context. The constructor localizes the titles, falling back to English text, and adopts the
 * context's dictionary of failed parameters. OK subscribes HandleError once to the context's error
 * event and then runs the context's command. HandleError marks the result Cancel and maps the
 * error code to a single error dialog. For a feature state change failure it instead shows the
 * failed parameters, followed by the written ones when any exist.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Applications.Core;
using BraviMex.Models;
using Common;
using Common.Models;
using Common.Exceptions;

namespace EvsaNia.ViewModels
{
    public class BP74EApplyPackDataDialogViewModel : ZenvivanDialogContextViewModel
    {
        #region Fields

        private string _className = "BP74EApplyPackDataDialogViewModel";

        // Properties Fields
        private readonly ObservableDictionary<string, object> _parametersFailedToWrite = new();

        #endregion

        #region Properties
        public ApplyPackDataDialogContext Data { get; private set; }
        /// <summary>
        /// Returns the field, which the constructor points at the context's own dictionary, so
        /// entries written by the context's command show up here.
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersFailedToWrite
        {
            get
            {
                return _parametersFailedToWrite;
            }
        }
        #endregion

        #region Constructor
        public BP74EApplyPackDataDialogViewModel(ApplyPackDataDialogContext context)
            : base(string.Empty, MessageType.Warning, ResultSelectionOptions.OkCancel, DialogResult.Cancel)
        {
            string functionName = "BP74EApplyPackDataDialogViewModel";
            ViewModelType = functionName;

            // These English texts remain only for lookups that did not complete. Example: if
            // APPLYCHANGES succeeds and the title lookup throws, the OK text is localized while
            // the title and cancel text stay as written here.
            string okButonTitle = "APPLY";
            string cancelButonTitle = "EXIT";
            string dialogTitle = "Apply Pack Data";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, ViewModelType));

            try
            {
                okButonTitle = Application.Current.Resources["APPLYCHANGES"] as string;
                dialogTitle = Application.Current.Resources["APPLY_PACK_DATA_DIALOG_TITLE"] as string;
                cancelButonTitle = Application.Current.Resources["EXIT"] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, "Exception occurred ", _className, ViewModelType, null, null, ex), LogLevel.SEVERE);
            }

            Data = context;
            // Replaces the empty dictionary from the initializer with the context's. If the
            // context is null or its dictionary is not an ObservableDictionary, the field and
            // ParametersFailedToWrite become null.
            _parametersFailedToWrite = Data?.ParametersFailedToWrite as ObservableDictionary<string, object>;

            // Positive is the apply button and Cancel the exit button.
            OverrideButtonDisplayText(DialogResult.Positive, okButonTitle);
            OverrideButtonDisplayText(DialogResult.Cancel, cancelButonTitle);

            DialogTitle = dialogTitle;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, ViewModelType));
        }
        #endregion

        #region Methods
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            // OK is enabled only while a context with an apply command exists and that command
            // itself can execute.
            return Data is not null && Data.ApplyPackDataCommand is not null && Data.ApplyPackDataCommand.CanExecute(commandParameter);
        }

        protected override void OnExecute_CancelCommand(object commandParameter)
        {
            string functionName = "OnExecute_CancelCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<global::Common.Models.Argument> argumentList = new List<global::Common.Models.Argument>() { new global::Common.Models.Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, argumentList));
            }
            base.OnExecute_CancelCommand(commandParameter);
            if (Data is not null)
            {
                // The cancel is recorded on the shared context too, after the base handling, so
                // whoever holds the context can read the outcome.
                Data.Result = DialogResult.Cancel;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName));
        }

        protected override void OnExecute_OKCommand(object commandParameter)
        {
            string functionName = "OnExecute_OKCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<global::Common.Models.Argument> argumentList = new List<global::Common.Models.Argument>() { new global::Common.Models.Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, argumentList));
            }

            if (OnCanExecute_OKCommand(commandParameter))
            {
                // Clears failures and successes from a previous apply so only this run's are reported.
                _parametersFailedToWrite.Clear();
                ((ObservableDictionary<string, object>)Data.ParametersWrittenSuccessfully).Clear();
                // Removing before adding keeps exactly one subscription, so pressing OK several
                // times does not make one error raise several sets of dialogs.
                Data.ErrorOccurred -= HandleError;
                Data.ErrorOccurred += HandleError;
                Data.ApplyPackDataCommand.Execute(commandParameter);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName));
        }

        private void HandleError(object sender, DiagnosticErrorCodes errorCode)
        {
            // Any reported error marks this dialog's result as Cancel before a message is shown.
            Result = DialogResult.Cancel;
            string message = string.Empty;
            string title = string.Empty;
            bool showErrorMessage = true;
            // An error code not listed here leaves the title and message empty while
            // showErrorMessage stays true, so an error dialog with empty text still opens.
            switch (errorCode)
            {
                case (DiagnosticErrorCodes)ErrorCodes.BP74EApplyPackDataError:
                    title = Application.Current.Resources["OPERATION_FAILED"] as string;
                    message = Application.Current.Resources["UNKNOWN_ERROR_WHILE_APPLYING_PACK_DATA"] as string;
                    break;
                case (DiagnosticErrorCodes)ErrorCodes.BP74EInvalidPackDataFile:
                    title = Application.Current.Resources["INVALID_FILE_TITLE"] as string;
                    // The resource text is a format string whose placeholder receives the
                    // context's file name.
                    message = string.Format(Application.Current.Resources["INVALID_PACK_DATA_FILE"] as string,
                                                                    Data.FileName);
                    break;
                case (DiagnosticErrorCodes)ErrorCodes.BP74ENoDiskPermission:
                    title = Application.Current.Resources["OPERATION_FAILED"] as string;
                    message = Application.Current.Resources["NO_DISK_PERMISSION"] as string;
                    break;
                case (DiagnosticErrorCodes)ErrorCodes.CP558CFeatureStateChangeFailure:
                    // This case shows its own dialogs instead of the common error dialog below.
                    showErrorMessage = false;
                    ParametersOperationDialogContext dialogContext = new ParametersOperationDialogContext(parametersFailedToWriteHeader: Application.Current.Resources["PARAMETER_WRITE_FAILED_ERROR_TITLE"].ToString(), parametersFailedToWrite: ParametersFailedToWrite as ObservableDictionary<string, object>, parametersFailedFooter: Application.Current.Resources["FAILED_TO_WRITE_PARAMETERS_DIALOG_INSTRUCTION"].ToString(), messageType: MessageType.Error);
                    dialogContext.ErrorCode = (int)errorCode;
                    dialogContext.DialogTitle = Application.Current.Resources["PARAMETER_WRITE_FAILED_TITLE"].ToString();
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    // ShowDialog blocks until the failure list is closed, so the success list, if
                    // any, appears only afterwards.
                    dialogService.CreateDialog(dialogContext).ShowDialog();
                    // Example: 3 failed and 2 written gives two dialogs in turn, while 3 failed
                    // and 0 written gives only the failure dialog.
                    if (0 < Data.ParametersWrittenSuccessfully.Count)
                    {
                        ParametersOperationDialogContext succeadedDialogContext = new ParametersOperationDialogContext(parametersOperationSuccessHeader: Application.Current.Resources["BP74E_BELOW_PARAMS_WRITE_SUCCESS"].ToString(), operationResultSuccessParameters: Data.ParametersWrittenSuccessfully as ObservableDictionary<string, object>);
                        succeadedDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_WRITE_SUCCESS_TITLE"].ToString();
                        dialogService = new ZenvivanDialogService();
                        dialogService.CreateDialog(succeadedDialogContext).ShowDialog();
                    }
                    break;
            }
            if (showErrorMessage)
            {
                // The common error dialog offers a single close option, with its positive button
                // relabelled from a resource, and carries the error code.
                ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(message, MessageType.Error, ResultSelectionOptions.CloseModal, DialogResult.Positive);
                dialogContext.OverrideButtonDisplayText(DialogResult.Positive, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)errorCode;
                dialogContext.DialogTitle = title;
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                dialogService.CreateDialog(dialogContext).ShowDialog();
            }
        }
        #endregion
    }
}
