/*
 * Hosts a battery dashboard as a selectable system feature. The dashboard's own view model is
 * created lazily on the first selection, not at construction. After that, every selection change,
 * true or false, is passed down to that child so it can track whether it is shown. The constructor
 * takes a dialog service from the service locator or builds one itself, and each method logs its
 * entry and exit at FINE.
 */
using EvsaNia.Services;
using EvsaNia.Services.Interfaces;
using EvsaNia.Views;
using Applications.Core;
using Applications.Core.Presentation;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using EvsaNia.ViewModels;
using EvsaNia.ViewModels.Torlalor.BatteryDashboard;
using TorlalorCommonComponents;
using MetadataServices;
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvsaNia.Presentation
{
    public class BatteryDashboardFeatureViewModel : SystemFeatureViewModel
    {
        #region Private Variables
        /// <summary>
        /// Becomes true only after a selection with value true has created the child. A deselection
        /// that arrives first leaves it false, so creation still waits for a real selection.
        /// </summary>
        private bool _isInitialized = false;
        IDialogService _dialogService;
        private BatteryDashboardViewModel _batteryDashboardViewModel;
        private string _className = "BatteryDashboardFeatureViewModel";
        #endregion

        #region Property
        public BatteryDashboardViewModel BatteryDashboardViewModel
        {
            get { return _batteryDashboardViewModel; }
            set
            {
                SetPropertyValue(ref _batteryDashboardViewModel, value);
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Falls back to a new ZenvivanDialogService when none is registered, so _dialogService is
        /// never null after construction.
        /// </summary>
        public BatteryDashboardFeatureViewModel()
        {
            const string functionName = "BatteryDashboardFeatureViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, null, null, null));

            // Getting DialogService here
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService))
            {
                _dialogService = dialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName, null, null, null));
        }
        #endregion

        #region Method
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                // The argument list is built only when FINE logging is enabled, so nothing is
                // allocated for it otherwise.
                List<global::Common.Models.Argument> argumentList = new List<global::Common.Models.Argument>() { new global::Common.Models.Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, argumentList));
            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                // Executed first time when the tree node itself is clicked.
                if (!_isInitialized)
                {
                    // Example: a first call with false creates nothing, and the null check below
                    // skips forwarding. The next call with true creates the child, sets the flag,
                    // then forwards true.
                    if (currentIsSelectedValue)
                    {
                        BatteryDashboardViewModel = new BatteryDashboardViewModel();
                        // The flag is set after construction, so if the child's constructor
                        // throws, the flag stays false and the next true selection tries again.
                        _isInitialized = true;
                    }
                }
                if (BatteryDashboardViewModel != null)
                {
                    BatteryDashboardViewModel.IsSelected = currentIsSelectedValue;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from creating the child, is logged at SEVERE and
                // swallowed, and the exit log below still runs.
                MsgLogger.Instance.Log(e, LogLevel.SEVERE);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName));
        }
        #endregion
    }
}
