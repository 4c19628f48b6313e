/*
 * Shows a cancellable progress dialog for workorder image creation, driven by the WorkorderService
 * passed in. The constructor subscribes to the service's ImageCreationStatus event and takes the
 * total from PrepareForWOCreation. Each event then turns the reported count into a whole
 * percentage in Progress. On reaching 100 the handler unsubscribes, resets Progress to 0 and sets
 * Result to OK. While Progress is below 100, Cancel asks the user to confirm; on Yes it marks the
 * dialog canceled and runs the cancel command supplied by the caller. Exceptions in these steps
 * are logged and end with Result set to OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Applications.Core;
using EltaNia.Services;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// WorkorderProgressDialogContext is the view-model for Workorder progress view.
    /// </summary>
    internal class WorkorderProgressDialogContext : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Holds the total from PrepareForWOCreation, used as the divisor when turning event
        /// progress into a percentage.
        /// </summary>
        private double _maxValue;
        private double _progress;

        /// <summary>
        /// Gets the command used to cancel the workorder or image creation.
        /// </summary>
        public ICommand CancelWorkorderOrImageCreationCommand { get; private set; }
	    public ICommand CancelImageCreationCommand { get; private set; }
        /// <summary>
        /// Becomes true only after the user answers Yes to the cancel confirmation.
        /// </summary>
        public bool IsWorkorderOrImageCanceled { get; private set; }

        /// <summary>
        /// Gets or sets the WorkorderDashboardViewModel.
        /// </summary>
        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }

        /// <summary>
        /// Gets or sets the WorkorderDashboardService.
        /// </summary>
        private WorkorderService _workorderService { get; set; }

        /// <summary>
        /// An exception raised while storing or notifying the value is logged and sets Result to OK
        /// instead of propagating.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                try
                {
                    SetPropertyValue(ref _progress, value, true, "Progress");
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "Progress", null, null, ex), LogLevel.ERROR);
                    Result = DialogResult.OK;
                }
            }
        }

        private string _className = "WorkorderProgressDialogContext";

        /// <summary>
		/// Initializes a new instance of <see cref="WorkorderProgressDialogContext"/> type
		/// </summary>
		/// <param name="workorderDashboardVM">The instance of WorkorderDashboardViewModel on which to 
        /// perform the workorder or image creation.</param>
		/// <param name="cancelCommand">The command to use for canceling the dialog.</param>
		public WorkorderProgressDialogContext(WorkOrderDashboardViewModel workorderDashboardVM = null, WorkorderService workorderService = null, ICommand cancelCommand = null)
            : base(string.Empty, MessageType.Default, ResultSelectionOptions.Cancel, DialogResult.Cancel)
        {
            // Any exception here, including one from the service calls, is logged and sets Result
            // to OK instead of leaving the constructor.
            try
            {
                ViewModelType = "WorkorderProgressDialogContext";
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, ViewModelType, null, null, null), LogLevel.MINIMAL);
                OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["CANCEL"].ToString());
                // With OK hidden, Cancel is the user's only button. OK results come only from the
                // code paths that assign Result.
                OverrideButtonVisibility(DialogResult.OK, false);
                _workorderDashboardViewModel = workorderDashboardVM;
                _workorderService = workorderService;
                // The handler removes this subscription itself once progress reaches 100.
                _workorderService.ImageCreationStatus += WorkorderService_ImageCreationStatus;
                _maxValue = _workorderService.PrepareForWOCreation();
                CancelWorkorderOrImageCreationCommand = cancelCommand;              
                SetDialogTitle("WO_IMAGE_CREATION");
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, ViewModelType, null, null, ex), LogLevel.ERROR);
                Result = DialogResult.OK;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.MINIMAL);
        }

        protected override bool OnCanExecute_CancelCommand(object commandParameter)
        {
            return base.OnCanExecute_CancelCommand(commandParameter);
        }

        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return base.OnCanExecute_OKCommand(commandParameter);
        }

        /// <summary>
        /// Performs operations for the command when user confirms the changes
        /// </summary>
        /// <param name="commandParameter"></param>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            base.OnExecute_OKCommand(commandParameter);
        }

        /// <summary>
        /// Performs operations for the command when user cancels
        /// </summary>
        /// <param name="commandParameter"></param>
        protected override void OnExecute_CancelCommand(object commandParameter)
        {
            string methodName = "OnExecute_CancelCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                var arguments = new List<Argument>() { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, arguments, null, null), LogLevel.MINIMAL);
            }

            // After completion the handler has reset Progress to 0, so a later Cancel press would
            // reach this confirmation again. At 100 or more, pressing Cancel does nothing.
            if (Progress < 100)
            {
                // Any answer other than Yes leaves Result and IsWorkorderOrImageCanceled
                // unchanged.
                var msgVm = new DecisionDialogViewModel("", DialogResult.None);
                var dlgService = new ZenvivanDialogService();
                msgVm.DialogTitle = Application.Current.Resources["CONFIRM_CANCEL"].ToString();
                msgVm.Message = Application.Current.Resources["CONFIRM_CANCEL_IMAGE_CREATION"].ToString();
                if (dlgService.CreateDialog(msgVm).ShowDialog() == DialogResult.Yes)
                {
                    IsWorkorderOrImageCanceled = true;
                    // Result is assigned before the cancel command runs, so the outcome is already
                    // Cancel when that command executes.
                    Result = DialogResult.Cancel;
                    
                    //Call the cancellation
                    if (CancelWorkorderOrImageCreationCommand != null)
                        CancelWorkorderOrImageCreationCommand.Execute(commandParameter);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);
        }

        /// <summary>
        /// Sets the window title from the specified resource.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// 
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                // A resource value that is not a string gives a null title through the as-cast. A
                // lookup exception is logged and sets Result to OK.
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "SetDialogTitle", null, null, ex), LogLevel.ERROR);
                Result = DialogResult.OK;
            }
        }

        /// <summary>
        /// For example, e.Progress 45 with _maxValue 60 gives 45 / 60 * 100 = 75. A value of 59.7
        /// gives 99.5, which Math.Round rounds to even, giving 100, so that event counts as
        /// completion.
        /// </summary>
        private void WorkorderService_ImageCreationStatus(object sender, ISCMImageCreationEventArgs e)
        {
            try
            {
                //UI related updates that needs to occur on active window wil be invoked on dispatcher.

                TryInvokeActiveDispatcher(() => { Progress = (int)Math.Round((e.Progress / _maxValue) * 100d); }); 

                // This checks the backing field, so completion is seen once the dispatcher update
                // has stored 100 or more.
                if (_progress >= 100)
                {
                    _workorderService.ImageCreationStatus -= WorkorderService_ImageCreationStatus;
                    // Progress returns to 0 before Result is set to OK. The subscription is
                    // already removed, so no later event from the service reaches this handler.
                    Progress = 0;
                    Result = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "WorkorderService_ImageCreationStatus", null, null, ex), LogLevel.ERROR);
                Result = DialogResult.OK;
            }
        }
    }
}
