/*
 * View model for the confirm/cancel dialog that creates a work order image. The constructor copies
 * the image and the selected work order from the dashboard view model. It also sets the title,
 * size and button texts, and subscribes to connection changes so that losing the connection
 * cancels the dialog. On confirm, OnExecute_OKCommand rejects a name already in the dashboard's
 * WorkOrdersImages, then checks the image's HasError flag, then asks the dashboard to create the
 * image using a progress dialog, which it shows modally. A cancellation notice follows if the
 * progress context reports one. Every failure path shows an alert dialog and writes the error code
 * to the activity logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Applications.Core;
using EltaNia.Services;
using Common;
using Common.Models;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Class for create Work order image creation context dialog
    /// </summary>
    public class WorkorderImageCreationDialogContext : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Backing field for WorkOrderImage. At construction it is the same reference the dashboard
        /// exposes as WorkOrderImage.
        /// </summary>
        private WorkOrderImage _workorderImage;
        /// <summary>
        /// Handed on to the progress dialog context. It may be null because the constructor
        /// parameter defaults to null.
        /// </summary>
        private WorkorderService _workorderService;
        private WorkOrder _selectedWorkOrder;
        /// <summary>
        /// Set only when the service locator supplies an IConnectionViewModel; otherwise it stays
        /// null and no handler is attached.
        /// </summary>
        private readonly IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Holds the display text produced by the WOImageStatus setter, not the raw ImageStatus
        /// value.
        /// </summary>
        private string _workorderImageStatus;

        /// <summary>
        /// The typed dashboard that all OK-command checks and the image creation call go through.
        /// </summary>
        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }
        private string _className = "WorkorderImageCreationDialogContext";
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkorderImageCreationDialogContext" /> class.
        /// </summary>
        /// <param name="workOrderDashboardVM">Work order dashboard view model object</param>
        /// <param name="workorderService">The work order service object</param> 
        public WorkorderImageCreationDialogContext(ViewModel workOrderDashboardVM = null, WorkorderService workorderService = null)
            : base(string.Empty, MessageType.Query, ResultSelectionOptions.OKOrCancel, DialogResult.Cancel)
        {
            // Also used as the member label in the constructor's entry and exit log lines.
            ViewModelType = "WorkorderImageCreationDialogContext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Entered ", _className, ViewModelType, null, null, null), LogLevel.VerboseLevel);

            //Override the display text for OK button;
            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["CONFIRM"].ToString());

            //Override the display text for CANCEL button;
            OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["CANCEL"].ToString());

            // The parameter is optional, but this cast throws InvalidCastException for any other
            // type. A null value gets through the cast and then fails on the next property read.
            _workorderDashboardViewModel = (WorkOrderDashboardViewModel)workOrderDashboardVM;
            // Going through the property setter also fills WOImageStatus from the image's
            // ImageStatus.
            WorkOrderImage = _workorderDashboardViewModel.WorkOrderImage;
            SelectedWorkOrder = _workorderDashboardViewModel.SelectedWorkOrder;
            _workorderService = workorderService;
            HasWindowChrome = false;
            // "NEW_SCM_IMAGE" is the same resource key the template selector maps to
            // NewSCMImageTemplate.
            SetDialogTitle("NEW_SCM_IMAGE");
            WindowSize = new Size(672, 480);
            // Subscribing here lets ConnectionViewModel_ConnectionChanged cancel this dialog when
            // the connection drops.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out var connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.VerboseLevel);
        }

        /// <summary>
        /// Gets or sets the work order image
        /// </summary>
        public WorkOrderImage WorkOrderImage
        {
            get => _workorderImage;
            set
            {
                // The image is stored first so that the status line below reads the new value.
                SetPropertyValue(ref _workorderImage, value, notifyOnPropertyChange: true);
                // A null image passes null to WOImageStatus, which stores null because null
                // matches neither known status.
                WOImageStatus = _workorderImage?.ImageStatus;
            }
        }

        /// <summary>
        /// Gets or sets the work order image status
        /// </summary>
        public string WOImageStatus
        {
            get => _workorderImageStatus;
            set
            {
                string imageStatus; // Variable to store the computed value
                // string.Equals is ordinal and case-sensitive. "Active" becomes the ACTIVE
                // resource text, but "active" is stored unchanged.
                if (string.Equals(value, "Active"))
                {
                    imageStatus = Application.Current.Resources["ACTIVE"].ToString();
                }
                else if (string.Equals(value, "Inactive"))
                {
                    imageStatus = Application.Current.Resources["INACTIVE"].ToString();
                }
                else
                {
                    imageStatus = value;
                }

                // What is stored and notified is the localized text, so reading WOImageStatus back
                // never returns the raw "Active" or "Inactive".
                SetPropertyValue(ref _workorderImageStatus, imageStatus, notifyOnPropertyChange: true);
            }
        }

        /// <summary>
        /// Gets or sets the selected work order
        /// </summary>
        public WorkOrder SelectedWorkOrder
        {
            get => _selectedWorkOrder;
            set
            {
                // notifyOnPropertyChange is not passed here, so whatever default the base
                // SetPropertyValue has applies.
                SetPropertyValue(ref _selectedWorkOrder, value);
            }
        }

        /// <summary>
        /// Cancel work order
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">ConnectionStatusChangedEventArgs</param>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // Any status other than Connected triggers the cancel, not only a full disconnect.
            if (e.CurrentStatus != ConnectionStatus.Connected)
            {
                // The event sender is passed on as the command parameter.
                OnExecute_CancelCommand(sender);
            }
        }

        /// <summary>
        /// Does this command have the ability to execute Cancel Command call
        /// </summary>
        /// <param name="commandParameter">not important</param>
        /// <returns>the result of the base class</returns>
        protected override bool OnCanExecute_CancelCommand(object commandParameter)
        {
            return base.OnCanExecute_CancelCommand(commandParameter);
        }

        /// <summary>
        /// Does this command have the ability to execute OK Command call
        /// </summary>
        /// <param name="commandParameter">not important</param>
        /// <returns>the result of the base class</returns>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return base.OnCanExecute_OKCommand(commandParameter);
        }

        /// <summary>
        /// Called when [execute ok command].
        /// </summary>
        /// <param name="commandParameter">The command parameter.</param>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            const string membername = "OnExecute_OKCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VerboseLevel))
            {
                var args = new List<Argument>
                {
                    new Argument
                    {
                        Name = "commandParameter",
                        Value = commandParameter,
                        Type = "object",
                    },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Entered ", _className, membername, args, null, null), LogLevel.VerboseLevel);
            }

            try
            {
                // The comparison is case-insensitive, so "Img1" and "IMG1" count as duplicates. It
                // reads the name from the dashboard's WorkOrderImage rather than this dialog's
                // field. A null WorkOrdersImages throws here and lands in the catch below.
                if (_workorderDashboardViewModel.WorkOrdersImages.Any(i => string.Equals(i.IName, _workorderDashboardViewModel.WorkOrderImage.IName, StringComparison.OrdinalIgnoreCase)))
                {
                    // The resource string is used as a format pattern, and the image name fills
                    // its placeholder.
                    var message = string.Format(Application.Current.Resources["IMAGE_NAME_ALREADY_EXIST"].ToString(), WorkOrderImage.IName);

                    ZenvivanDialogContextViewModel imgErrorDialog = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.Ok, DialogResult.OK);
                    //Override the display text for OK button;
                    imgErrorDialog.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    // The enum code is stored as an int and also written as text to the activity
                    // log below.
                    imgErrorDialog.ErrorCode = (int)WorkorderErrorCodes.IMAGE_NAME_ALREADY_EXIST;
                    imgErrorDialog.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                    // The activity log entry uses category "Workorder", the shown message and the
                    // numeric code.
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Workorder", message, $"{imgErrorDialog.ErrorCode}");
                    ZenvivanDialogService WorkOrderDialogService = new ZenvivanDialogService();
                    // The alert is modal. The return that follows leaves before Result is set to
                    // OK and skips the exit log line.
                    WorkOrderDialogService.CreateDialog(imgErrorDialog).ShowDialog();
                    return;

                }

                // The progress dialog is built before validation because CreateImage needs it. It
                // is therefore built even when validation fails and it is never shown.
                ZenvivanDialogService WorkOrderDialogService1 = new ZenvivanDialogService();
                var workorderProgressDialogContext = new WorkorderProgressDialogContext(_workorderDashboardViewModel, _workorderService, _workorderDashboardViewModel.CancelImageCommand);
                var workorderProgressDialog = WorkOrderDialogService1.CreateDialog(workorderProgressDialogContext);
                // Validation runs only after the duplicate-name check has passed.
                if (CanProceedWithImageCreation())
                {
                    // Creating Order image 
                    _workorderDashboardViewModel.CreateImage(workorderProgressDialog);
                }
                else
                {
                    // Reached when the image's HasError flag is set. Nothing is created and the
                    // alert explains that details are missing.
                    var message = Application.Current.Resources["IMAGE_REQUIRED_DETAILS_MISSING_ERROR"].ToString();

                    ZenvivanDialogContextViewModel imgErrorDialog = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.Ok, DialogResult.OK);
                    //Override the display text for OK button;
                    imgErrorDialog.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    imgErrorDialog.ErrorCode = (int)WorkorderErrorCodes.IMAGE_REQUIRED_DETAILS_MISSING_ERROR;
                    imgErrorDialog.DialogTitle = Application.Current.Resources["MISSING_DETAILS"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Workorder", message, $"{imgErrorDialog.ErrorCode}");
                    ZenvivanDialogService WorkOrderDialogService = new ZenvivanDialogService();
                    WorkOrderDialogService.CreateDialog(imgErrorDialog).ShowDialog();
                    return;
                }

                // Result is set to OK before the progress dialog opens, so a cancelled creation
                // still leaves this dialog's result as OK.
                Result = DialogResult.OK;
                // This call blocks until the progress dialog closes, so the flag read next
                // reflects the finished or cancelled run.
                workorderProgressDialog.ShowDialog();

                // Only a cancellation raises the extra notice. A successful creation shows nothing
                // further from here.
                if (workorderProgressDialogContext.IsWorkorderOrImageCanceled)
                {
                    InformationDialogViewModel _dialogViewModel = new InformationDialogViewModel("");
                    ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                    _dialogViewModel.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                    // Three resource texts and the image name are joined with single spaces.
                    _dialogViewModel.Message = Application.Current.Resources["IMAGE"].ToString() + " " + _workorderImage.IName + " " + Application.Current.Resources["CREATION_CANCELLED"].ToString();
                    _dialogService.CreateDialog(_dialogViewModel).ShowDialog();
                }
            }
            catch (Exception exception)
            {
                // Any exception from the checks, CreateImage or the dialogs ends up here and is
                // logged at error level.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ErrorLevel, "Exception occurred ", _className, membername, null, null, exception), LogLevel.ErrorLevel);
                var message = Application.Current.Resources["UNKNOWN_ERROR_IN_CREATING_IMAGE"].ToString();

                ZenvivanDialogContextViewModel imgErrorDialog = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.Ok, DialogResult.OK);
                //Override the display text for OK button;
                imgErrorDialog.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                imgErrorDialog.ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CREATING_IMAGE;
                imgErrorDialog.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Workorder", message, $"{imgErrorDialog.ErrorCode}");
                ZenvivanDialogService WorkOrderDialogService = new ZenvivanDialogService();
                WorkOrderDialogService.CreateDialog(imgErrorDialog).ShowDialog();
                // After the alert, the base OK handling runs; the success path never calls it.
                base.OnExecute_OKCommand(commandParameter);
            }
            // Only runs on the success path or after the catch; both early returns skip it.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, null, null), LogLevel.VerboseLevel);
        }

        /// <summary>
        /// Sets the title of the dialog.
        /// </summary>
        /// <param name="resourceName"></param>
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                // `as string` gives a null title when the key is missing or holds a non-string.
                // Exceptions are logged and not rethrown.
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ErrorLevel, "Exception occurred ", _className, "SetDialogTitle", null, null, exception), LogLevel.ErrorLevel);
            }
        }

        /// <summary>
        /// Validates work order image of all the properties
        /// </summary>
        /// <returns> true, if all the properties are valid</returns>
        private bool CanProceedWithImageCreation()
        {
            // The outcome rests entirely on the image's HasError flag. A null image throws here,
            // and the exception is caught in OnExecute_OKCommand.
            if (WorkOrderImage.HasError)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
