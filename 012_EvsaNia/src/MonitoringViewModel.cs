/*
 * Backs a monitoring tab whose child view models are built lazily the first time the tab is
 * selected. On each selection change, a progress dialog from the dialog service is shown while a
 * pool-thread task does the work. On first selection that task creates and registers the grid and
 * logging view models through the dispatcher; on every change it forwards the selection state to
 * the logging view model and then sets the dialog result. Leaving the tab while the logging view
 * model's stop button is visible asks the user to confirm. Confirming stops monitoring before the
 * switch is allowed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Applications.Core;
using Common;
using Common.Models;
using EvsaNia.ViewModels;

namespace EvsaNia
{
    public class MonitoringViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// Set after the first selection requests creation of the child view models, so later
        /// selections only forward IsSelected instead of creating and registering new instances.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used both for the progress dialog during selection changes and for the confirmation
        /// prompt shown when leaving the tab.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Stays null until the first time the tab is selected.
        /// </summary>
        private EvsaNia.ViewModels.DataMonitorLoggingViewModel dataMonitorLoggingViewModel = null;

        /// <summary>
        /// Exposes the logging view model created on first selection, which is also registered with
        /// the service locator.
        /// </summary>
        public EvsaNia.ViewModels.DataMonitorLoggingViewModel DataMonitorLoggingViewModel
        {
            get
            {
                return this.dataMonitorLoggingViewModel;
            }

            set
            {
                this.SetPropertyValue(ref this.dataMonitorLoggingViewModel, value, true, nameof(this.DataMonitorLoggingViewModel));
            }
        }
        private string _className = "MonitoringViewModel";

        public MonitoringViewModel() : base()
        {
            string _functionName = "MonitoringViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, _functionName));
            // A dialog service registered with the service locator takes precedence, and a local
            // ZenvivanDialogService is used only when none is registered.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out var _dialogService, ""))
            {
                this._dialogService = _dialogService;
            }
            else
            {
                this._dialogService = new ZenvivanDialogService();
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName));
        }

        /// <summary>
        /// Runs the base handling, builds a progress dialog, starts the work on a pool-thread task
        /// and then calls ShowDialog, so the work and the dialog run together. Exceptions while
        /// preparing or showing the dialog are logged, not rethrown. The task is not awaited, so
        /// exceptions thrown inside it do not reach this catch.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string _functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> _ArgumentList = new List<Argument>()
                    { new Argument(){ Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, _functionName, _ArgumentList));
            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                var dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["READSCMDATA"].ToString())
                { ShowProgress = true, IsProgressIndeterminate = true };
                var dialog = this._dialogService.CreateDialog(dialogContext);

                Task.Run(async () =>
                {
                    try
                    {
                        if (currentIsSelectedValue)
                        {
                            // Only the first selection builds the child view models; for example,
                            // select, deselect, select creates them once and afterwards only
                            // toggles IsSelected.
                            if (!this._isInitialized && currentIsSelectedValue)
                            {// Execute in the main thread..
                                TryInvokeActiveDispatcher(() =>
                                {
                                    //Instantiate DMLGridViewModel first so that our DMLog VM have reference point
                                    var dmlGridVM = new EvsaNia.ViewModels.DMLGridViewModel();
                                    ApplicationContext.ServiceLocator.Register(dmlGridVM);

                                    this.DataMonitorLoggingViewModel = new EvsaNia.ViewModels.DataMonitorLoggingViewModel();
                                    ApplicationContext.ServiceLocator.Register(this.DataMonitorLoggingViewModel);

                                });
                                // Set on the pool thread right after the dispatcher call returns.
                                this._isInitialized = true;
                            }
                        }

                        // Runs on every selection change, deselection included, so the logging
                        // view model follows the tab state; before the first selection the
                        // property is null and this is skipped.
                        if (this.DataMonitorLoggingViewModel != null)
                        {
                            this.DataMonitorLoggingViewModel.IsSelected = currentIsSelectedValue;
                        }
                    }
                    finally
                    {
                        // Set in finally so the progress dialog still receives its OK result when
                        // creation or forwarding throws.
                        dialogContext.Result = DialogResult.OKButton;
                    }
                    // Brief delay before the task completes; the true it returns is not read by
                    // this method.
                    await Task.Delay(10);
                    return true;
                });

                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName));
        }

        /// <summary>
        /// Whether user can navigate to another TAB if monitoring started.
        /// </summary>
        /// <param name="proposedIsSelectedValue">true/false</param>
        protected override bool OnCanSelectionChangedTo(bool proposedIsSelectedValue)
        {
            string _functionName = "OnCanSelectionChangedTo";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> _ArgumentList = new List<Argument>()
                    { new Argument(){ Name = "proposedIsSelectedValue", Value = proposedIsSelectedValue, Type = "bool"}
                        };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, _functionName, _ArgumentList));
            }

            // Only leaving the tab while the stop button is visible prompts the user; every other
            // case, including selecting the tab, falls through and returns true.
            if ((!proposedIsSelectedValue) && (this.dataMonitorLoggingViewModel.StopButtonVisibility == Visibility.Visible))
            {
                // Yes is the preselected result, and the Yes and No buttons are relabelled with
                // the continue and cancel resource texts.
                var messageContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["SWITCHING_TAB_WILL_STOP_MONITORING_PROCESS"].ToString(), MessageType.Information, ResultSelectionOptions.YesNo, DialogResult.YesButton);
                messageContext.DialogTitle = Application.Current.Resources["CONFIRMATION_REQUIRED"].ToString();
                messageContext.OverrideButtonDisplayText(DialogResult.YesButton, Application.Current.Resources["UI.DialogOptions.Continue"].ToString());
                messageContext.OverrideButtonDisplayText(DialogResult.NoButton, Application.Current.Resources["UI.DialogOptions.Cancel"].ToString());
                var messageDialog = this._dialogService.CreateDialog(messageContext);
                messageDialog.ShowDialog();
                // Continue stops monitoring through StopClicked and then allows the switch; any
                // other result, such as cancel, returns false and refuses the selection change.
                if (messageDialog.Result == DialogResult.YesButton)
                {
                    this.dataMonitorLoggingViewModel.StopClicked.Execute(null);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting On Click Continue button", _className, _functionName, null, new ReturnValue() { Value = "true", Type = "bool" }));
                    return true;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting On Click Cancel button", _className, _functionName, null, new ReturnValue() { Value = "false", Type = "bool" }));
                    return false;
                }

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName, null, new ReturnValue() { Value = "true", Type = "bool" }));
            return true;
        }
    }
}
