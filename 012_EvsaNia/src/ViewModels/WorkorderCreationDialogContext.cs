/*
 * Runs the confirmation dialog for creating a work order from the dashboard's current work order
 * and image. On confirm, the image's validation state is checked first. If the image has errors,
 * an activity log entry is written and an error dialog is shown, and the result is left unchanged.
 * Otherwise a progress dialog is built and handed to the dashboard's CreateWorkOrder, the result
 * is set to OK, and the progress dialog is shown modally, followed by a message if creation was
 * cancelled. The dialog also listens for connection changes and runs its cancel handling on any
 * status other than Connected.
 */
using EltaNia.Services;
using Applications.Core;
using Common;
using Common.Interfaces;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    internal class WorkorderCreationDialogContext : ZenvivanDialogContextViewModel
    {


        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }
        private WorkOrderImage _workOrderImage;
        /// <summary>
        /// Taken from the dashboard at construction. CanProceedWithWorkorderCreation casts it to
        /// ObservableObject to read its error state.
        /// </summary>
        public WorkOrderImage WorkOrderImage
        {
            get { return _workOrderImage; }
            set { SetPropertyValue(ref _workOrderImage, value); }
        }

        private WorkorderService _workorderService;
        private WorkOrder _workOrder;
        public WorkOrder WorkOrder
        {
            get { return _workOrder; }
            set { SetPropertyValue(ref _workOrder, value); }

        }

        /// <summary>
        /// Used only for the error dialog in the OK handler's catch block. The other dialogs in
        /// this class are shown through new service instances.
        /// </summary>
        private ZenvivanDialogService _dialogService;

        #region Private Members
        private string _className = "WorkorderCreationDialogContext";

        /// <summary>
        /// Stays null when no IConnectionViewModel is registered, in which case connection changes
        /// never close this dialog.
        /// </summary>
        private readonly IConnectionViewModel _connectionViewModel;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public WorkorderCreationDialogContext(
            ViewModel WorkorderDashboardVM = null,
            WorkorderService workorderService = null)
            : base(string.Empty,
                  MessageType.None,
                  ResultSelectionOptions.OKCancel,
                  DialogResult.Cancel)
        {
            // Uses the registered dialog service only when it is a ZenvivanDialogService.
            // Otherwise it falls back to a new instance, so _dialogService is never null.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService, string.Empty))
            {
                if (dialogService is ZenvivanDialogService as_object)
                {
                    _dialogService = as_object;
                }
                else
                {
                    _dialogService = new ZenvivanDialogService();
                }
            }
            else
            {
                _dialogService = new ZenvivanDialogService();

            }

            ViewModelType = "WorkorderCreationDialogContext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 LogLevel.Verbose,
                 "Entered ",
                 _className,
                 ViewModelType),
                 LogLevel.Verbose);

            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["CONFIRM"].ToString());
            OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["CANCEL"].ToString());
            // Direct cast: another ViewModel type throws InvalidCastException, and a null argument
            // gives null, so the next line throws.
            _workorderDashboardViewModel = (WorkOrderDashboardViewModel)WorkorderDashboardVM;

            WorkOrderImage = _workorderDashboardViewModel.WorkOrderImage;
            WorkOrder = _workorderDashboardViewModel.WorkOrder;
            _workorderService = workorderService;

            HasWindowChrome = false;
            SetDialogTitle("NEW_WO");
            WindowSize = new Size(672, 480);

            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectionViewModel, string.Empty))
            {
                _connectionViewModel = connectionViewModel;
                // Subscribing here means a disconnect while the dialog is open reaches the cancel
                // handling below.
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }



            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                ViewModelType),
                LogLevel.Verbose);
        }

        /// <summary>
        /// Any status other than Connected runs the cancel handler, with the event sender as the
        /// command parameter. Connected does nothing.
        /// </summary>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            switch (e.CurrentStatus)
            {
                case ConnectionStatus.Connected:

                    break;
                default:
                    OnExecute_CancelCommand(sender);
                    break;
            }
        }
        #endregion

        #region Commands

        protected override bool OnCanExecute_CancelCommand(object commandParameter)
        {

            return base.OnCanExecute_CancelCommand(commandParameter);
        }

        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {

            return base.OnCanExecute_OKCommand(commandParameter);
        }

        /// <summary>
        /// The progress dialog is created before validation so that it can be handed to
        /// CreateWorkOrder; on a validation failure it is never shown. Result becomes OK only after
        /// CreateWorkOrder returns without throwing. An exception anywhere in this sequence
        /// produces an unknown-error dialog, an activity log entry and an error log line.
        /// </summary>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            const string functionName = "OnExecute_OKCommand";

            if (MsgLogger.Instance.CanLogMsg())
            {
                var arguments = new List<Argument> { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                functionName,
                arguments),
                LogLevel.Verbose);
            }

            try
            {
                var dialogService = new ZenvivanDialogService();

                // The progress context is given the dashboard's CancelCommand together with the
                // dashboard and the service.
                var progressDlgContext = new WorkorderProgressDialogContext(_workorderDashboardViewModel, _workorderService, _workorderDashboardViewModel.CancelCommand);

                var progressDlg = dialogService.CreateDialog(progressDlgContext);
                if (CanProceedWithWorkorderCreation())
                {
                    // CreateWorkOrder receives the progress dialog and is called before that
                    // dialog is shown.
                    _workorderDashboardViewModel.CreateWorkOrder(progressDlg);
                }
                else
                {
                    var warningMsg = Application.Current.Resources["WORKORDER_REQUIRED_DETAILS_MISSING_ERROR"].ToString();
                    var missingDetailsDialogContext = new ZenvivanDialogContextViewModel(message: warningMsg,
                                 messageType: MessageType.Error,
                                 options: ResultSelectionOptions.OK,
                                 defaultResult: DialogResult.OK)
                    {
                        ErrorCode = (int)WorkorderErrorCodes.WORKORDER_REQUIRED_DETAILS_MISSING_ERROR,
                        DialogTitle = Application.Current.Resources["MISSING_DETAILS"].ToString()
                    };
                    missingDetailsDialogContext.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                    var aLogger = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty);
                    // Records the warning with the error code converted from the enum to int and
                    // formatted as text.
                    aLogger.Log("Workorder", warningMsg, $"{missingDetailsDialogContext.ErrorCode}");

                    var dlgService = new ZenvivanDialogService();
                    dlgService.CreateDialog(missingDetailsDialogContext).ShowDialog();
                    // Returns without setting Result, so the creation dialog keeps its Cancel
                    // default and the exit log line at the end is skipped.
                    return;
                }

                // Set before ShowDialog, so the result is OK even if the creation is then
                // cancelled in the progress dialog.
                Result = DialogResult.OK;

                progressDlg.ShowDialog();

                // Checked only after the modal progress dialog closes. The message names the work
                // order, and the name is blank when the dashboard has no work order, because the
                // null-conditional gives null, which concatenates as empty.
                if (progressDlgContext.IsWorkorderOrImageCanceled)
                {
                    var src = new InformationDialogViewModel("", MessageType.None, DialogResult.None);
                    var dialogService2 = new ZenvivanDialogService();
                    src.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                    src.Message = Application.Current.Resources["WORK_ORDER"].ToString() + " " + _workorderDashboardViewModel.WorkOrder?.WOName + " " + Application.Current.Resources["CREATION_CANCELLED"].ToString();
                    dialogService2.CreateDialog(src).ShowDialog();
                }

            }
            catch (Exception ex)
            {
                var message = Application.Current.Resources["UNKNOWN_ERROR_IN_CREATING_WORKORDER"].ToString();
                var src = new ZenvivanDialogContextViewModel(message: message,
                                                        messageType: MessageType.Error,
                                                        options: ResultSelectionOptions.OK,
                                                        defaultResult: DialogResult.OK)
                {
                    ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CREATING_WORKORDER,
                    DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString()
                };
                src.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                var aLogger2 = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty);
                aLogger2.Log("Workorder", message, $"{src.ErrorCode}");

                // Uses the dialog service chosen in the constructor rather than a new instance.
                _dialogService.CreateDialog(src).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    functionName,
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                functionName),
                LogLevel.Verbose);
        }
        #endregion

        #region Private  Methods

        /// <summary>
        /// A key whose value is not a string gives a null title. Lookup exceptions are logged, not
        /// thrown.
        /// </summary>
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    nameof(SetDialogTitle),
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }
        }

        /// <summary>
        /// Allows creation only when the image reports no validation errors. An image that is not
        /// an ObservableObject makes the cast throw, and a null image passes the cast and then
        /// throws on HasError. Both cases end in the OK handler's unknown-error dialog.
        /// </summary>
        private bool CanProceedWithWorkorderCreation()
        {
            var observableObject = (ObservableObject)WorkOrderImage;
            if (observableObject.HasError)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
