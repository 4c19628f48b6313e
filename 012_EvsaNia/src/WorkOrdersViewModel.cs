/*
 * Loads the work order dashboard when this feature tab becomes selected. Each selection change
 * resets the initialized flag and calls the base handler. On selection it then shows a progress
 * dialog through the dialog service, which comes from the service locator or is created in the
 * constructor. A background task fetches WorkOrderDashboardViewModel from the service locator,
 * calls Initialize on it and sets the dialog result in a finally block. Because the flag is
 * cleared first, every new selection loads and initializes the dashboard again.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaNia
{
    public class WorkOrdersViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// Cleared at the start of every selection change, so it only marks that the current load
        /// has finished.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Accepts any registered IDialogService implementation and falls back to a new
        /// ZenvivanDialogService when none is registered.
        /// </summary>
        private IDialogService _dialogService;

        #region Properties
        private EvsaNia.ViewModels.WorkOrderDashboardViewModel workOrderDashboardViewModel;

        /// <summary>
        /// Assigned from the background task each time the tab is selected; it is null until the
        /// first load.
        /// </summary>
        public EvsaNia.ViewModels.WorkOrderDashboardViewModel WorkOrderDashboardViewModel
        {
            get { return workOrderDashboardViewModel; }
            set { SetPropertyValue<EvsaNia.ViewModels.WorkOrderDashboardViewModel>(ref workOrderDashboardViewModel, value); }
        }

      
        #endregion
        /// <summary>
        /// Separate from the base class's private field of the same name; used only in this class's
        /// log messages.
        /// </summary>
        private string _className = "WorkOrdersViewModel";

        public WorkOrdersViewModel() 
        {
            string methodName = "WorkOrdersViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName), LogLevel.Trace);
            IDialogService dialogService;
            if (ApplicationContext.ServiceLocator.TryGetInstance(out dialogService))
            {
                _dialogService = dialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }

         #region Event Overrides
        /// <summary>
        /// Reloads the dashboard on each selection; deselection only resets the flag and runs the
        /// base logic.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string methodName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var parameters = new List<Argument>()
                {
                    new Argument(){Name="currentIsSelectedValue", Value=currentIsSelectedValue, Type="bool"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, parameters), LogLevel.Trace);
            }

            try
            {
                #region invalidate previous initialization so that data can be refreshed on view load.
                // Reset before the base call so the load below always runs, even if the dashboard
                // was loaded on an earlier selection.
                _isInitialized = false;
                #endregion

                base.OnIsSelectedChanged(currentIsSelectedValue);

                ZenvivanDialogService dialogSev = new ZenvivanDialogService();
                if (currentIsSelectedValue)
                {
                    ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["READSCMDATA"].ToString(), MessageType.Alert, ResultSelectionOptions.OK, DialogResult.NA)
                    {
                        DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(),
                        ShowProgress = true, IsProgressIndeterminate = true
                    };

                    var dialog = _dialogService.CreateDialog(dialogContext);

                    // Exceptions thrown inside this task fault the task and are not caught by the
                    // outer catch, which only covers the synchronous setup.
                    Task.Run(async () =>
                   {
                       try
                       {
                           if (_isInitialized == false)
                           {
                               if (currentIsSelectedValue)
                               {
                                   // Fetched with an empty key; Initialize is only called when the
                                   // locator returns an instance.
                                   WorkOrderDashboardViewModel = ApplicationContext.ServiceLocator.GetInstance<WorkOrderDashboardViewModel>(string.Empty);
                                   if (workOrderDashboardViewModel != null)
                                   {
                                       workOrderDashboardViewModel.Initialize();
                                   }
                                  
                                    // Marked initialized even when the locator returned no
                                    // dashboard.
                                    _isInitialized = true;
                               }
                           }
                       }
                       finally
                       {
                           // The finally block makes the context receive an OK result whether
                           // Initialize succeeds or throws.
                           dialogContext.Result = DialogResult.OK;
                       }
                       await Task.Delay(10);
                       return true;
                   });
                   
                    // Shown on the calling thread after the task has started, so the load may
                    // finish before or while the dialog is displayed.
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Only errors from the synchronous part, such as a missing resource key, reach
                // this handler.
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }
        #endregion
    }
}
