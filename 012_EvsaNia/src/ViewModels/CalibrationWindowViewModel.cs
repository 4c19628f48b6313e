/*
 * Picks which view template to show for the calibration window's content, and provides a window
 * view model that finds the ECU calibration feature service and exposes it through the
 * EcuCalibrationService property. The service comes from the connected item's system when there is
 * a connection, and from the offline connection service when there is not. The view model loads
 * the service the first time it is selected and again each time the connection view model raises
 * ConnectionChanged with non-null arguments. That view model comes from the service locator in the
 * constructor. The window view model also turns numeric error codes into mnemonic strings and
 * run-location text into RunLocation values.
 */
namespace EvsaNia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls; // <! For DataTemplateSelector >

    using VelriVex;

    using EltaNia;
    using EltaNia.Security;
    using EltaNia.Services;

    using Applications.Core;
    using Applications.Core.Presentation;

    using BaseServices.Services;

    using global::Common;
    using global::Common.Models;

    /// <summary>
    /// Chooses a template from the item's runtime type, using `is`, so subclasses of either view
    /// model get the same template as their base type.
    /// </summary>
    internal class CalibrationMainViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returned as is for dashboard items, so if it is left unset those items get a null
        /// template.
        /// </summary>
        public DataTemplate CalibrationDashboardViewTemplate { get; set; }
        public DataTemplate RefalshUIViewTemplate { get; set; }

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            if (item is CalibrationDashboardViewModel)
            {
                return CalibrationDashboardViewTemplate;
            }
            else if (item is ReflashViewModel)
            {
                return RefalshUIViewTemplate;
            }
            else
            {
                // Any other item type, including null, falls back to the default
                // DataTemplateSelector behavior.
                return base.SelectTemplate(item, container);
            }
        }
    }

    /// <summary>
    /// Holds the calibration service for the current connection state and reloads it when the
    /// connection changes.
    /// </summary>
    public class CalibrationMainWindowViewModel : SystemFeatureViewModel
    {

        #region "Members"

        /// <summary>
        /// Stays null when the service locator has no IConnectionViewModel, and then
        /// LoadFeatureService always takes the offline branch.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Set only after a successful load on the first selection, so later selections do not load
        /// again; connection changes reload no matter what this flag says.
        /// </summary>
        private bool _isInitialized;
        private CalibrationDashboardViewModel _calibrationDashboardViewModel;
        /// <summary>
        /// Can be null when the connected system lacks the feature or returns a service of another
        /// type.
        /// </summary>
        private IEcuCalibrationService _ecuCalibrationService;

        /// <summary>
        /// Passed as the class name in every log message built here.
        /// </summary>
        private String _className = "CalibrationMainWindowViewModel";

        #endregion

        #region "Properties"

        public CalibrationDashboardViewModel CalibrationDashboardViewModel
        {
            get
            {
                return this._calibrationDashboardViewModel;
            }
            set
            {
                // Goes through SetPropertyValue with the property name, the same pattern used by
                // EcuCalibrationService below.
                SetPropertyValue<CalibrationDashboardViewModel>(ref _calibrationDashboardViewModel, value, nameof(CalibrationDashboardViewModel));
            }
        }

        internal IEcuCalibrationService EcuCalibrationService
        {
            get
            {
                return this._ecuCalibrationService;
            }
            set
            {
                SetPropertyValue<IEcuCalibrationService>(ref _ecuCalibrationService, value, nameof(EcuCalibrationService));
            }
        }

        #endregion Properties

        #region "Constructor(s)"

        public CalibrationMainWindowViewModel()
        {
            string methodName = "CalibrationMainWindowViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Entered ", _className, methodName, null, null, null), LogLevel.VERBOSE_DEBUGGING);
            
            // Without a registered IConnectionViewModel nothing is subscribed, so connection
            // changes never trigger a reload.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                // Each ConnectionChanged event with non-null arguments replaces the service
                // through LoadFeatureService.
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, null, null), LogLevel.VERBOSE_DEBUGGING);
            return;
        }

        #endregion "Constructor(s)"

        #region "Method(s)"

        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string methodName = "ConnectionViewModel_ConnectedItemChanged";

            // The argument list is built only when verbose logging is on, so no list is allocated
            // on the normal path.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_DEBUGGING))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument { Name = "sender", Value = sender, Type = "object"},
                    new Argument { Name = "e", Value = e, Type = "ConnectionStatusChangedEventArgs"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Entered ", _className, methodName, arguments, null, null), LogLevel.VERBOSE_DEBUGGING);
            }

            // A null event argument skips the reload and leaves the current service in place.
            if (e != null)
            {
                LoadFeatureService();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, null, null), LogLevel.VERBOSE_DEBUGGING);

            return;
        }

        /// <summary>
        /// Runs the base handling first, then loads the service only on the first change to
        /// selected. If LoadFeatureService throws, the exception is logged and swallowed and
        /// _isInitialized stays false, so the next selection tries again.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string methodName = "OnIsSelectedChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_DEBUGGING))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Entered ", _className, methodName, arguments, null, null), LogLevel.VERBOSE_DEBUGGING);
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);

                if (!this._isInitialized && currentIsSelectedValue)
                {
                    LoadFeatureService();
                    this._isInitialized =  true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR_INFO, "Exception occurred ", _className, methodName, null, null, ex), LogLevel.ERROR_INFO);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, null, null), LogLevel.VERBOSE_DEBUGGING);

            return;
        }

        /// <summary>
        /// Chooses the service source by connection state. With a connected item, it asks the
        /// system service for "CALIBRATION" only if that feature appears in the supported-features
        /// list. With no connection view model or no connected item, it takes the offline service.
        /// </summary>
        internal void LoadFeatureService()
        {
            string methodName = "LoadFeatureService";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Entered ", _className, methodName, null, null, null), LogLevel.VERBOSE_DEBUGGING);

            ZenvivanSpeedEcuCalibrationService ecuCalibrationService = null;

            // In the connected branch the `as` cast gives null for a service of another type. In
            // the offline branch a direct cast is used, so a mismatched type throws
            // InvalidCastException, which OnIsSelectedChanged logs.
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                // This uses a lambda predicate to find the supported feature.
                if (_connectionViewModel.ConnectedItem.System.SystemService.GetSupportedFeatures().Find(x => x.Id == "CALIBRATION") != null)
                {
                    ecuCalibrationService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("CALIBRATION") as ZenvivanSpeedEcuCalibrationService;
                }
            }
            else
            {
                // Offline Mode
                ecuCalibrationService = (ZenvivanSpeedEcuCalibrationService)DiagnosticAPIs.Instance.ConnectionService.GetOfflineFeatureService("CALIBRATION");
            }

            // The result is stored even when it is null, so connecting to a system without
            // calibration support clears any earlier service.
            this.EcuCalibrationService = ecuCalibrationService;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, null, null), LogLevel.VERBOSE_DEBUGGING);

            return;
        }

        /// <summary>
        /// Maps -1 to the unknown-error mnemonic and pads other codes with leading zeros to at
        /// least four digits. For example, 7 gives "CAL_FEATURE_ERROR_0007" and 123 gives
        /// "CAL_FEATURE_ERROR_0123".
        /// </summary>
        public String GetErrorCodeMnemonic(int errorCode)
        {
            string methodName = "GetErrorCodeMnemonic";
            string errorCodeMnemonic;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_DEBUGGING))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument { Name = "errorCode", Value = errorCode, Type = "int"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Entered ", _className, methodName, arguments, null, null), LogLevel.VERBOSE_DEBUGGING);
            }

            if (errorCode == -1)
            {    
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = "CAL_FEATURE_UNKNOWN_ERROR" }, null), LogLevel.VERBOSE_DEBUGGING);

                return "CAL_FEATURE_UNKNOWN_ERROR";
            }

            // Codes longer than four characters are padded to their own length, which leaves them
            // unchanged: 12345 gives "CAL_FEATURE_ERROR_12345".
            if (errorCode.ToString().Length > 4)
            {
                errorCodeMnemonic = "CAL_FEATURE_ERROR_" + errorCode.ToString().PadLeft(errorCode.ToString().Length, '0');
            }
            else
            {
                errorCodeMnemonic = "CAL_FEATURE_ERROR_" + errorCode.ToString().PadLeft(4, '0');
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = errorCodeMnemonic }, null), LogLevel.VERBOSE_DEBUGGING);

            return errorCodeMnemonic;
        }

        /// <summary>
        /// Matches the text against "Bootloader" or "Application" with an invariant-culture,
        /// case-insensitive comparison, so "bootloader" also maps to BOOTLOADER. Any other text
        /// maps to UNKNOWN. The input must not be null, because Equals is called on it.
        /// </summary>
        public RunLocation ConvertRunLocation(String runLocationInStringFormat)
        {
            string methodName = "ConvertRunLocation";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_DEBUGGING))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument { Name = "runLocationInStringFormat", Value = runLocationInStringFormat, Type = "string"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Entered ", _className, methodName, arguments, null, null), LogLevel.VERBOSE_DEBUGGING);
            }

            if (runLocationInStringFormat.Equals("Bootloader", StringComparison.InvariantCultureIgnoreCase))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, new ReturnValue { Type = "RunLocation", Value = RunLocation.BOOTLOADER }, null), LogLevel.VERBOSE_DEBUGGING);

                return RunLocation.BOOTLOADER;
            }
            else if (runLocationInStringFormat.Equals("Application", StringComparison.InvariantCultureIgnoreCase))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, new ReturnValue { Type = "RunLocation", Value = RunLocation.APPLICATION }, null), LogLevel.VERBOSE_DEBUGGING);

                return RunLocation.APPLICATION;
            }
            else
            {
                // UNKNOWN covers every string that matches neither name, including an empty string
                // or one with surrounding whitespace.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_DEBUGGING, "Exiting ", _className, methodName, null, new ReturnValue { Type = "RunLocation", Value = RunLocation.UNKNOWN }, null), LogLevel.VERBOSE_DEBUGGING);

                return RunLocation.UNKNOWN;
            }
        }

        #endregion
    }
}
