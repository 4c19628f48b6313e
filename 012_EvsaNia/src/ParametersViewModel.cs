/*
 * Backs a parameters tab whose dashboard view model is created, registered and refreshed the first
 * time the tab is selected. Each selection change shows a progress dialog while a pool-thread task
 * does that work and forwards the selection state to the dashboard. The method then awaits the
 * task, so exceptions from the work are logged. Leaving the tab never blocks the switch. When the
 * dashboard's work order is not connected to an image, the dashboard is first asked to handle
 * unsent FNP changes.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;


namespace EvsaNia
{
    public class ParametersViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// Set before the first refresh is awaited, so a refresh that throws is not retried on a
        /// later selection.
        /// </summary>
        private bool _isInitialized = false;

        private EvsaNia.ViewModels.FNPDashBoardViewModel fnpDashBoardViewModel = null;
        private IDialogService _dialogService;
        private readonly EvsaNia.ViewModels.IConnectionViewModel _connectionViewModel;
        private string _className = "ParametersViewModel";

        public ParametersViewModel() : base()
        {
            string _functionName = "ParametersViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, _functionName));
            // A registered dialog service is preferred, with ZenvivanDialogService as the fallback
            // when none is registered.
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

        public EvsaNia.ViewModels.FNPDashBoardViewModel FnpDashBoardViewModel
        {
            get
            {
                return this.fnpDashBoardViewModel;
            }

            set
            {
                this.SetPropertyValue(ref this.fnpDashBoardViewModel, value, true, nameof(this.FnpDashBoardViewModel));
            }
        }

        /// <summary>
        /// TryLoadingParameters is started without awaiting and its task is dropped; exceptions in
        /// its body are caught and logged inside it.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            TryLoadingParameters(currentIsSelectedValue);
        }


        /// <summary>
        /// Returns true on every path that completes, because exceptions from the base call, the
        /// dialog or the awaited background task are caught and logged before the final return.
        /// </summary>
        private async Task<bool> TryLoadingParameters(bool currentIsSelectedValue)
        {
            string functionName = "TryLoadingParameters";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                var _ArgumentList = new List<Argument>()
                    { new Argument(){ Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"} };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, functionName, _ArgumentList));
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                var dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["READSCMDATA"].ToString())
                { DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(), ShowProgress = true, IsProgressIndeterminate = true };
                var dialog = this._dialogService.CreateDialog(dialogContext);

                // The refresh is awaited inside this pool-thread task while ShowDialog runs on the
                // caller; the finally sets the OK result even when creation or refresh throws.
                var iTask = Task.Run(async () =>
                {
                    try
                    {
                        if (currentIsSelectedValue)
                        {
                            if (currentIsSelectedValue && !this._isInitialized)
                            {
                                // Fault Not Present and Fault History Nodes are being affected to 
                                //   get FNP data from Image when clicked on other modules (Files, 4DA).
                                this.FnpDashBoardViewModel = new FNPDashBoardViewModel();
                                // Registration happens before RefreshParameters, so the dashboard
                                // can already be found through the service locator while it
                                // refreshes.
                                ApplicationContext.ServiceLocator.Register(this.FnpDashBoardViewModel);
                                this._isInitialized = true;
                                await this.FnpDashBoardViewModel.RefreshParameters();
                            }
                        }

                        // Also runs on deselection, so the dashboard's IsSelected follows the tab;
                        // it is skipped while no dashboard exists.
                        if (this.FnpDashBoardViewModel != null)
                        {
                            this.FnpDashBoardViewModel.IsSelected = currentIsSelectedValue;
                        }
                    }
                    finally
                    {
                        dialogContext.Result = DialogResult.OKButton;
                    }

                    return true;
                });

                dialog.ShowDialog();

                // Awaiting after ShowDialog lets an exception from the background work surface
                // here, where the catch below logs it.
                await iTask;

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, functionName, null, new ReturnValue() { Type = "bool", Value = true }));
            return true;
        }

        /// <summary>
        /// Handles unsent FNP changes when the user navigates to another TAB.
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

            // Only leaving the tab triggers the check, and nothing is checked until a dashboard
            // has been created.
            if (!proposedIsSelectedValue && this.FnpDashBoardViewModel != null)
            {
                // Unsent changes are handled only when the work order is not image-connected; the
                // method returns true either way, so it never refuses the tab switch.
                if (!this.FnpDashBoardViewModel.WorkOrderVM.IsImageConnected)
                {
                    this.FnpDashBoardViewModel.CheckAndHandleUnsentFnpChanges();
                }
                
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName, null, new ReturnValue() { Value = "true", Type = "bool" }));

            return true;
        }
    }
}
