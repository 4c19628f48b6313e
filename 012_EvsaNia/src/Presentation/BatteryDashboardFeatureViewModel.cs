using EvsaNia.Services;
using EvsaNia.Services.Interfaces;
using EvsaNia.Services.SGM;
using EvsaNia.Views;
using EvsaNia.Views.Torlalor.BatteryDashboard;
using Applications.Core;
using Applications.Core.ObjectModels;
using Applications.Core.Presentation;
using BaseServices.Services;
using BMSServices.Services.Feature;
using Common;
using Common.Exceptions;
using Common.Models;
using VelriVex.DataLog;
using EvsaNia.ViewModels;
using EvsaNia.ViewModels.Torlalor.BatteryDashboard;
using TorlalorCommonComponents;
using TorlalorCommonComponents.ValueObjects;
using MetadataServices;
using Microsoft.Xaml.Behaviors.Media;
using System;
using System.Collections.Generic;
using System.Windows;
using BaseServices.Services.MetaData;
using EventType = BaseServices.Services.MetaData.EventType;
using EvsaNia.ViewModels.BP2.DCDCConvertor;
using EvsaNia.Presentation.ViewModels;

namespace EvsaNia.Presentation
{
    /// <summary>
    /// Tree node for the battery dashboard; the dashboard view model is built lazily on first
    /// selection.
    /// </summary>
    public class BatteryDashboardFeatureViewModel : SystemFeatureViewModel
    {
        #region Private Variables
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
        /// <summary>
        /// Creates the dashboard only when the node is first selected, so unselected nodes cost
        /// nothing; later calls reuse it.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<Common.Models.Argument> argumentList = new List<Common.Models.Argument>() { new Common.Models.Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, argumentList));
            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                // Executed first time when the tree node itself is clicked.
                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        BatteryDashboardViewModel = new BatteryDashboardViewModel();
                        // Set only after a successful creation, so a constructor failure leaves
                        // the flag false and the next selection retries.
                        _isInitialized = true;
                    }
                }
                // Null until the first selection; deselecting before then does nothing.
                if (BatteryDashboardViewModel != null)
                {
                    // Forwards selection on every change so the dashboard can start or stop its
                    // own work.
                    BatteryDashboardViewModel.IsSelected = currentIsSelectedValue;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e, LogLevel.SEVERE);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName));
        }
        #endregion
    }
}
