/*
 * Builds the three calibration child view models (main window, dashboard, reflash) once, at
 * construction, and registers each with the application service locator. Selecting the tab sets
 * IsSelected = true on all three children and runs the dashboard's RefreshCommand. This happens
 * only on the first selection after construction or after a connection change. The
 * ConnectionChanged handler and the selection override share _isInitialized: the handler clears
 * it, and the next selection sets it again and repeats the child setup.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;

namespace EvsaNia
{
    /// <summary>
    /// Calibration view model.
    /// </summary>
    public class CalibrationViewModel : SystemFeatureViewModel
    {
        #region Private Fields
        /// <summary>
        /// Used to identify whether or not initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to Hold ConnectionViewModel
        /// </summary>
        private IConnectionViewModel _connectionViewModel;

        /// <summary>
        /// Used to hold CalibrationDashboardViewModel.
        /// </summary>
        private CalibrationDashboardViewModel _calibrationDashboardViewModel;

        /// <summary>
        /// Used to hold CalibrationMainWindowViewModel.
        /// </summary>
        private CalibrationMainWindowViewModel _calibrationMainWindowViewModel;
        /// <summary>
        /// Used to hold ReflashViewModel.
        /// </summary>
        private ReflashViewModel _reflashUIViewModel;

        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "CalibrationViewModel";
        #endregion Private Fields

        #region public Properties

        /// <summary>
        /// Property to access CalibDashboardViewModel
        /// </summary>
        public CalibrationDashboardViewModel CalibrationDashboardViewModel
        {
            get { return _calibrationDashboardViewModel; }
            set
            {
                SetPropertyValue(ref _calibrationDashboardViewModel, value);
            }
        }

        /// <summary>
        /// Property to access CalibrationMainWindowViewModel
        /// </summary>
        public CalibrationMainWindowViewModel CalibrationMainWindowViewModel
        {
            get { return _calibrationMainWindowViewModel; }
            set
            {
                SetPropertyValue(ref _calibrationMainWindowViewModel, value);
            }
        }
        /// <summary>
        /// Property to access ReflashUIViewModel
        /// </summary>
        public ReflashViewModel ReflashUIViewModel
        {
            get { return _reflashUIViewModel; }
            set
            {
                SetPropertyValue(ref _reflashUIViewModel, value);
            }
        }
        #endregion public Properties

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of CalibrationViewModel class
        /// </summary>
        public CalibrationViewModel()
        {
            string functionName = "CalibrationViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName),
         LogLevel.File_Function_Only);

            // The connection view model is optional. When the locator has none, no handler is
            // attached and _isInitialized is never cleared, so the selection setup runs at most
            // once for the lifetime of this object.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectViewModel))
        {
                _connectionViewModel = connectViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
            }
            // Instantiate calibration view model.
            CalibrationMainWindowViewModel = new CalibrationMainWindowViewModel();

            //// register the calibration view model.
            ApplicationContext.ServiceLocator.Register(CalibrationMainWindowViewModel);
            // The children are created here rather than on first selection, so the properties hold
            // instances before OnIsSelectedChanged ever runs. Each instance is registered right
            // after it is assigned.
            CalibrationDashboardViewModel = new CalibrationDashboardViewModel();
            ApplicationContext.ServiceLocator.Register(CalibrationDashboardViewModel);
            ReflashUIViewModel = new ReflashViewModel();
            ApplicationContext.ServiceLocator.Register(ReflashUIViewModel);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName),
              LogLevel.File_Function_Only);
        }

        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string functionName = "ConnectionViewModel_ConnectedItemChanged";
           
            // The argument list is built only when this log level is enabled, so nothing is
            // allocated for it otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.File_Function_Only))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument {Name = "sender", Value =sender, Type = "object"},
                    new Argument {Name = "e", Value = e, Type = "ConnectionStatusChangedEventArgs"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName, arguments),
                                             LogLevel.File_Function_Only);
            }

            // Only a non-null argument matters here; the status inside e is not checked. Every
            // reported change, whether connecting or disconnecting, makes the next tab selection
            // redo the child setup.
            if (e != null)
            {
                _isInitialized = false;//reset the flag
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName),
                                         LogLevel.File_Function_Only);
        }

        /// <summary> 
        /// Set calibration specific, mandatory functionality when the calibration tab is selected.
        /// </summary>
        /// <param name="currentIsSelectedValue">Indicates if the system tab is activated.</param>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.File_Function_Only))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument {Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName, arguments), LogLevel.File_Function_Only);
            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                // Worked sequence: select (flag false, so children are set, the dashboard
                // refreshes and the flag becomes true); deselect (nothing, children keep
                // IsSelected = true); select again (nothing); connection change (flag false);
                // select (setup and refresh run again).
                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        // The flag is set before the child calls. If one of them throws, the catch
                        // below logs it and the setup is not retried on later selections until a
                        // connection change clears the flag.
                        _isInitialized = true;
                        // All three children receive the same value, which is always true here
                        // because of the enclosing check.
                        CalibrationMainWindowViewModel.IsSelected = currentIsSelectedValue;
                        CalibrationDashboardViewModel.IsSelected = currentIsSelectedValue;
                        ReflashUIViewModel.IsSelected = currentIsSelectedValue;
                        if (CalibrationMainWindowViewModel != null)
                        {
                            // RefreshCommand is executed with a null parameter after the
                            // IsSelected assignments, so the dashboard is already marked selected
                            // when its refresh runs.
                            CalibrationDashboardViewModel.RefreshCommand.Execute(null);
                        }
                    }

                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged at User_Functionality_Only and not rethrown, so the
                // override returns normally and the Exiting line below is still written.
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }
        #endregion Public Methods
    }
}
