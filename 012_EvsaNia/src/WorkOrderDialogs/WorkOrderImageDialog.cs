/*
 * Drives a progress dialog for creating a work order image. The constructor asks the
 * WorkorderService to prepare creation and keeps the returned total, against which each
 * ImageCreationStatus report is scaled into a 0 to 100 Progress. Reaching 100 detaches the
 * handler, resets Progress and closes with OK, while cancelling before then needs a confirmation.
 * Errors in the progress setter, title lookup or status handler are logged and also close the
 * dialog with OK.
 */
using System;
using System.Windows;
using System.Windows.Input;
using EvsaNia.ViewModels;
using Applications.Core;

namespace WorkOrderDialogs
{
    class WorkOrderImageDialog : ZenvivanDialogContextViewModel
    {
        private ICommand _okCommand;
        private ICommand _cancelCommand;
        WorkOrderDashboardViewModel _wkModel;
        EltaNia.Services.WorkorderService _workorderService;
        /// <summary>
        /// Denominator for the progress percentage, taken from PrepareForWOCreation in the
        /// constructor.
        /// </summary>
        double totalSum = 0;
        public WorkOrderImageDialog(WorkOrderDashboardViewModel wkModel, EltaNia.Services.WorkorderService workorderService) : base(string.Empty)
        {
            _wkModel = wkModel;
            _workorderService = workorderService;
            totalSum = _workorderService.PrepareForWOCreation();
        }

        public ICommand OkCommand
        {
            get
            {
                return _okCommand;
            }
            private set
            {
                _okCommand = value;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            private set
            {
                _cancelCommand = value;
            }
        }

        WorkOrderDashboardViewModel workOrderModel
        {
            get
            {
                return _wkModel;

            }
            set
            {
                _wkModel = value;

            }
        }

        EltaNia.Services.WorkorderService workorderSrc
        {
            get
            {
                return _workorderService;

            }
            set
            {
                _workorderService = value;

            }
        }

        private double _progress;
       
        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
               // A failure while storing or announcing the new value is logged and ends the dialog
               // with OK instead of propagating.
               try
                {
                    SetPropertyValue(ref _progress, value, "Progress");
                }
                catch (Exception exc)
                {
                    Common.MsgLogger.Instance.Log(exc);
                    Result = DialogResult.OK;
                }

            }
        }

        protected override bool OnCanExecute_CancelCommand(object parameter)
        {

            return base.OnCanExecute_CancelCommand(parameter);
        }

        protected override bool OnCanExecute_OKCommand(object parameter)
        {
            return base.OnCanExecute_OKCommand(parameter);
        }

        protected override void OnExecute_OKCommand(object parameter)
        {


            base.OnExecute_OKCommand(parameter);
        }

        protected override void OnExecute_CancelCommand(object parameter)
        {
            // Cancelling asks for confirmation only while work is unfinished; at 100 or above this
            // override does nothing.
            if (Progress < 100)
            {
                DecisionDialogViewModel decisionModel = new DecisionDialogViewModel("", DialogResult.NONE);
                ZenvivanDialogService serv = new ZenvivanDialogService();
                // Both resource keys must resolve, since ToString is called on each lookup.
                decisionModel.DialogTitle = Application.Current.Resources[$"VehicleFaultIndexStr_CancelTitle"].ToString();
                decisionModel.Message = Application.Current.Resources[$"VehicleFaultIndexStr_WaitCancelmessageStr"].ToString();
                var result = serv.CreateDialog(decisionModel).ShowDialog();
                // Any answer other than YES leaves the dialog open and progress untouched.
                if (result == DialogResult.YES)
                {
                    Result = DialogResult.CANCEL;
                    // After a confirmed cancel, the OK command runs with the same parameter if one
                    // is set, while Result already holds CANCEL.
                    if(OkCommand!=null)
                        OkCommand.Execute(parameter);
                }
            }
        }


        void SetTitle(string dialogTitle)
        {
            try
            {
                // A resource that is not a string leaves the title null.
                DialogTitle = Application.Current.Resources[dialogTitle] as string;
            }
            catch (Exception exc)
            {
                Common.MsgLogger.Instance.Log(exc);
                Result = DialogResult.OK;
            }
        }

        private void _workorderService_ImageCreationStatus(object sender, EltaNia.Services.ISCMImageCreationEventArgs e)
        {
            try
            {


                this.TryInvokeActiveDispatcher(() =>
                {
                    // The percentage is e.Progress against totalSum, the total the service
                    // gives for the image, rounded to a whole number. For example, 45 of 60 gives 75.
                    Progress = (int)Math.Round((((double)e.Progress) / totalSum) * 100);
                });

                                  

                // On completion the handler unsubscribes first, so further status events no longer
                // reach it, then resets Progress to 0 before closing with OK.
                if (_progress >= 100)
                {
                    workorderSrc.ImageCreationStatus -= _workorderService_ImageCreationStatus;
                    Progress = 0;
                    Result = DialogResult.OK;
                }
               
            }
            catch (Exception exc)
            {
                // Any failure in status handling, including the progress calculation, is logged
                // and closes the dialog with OK.
                Common.MsgLogger.Instance.Log(exc);
                Result = DialogResult.OK;
            }
        }

    }
}
