/*
 * Backs a feature tab that builds its dashboard view model the first time the tab is selected.
 * Startup stores a vehicle system and sets IsRunning. Shutdown clears both and resets the
 * first-selection flag, so the next selection after a shutdown creates a fresh dashboard.
 * Selecting the tab shows a delay indicator with two resource strings while this work runs. The
 * indicator is then closed on every path, including deselection and failure, and exceptions are
 * logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using EvsaNia.ViewModels;
using Applications.Core;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using SecurityServices;
using EltaNia;

namespace EvsaNia
{
    public class GalrotecViewModel : SystemFeatureViewModel, ISystemViewModel
    {
        private string _className = "GalrotecViewModel";
        /// <summary>
        /// The connection configurator is bound to the "GALROTEC" controller from construction.
        /// </summary>
        public GalrotecViewModel() : base() { ConnectionConfigurator = new ControllerConnectionConfigurator("GALROTEC"); }
        /// <summary>
        /// Set by the first selection that builds the dashboard and cleared by Shutdown.
        /// </summary>
        private bool _isInitialized = false;

        private GalrotecDashboardViewModel galrotecDashboardViewModel;
        public GalrotecDashboardViewModel GalrotecDashboardViewModel
        {
            get => galrotecDashboardViewModel;
            // The setter is private, so only the first-selection path in this class assigns the
            // dashboard.
            private set => SetPropertyValue(ref galrotecDashboardViewModel, value, true);
        }

        public IVehicleSystem CurrentSystem { get; private set; }

        public IControllerConnectionConfigurator ConnectionConfigurator { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Shutdown does not clear GalrotecDashboardViewModel; the old dashboard stays until the
        /// next selection replaces it.
        /// </summary>
        public void Shutdown()
        {
            var methodName = "Shutdown";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null, null), LogLevel.Trace);
            CurrentSystem = null;
            _isInitialized = false;
            IsRunning = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null, null), LogLevel.Trace);
        }

        /// <summary>
        /// Startup does not build the dashboard, which waits until the tab is selected.
        /// </summary>
        public void Startup(IVehicleSystem vehicleSystem)
        {
            var methodName = "Startup";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null, null), LogLevel.Trace);
            CurrentSystem = vehicleSystem;
            IsRunning = true;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null, null), LogLevel.Trace);
        }

        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            var methodName = "OnIsSelectedChanged";
            // The argument list is built only when trace logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argsList = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, argsList, null, null), LogLevel.Trace);
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                if (currentIsSelectedValue)
                {
                    // The resource strings are looked up at call time, and a missing key makes
                    // this line throw into the catch below.
                    ShowDelayIndicator(System.Windows.Application.Current.Resources["SYSTEM_MSG"].ToString(), System.Windows.Application.Current.Resources["READSCMDATA"].ToString());
                }

                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        // The dashboard is created only when the tab is selected and not yet
                        // initialized, so repeat selections reuse the same dashboard.
                        GalrotecDashboardViewModel = new GalrotecDashboardViewModel();
                     
                        _isInitialized = true;
                    }
                }
                // On an exception the catch below closes the indicator instead.
                CloseDelayIndicator();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the exit trace below still runs.
                MsgLogger.Instance.Log(ex, LogLevel.Exception);
                CloseDelayIndicator();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null, null), LogLevel.Trace);
        }
    }
}
