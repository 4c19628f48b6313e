/*
 * Shows controller health messages while a J1939 controller is connected. It listens at two
 * levels. The connection view model's ConnectionChanged event starts or stops the whole feature.
 * The feature service's own ConnectionStatusChanged event restarts or stops monitoring as the link
 * to the controller opens or closes. On each start, HealthMessages is replaced by the service's
 * InitParameters result, and monitoring begins. On each stop, monitoring ends and HealthMessages
 * is set to null. If no connection view model can be resolved when the object is built, neither
 * event is subscribed and the messages stay null.
 */
using System;
using System.Linq;


using EltaNia.Models.Feature.ControllerHealthMonitor;
using EltaNia.Services;

using Common;

using CommServices.Services.Comms;

using Applications.Core;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model that hold the logic for controller health monitor view (<see cref="ControllerHeathMonitorView"/>.
    /// </summary>
    public class ControllerHeathMonitorViewModel : SystemFeatureViewModel
    {
        #region Private Fields
        /// <summary>
        /// Resolved from the service locator in the constructor. It stays null when that lookup
        /// fails, and it is the source of the connected item's feature service.
        /// </summary>
        private readonly IConnectionViewModel _connectionViewModel;

        /// <summary>
        /// Field containing the service.
        /// </summary>
        private ControllerHealthMonitorService _healthMonitorService;

        /// <summary>
        /// Field containing the <see cref="HealthMessages"/> property value
        /// </summary>
        private HealthMessageCollection healthMessages;

        private string _healthStatusMessage;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the messages on health status with color and severity code.
        /// </summary>
        public HealthMessageCollection HealthMessages
        {
            get
            {
                return healthMessages;
            }
            private set
            {
                // SetPropertyValue stores the collection and raises the change notification that
                // the view binds to, including when the value is set to null on stop.
                SetPropertyValue(ref healthMessages, value, nameof(HealthMessages));
            }
        }

        public string HealthStatusMessage
        {
            get
            {
                return _healthStatusMessage;
            }
            set
            {
                _healthStatusMessage = value;
                SetPropertyValue(ref _healthStatusMessage, value, nameof(HealthStatusMessage));
            }
        }
        #endregion

        #region Private Fields

        private string _className = "ControllerHeathMonitorViewModel";

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor that initializes all the fields and the properties of this class.
        /// </summary>
        public ControllerHeathMonitorViewModel()
        {
            string functionName = "ControllerHeathMonitorViewModel";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max,
                "Entered ", _className, functionName), LogLevel.Max);

            // TryGetInstance avoids an exception when no connection view model is registered. In
            // that case the view model is inert, because no event is subscribed.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connection))
            {
                _connectionViewModel = connection;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max,
                "Exiting ", _className, functionName), LogLevel.Max);
        }

        #endregion
        /// <summary>
        /// Reacts to the controller link's status while the feature is active. Opened and
        /// already-open statuses restart monitoring with fresh messages, closed and already-closed
        /// statuses stop it and clear the messages, and any other status is ignored.
        /// </summary>
        private void CommServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            if(e == ECUConnectionStatus.CONNECTIONOPENED || e == ECUConnectionStatus.CONNECTIONALREADYOPEN)
            {
                if (_healthMonitorService != null)
                {

                    // InitParameters is called again on every reopen, so the shown collection is
                    // replaced and not updated in place.
                    HealthMessages = _healthMonitorService.InitParameters();
                    _healthMonitorService.StartMonitoring();
                }
            }
            else if(e == ECUConnectionStatus.CONNECTIONALREADYCLOSED || e == ECUConnectionStatus.CONNECTIONCLOSED)
            {
                if (_healthMonitorService != null)
                {
                    _healthMonitorService.StopMonitoring();
                }

                // The messages are cleared even when the service is null, so a closed link never
                // leaves old health data on screen.
                ClearHealthMessage();
            }
        }

        /// <summary>
        /// Starts the feature on a connected J1939 controller and stops it on every other status. A
        /// connected controller using another comm type is handled like a disconnect.
        /// </summary>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string functionName = "ConnectionViewModel_ConnectionChanged";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max,
                "Entered ", _className, functionName), LogLevel.Max);

            if (e.CurrentStatus == ConnectionStatus.Connected && e.CurrentItem.System.Controller.CommType == CommType.J1939)
            {
                try
                {
                    // The "as" cast gives null when the returned service is not a
                    // ControllerHealthMonitorService, and then nothing is subscribed or started.
                    _healthMonitorService = _connectionViewModel?.ConnectedItem?.System?.SystemService?.
                        GetFeatureService("CONTROLLERHEALTHMONITOR") as ControllerHealthMonitorService;
                    if (_healthMonitorService != null)
                    {
                        // The handler is subscribed before monitoring starts, so a status change
                        // raised once monitoring runs reaches CommServiceConnectionStatusChanged.
                        _healthMonitorService.ConnectionStatusChanged += CommServiceConnectionStatusChanged;
                        HealthMessages = _healthMonitorService.InitParameters();
                        _healthMonitorService.StartMonitoring();
                    }
                }
                catch (ArgumentException arEx)
                {
                    // An exception from the feature service lookup, such as when the system does
                    // not support this feature, is logged as a warning and not thrown, and the
                    // view stays without health messages.
                    MsgLogger.Instance.WriteLine("ControllerHealthMonitor not supported. " + arEx.Message, LogLevel.Warn);
                    // Setting the field to null keeps later handlers from using a service that was
                    // only partly set up.
                    _healthMonitorService = null;
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine("ControllerHealthMonitor not supported. " + ex.Message, LogLevel.Warn);
                    _healthMonitorService = null;
                }
            }
            else
            {
                if (_healthMonitorService != null)
                {
                    // The handler is unsubscribed before monitoring stops, so link status events
                    // from this service no longer reach the view model after the disconnect.
                    _healthMonitorService.ConnectionStatusChanged -= CommServiceConnectionStatusChanged;
                    _healthMonitorService.StopMonitoring();
                }

                // This clears the messages on every status other than a J1939 connection, whether
                // or not a service was ever obtained.
                ClearHealthMessage();
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max,
                "Exiting ", _className, functionName), LogLevel.Max);
        }

        /// <summary>
        /// Sets HealthMessages to null through its property setter, so bound views are notified.
        /// Both the disconnect path and the link-closed path call this method.
        /// </summary>
        private void ClearHealthMessage()
        {
            string functionName = "ClearHealthMessage";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max,
                "Entered ", _className, functionName), LogLevel.Max);


            HealthMessages = null;


            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max,
                "Exiting ", _className, functionName), LogLevel.Max);
        }
    }
}
