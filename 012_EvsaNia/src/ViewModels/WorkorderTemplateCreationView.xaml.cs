/*
 * Runs the dialog in which the user fills in a new workorder template and confirms it. The
 * constructor labels the buttons, sets the title and a fixed window size, and takes its template
 * from the dashboard view model passed in. On OK, the template name is first checked against the
 * dashboard's existing templates, then the template's own validation is consulted. Only when both
 * pass does the dashboard create the template and the base OK handling run. Each failed check
 * shows a warning, records it with the activity logger and returns early.
 */
using Applications.Core;
using System;
using System.Windows;
using Common;
using Common.Models;
using System.Linq;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// WorkorderTemplateCreationDialogContext is the ViewModel for Workorder template creation view.
    /// </summary>
    public class WorkorderTemplateCreationDialogContext : ZenvivanDialogContextViewModel
    {
        private WorkOrderTemplate _workOrderImageTemplate;
        /// <summary>
        /// Gets or sets the WorkorderDashboardViewModel.
        /// </summary>
        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }

        /// <summary>
        /// Gets  or sets the Template.
        /// </summary>
        public WorkOrderTemplate WorkOrderImageTemplate
        {
            get { return _workOrderImageTemplate; }
            set { SetPropertyValue(ref _workOrderImageTemplate, value); }
        }

        private string _className = "WorkorderTemplateCreationDialogContext";
        /// <summary>
		/// Initializes a new instance of <see cref="WorkorderTemplateCreationDialogContext"/> type
		/// </summary>
		/// <param name="workorderDashboardVM">The instance of WorkorderDashboardViewModel on which to 
        /// perform the template creation.</param>
		public WorkorderTemplateCreationDialogContext(WorkOrderDashboardViewModel workorderDashboardVM = null)
            : base(string.Empty, MessageType.Default, ResultSelectionOptions.Cancel, DialogResult.Cancel)
        {
            ViewModelType = "WorkorderTemplateCreationDialogContext";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, ViewModelType, null, null, null), LogLevel.MINIMAL);
            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["CONFIRM"].ToString());
            OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["CANCEL"].ToString());
            _workorderDashboardViewModel = workorderDashboardVM;

            // The template is read from the dashboard here. OnExecute_OKCommand later calls
            // CreateTemplate on the dashboard with no arguments, and only after validating this
            // property.
            WorkOrderImageTemplate = workorderDashboardVM.WorkOrderImageTemplate;

            HasWindowChrome = false;

            SetDialogTitle("NEW_SCM_TEMPLATE");
            WindowSize = new Size(672, 480);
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
        /// Performs operations for the OK Clicked when user selects ok
        /// </summary>
        /// <param name="commandParameter"></param>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            try
            {
                 
                // Names are compared with the C# string ==, which is ordinal and case-sensitive.
                // An existing "Brake" blocks a new "Brake" but not "brake" or "Brake ".
                if (_workorderDashboardViewModel.WorkOrdersTemplates.Any(wo => wo.TName == WorkOrderImageTemplate.TName))
                {
                    // The template name fills the {0} placeholder of the localized message, if the
                    // message has one.
                    string errorMsg = string.Format(Application.Current.Resources["TEMPLATE_ALREADY_EXIST"].ToString(), WorkOrderImageTemplate.TName);
                    var msgVm = new ZenvivanDialogContextViewModel(errorMsg, MessageType.Warning, ResultSelectionOptions.Ok, DialogResult.OK);
                    msgVm.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    // The enum value is logged as its integer, formatted through string.Format,
                    // alongside the message text.
                    msgVm.ErrorCode = (int)WorkorderErrorCodes.TEMPLATE_ALREADY_EXIST;
                    msgVm.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                    //Log the error
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Workorder", errorMsg, string.Format("{0}", msgVm.ErrorCode));

                    var dlgService = new ZenvivanDialogService();
                    var createDlg = dlgService.CreateDialog(msgVm);
                    // The warning's result is not used. The method returns, so the base OK
                    // handling is skipped for this click.
                    var result = createDlg.ShowDialog();
                    return;
                }
                // This runs only after the name check passes, and it decides from the template's
                // HasError flag.
                if (CanProceedWithTemplateCreation())
                {
                    _workorderDashboardViewModel.CreateTemplate();
                }
                else
                {
                    string errorMsg = Application.Current.Resources["TEMPLATE_REQUIRED_DETAILS_MISSING_ERROR"].ToString();
                    var msgVm = new ZenvivanDialogContextViewModel(errorMsg, MessageType.Warning, ResultSelectionOptions.Ok, DialogResult.OK);
                    msgVm.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    msgVm.ErrorCode = (int)WorkorderErrorCodes.TEMPLATE_REQUIRED_DETAILS_MISSING_ERROR;
                    msgVm.DialogTitle = Application.Current.Resources["MISSING_DETAILS"].ToString();

                    //Log the error
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Workorder", errorMsg, string.Format("{0}", msgVm.ErrorCode));
                    
                    var dlgService = new ZenvivanDialogService();
                    var createDlg=dlgService.CreateDialog(msgVm);
                    var result = createDlg.ShowDialog();
                    return;
                }
                // This is reached only after CreateTemplate returns without throwing.
                base.OnExecute_OKCommand(commandParameter);
            }
            catch (Exception ex)
            {

                // Exceptions from either check, from the warning dialogs or from CreateTemplate
                // end here and set Result to OK.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "OnExecute_OKCommand", null, null, ex), LogLevel.ERROR);
                Result = DialogResult.OK;
            }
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
                // The as-cast gives null for a non-string resource. Unlike the progress dialog, a
                // failure here is only logged and Result is left alone.
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "SetDialogTitle", null, null, ex), LogLevel.ERROR);
            }
        }      
        
        /// <summary>
        /// Gets whether it is ok to proceed with template creation by validating the data in view model.
        /// </summary>
        /// <returns>true if you can proceed with template creation</returns>
        private bool CanProceedWithTemplateCreation()
        {
            //Utilising the error checks implemented for each property in the WorkOrderImageTemplate class [IDataErrorInfo]
            if (WorkOrderImageTemplate.HasError)
            {
                // HasError reflects the template's per-property error checks. Any error blocks
                // creation and leads to the missing-details warning.
                return false;
            }
            

            return true;
        }
    }
}
