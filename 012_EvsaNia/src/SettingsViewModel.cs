/*
 * Backs a settings tab whose dashboard view model is created and registered on the caller's thread
 * the first time the tab is selected, with no progress dialog. Later selections only set the
 * dashboard's IsSelected to true. When the user leaves the tab, any pending password changes on
 * the side panel are handled, and the switch is always allowed.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace EvsaNia
{
    public class SettingsViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// Guards creation, so a sequence of select, deselect, select builds and registers the
        /// dashboard only once.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Assigned only when the service locator has a dialog service registered; otherwise it
        /// stays null.
        /// </summary>
        private IDialogService _dialogService;

        private EvsaNia.ViewModels.SettingsDashboardViewModel settingsDashboardViewModel = null;
        private string _className = "SettingsViewModel";

        public SettingsViewModel() : base()
        {
            string _functionName = "SettingsViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, _functionName));
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out var _dialogService, ""))
            {
                this._dialogService = _dialogService;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName));
        }

        public EvsaNia.ViewModels.SettingsDashboardViewModel SettingsDashboardViewModel
        {
            get
            {
                return this.settingsDashboardViewModel;
            }

            set
            {
                this.SetPropertyValue(ref this.settingsDashboardViewModel, value, true, nameof(this.SettingsDashboardViewModel));
            }
        }

        /// <summary>
        /// Exceptions from the base call, from creating the dashboard or from registering it are
        /// logged and not rethrown.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string _functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> _ArgumentList = new List<Argument>()
                    { new Argument(){ Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"}
                        };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, _functionName, _ArgumentList));
            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);


                // On deselection nothing runs beyond the base call, because forwarding IsSelected
                // sits inside this branch.
                if (currentIsSelectedValue)
                {
                    if (!this._isInitialized)
                    {

                        if (currentIsSelectedValue)
                        {
                            // Registered with the service locator right after creation, and
                            // _isInitialized is set only once both have succeeded.
                            this.SettingsDashboardViewModel = new EvsaNia.ViewModels.SettingsDashboardViewModel();
                            ApplicationContext.ServiceLocator.Register(this.SettingsDashboardViewModel);
                            this._isInitialized = true;
                        }
                    }

                    if (this.SettingsDashboardViewModel != null)
                    {
                        this.SettingsDashboardViewModel.IsSelected = currentIsSelectedValue;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName));
        }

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

            // If moving away from Settings tab, check for pending password changes
            if (!proposedIsSelectedValue)
            {
                // Every step is null-conditional, so nothing is handled when no dashboard exists
                // yet, _scmTab is null, or its content is not a SidePanelViewModel.
                var sidePanelVM = this.SettingsDashboardViewModel?._scmTab?.Content as SidePanelViewModel;
                sidePanelVM?.HandlePendingPasswordChangesOnExit();
            }
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, _functionName, null, new ReturnValue() { Value = "true", Type = "bool" }));
            // The result does not depend on the password handling above, so leaving or selecting
            // the tab is always allowed.
            return true;
        }
    }
}
