/*
 * Builds the status bar's three displayed values: a version string from the executing assembly, a
 * health monitor view model, and a localized connection status line. The constructor resolves the
 * IConnectionViewModel from the service locator, subscribes to its ConnectionChanged event and to
 * the application's language change event. Each ConnectionChanged rebuilds ConnectionStatus from
 * resource strings, the connected system's controller and its comm type.
 * OnServiceLocatorServiceChanged keeps the stored connection service reference in step with the
 * locator. That reference is what the handler reads ConnectedItem from.
 */
using Applications.Core;
using EvsaNia.ViewModels;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;


namespace EvsaNia
{
    public class StatusbarViewModel : ViewModel
    {
        /// <summary>
        /// Set in the constructor only when the locator has the service, and swapped or nulled by
        /// OnServiceLocatorServiceChanged; every read in this class checks it for null.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Class name passed to every trace log message in this class.
        /// </summary>
        private string _className = "StatusbarViewModel";
        #region Properties
        private string _appVersion = string.Empty;
        public string AppVersion
        {
            get { return _appVersion; }
            private set
            {
                SetPropertyValue(ref _appVersion, value);
            }
        }
        private string _connectionStatus = string.Empty;
        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set { SetPropertyValue(ref _connectionStatus, value); }
        }
        /// <summary>
        /// Mirrors the connection service's ConnectedItem at the time of the last ConnectionChanged
        /// event; null means no system is connected.
        /// </summary>
        private ConnectibleEntityViewModel _connectedItem;
        public ConnectibleEntityViewModel ConnectedItem
        {
            get { return _connectedItem; }
            private set
            {
                SetPropertyValue(ref _connectedItem, value);
                // Makes WPF re-query CanExecute on all commands, so buttons whose availability
                // depends on a connected item update right after it changes.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Assigned once in the constructor and exposed as the base ViewModel type.
        /// </summary>
        public ViewModel HealthStatus { get; private set; }
        #endregion

        #region Constructors
        public StatusbarViewModel()
        {
            string methodName = "StatusbarViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName), LogLevel.Trace);
            IConnectionViewModel connectionViewModel;
            // If no connection service is registered, no handler is attached and ConnectionStatus
            // stays empty until a language change sets the disconnected text.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanged += new EventHandler<ConnectionStatusChangedEventArgs>(ConnectionViewModel_ConnectionChanged);
            }

            // AppVersion is based on Major.Minor.Build
            Version appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            AppVersion = string.Format("v{0}.{1}.{2}", appVersion.Major, appVersion.Minor, appVersion.Build);
            HealthStatus = new ControllerHeathMonitorViewModel();
            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }

        #endregion

        #region Event Overrides
        /// <summary>
        /// Tracks replacement of the connection service; changes to other service keys go only to
        /// the base handler.
        /// </summary>
        protected override void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs)
        {
            string methodName = "OnServiceLocatorServiceChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var parameters = new List<Argument>()
                {
                    new Argument(){ Name="sender", Value=sender, Type="object" },
                    new Argument(){ Name="eventArgs", Value=eventArgs, Type="ServiceChangedEventArgs" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, parameters), LogLevel.Trace);
            }

            base.OnServiceLocatorServiceChanged(sender, eventArgs);
            // Only notifications whose key matches the IConnectionViewModel service key change the
            // stored reference; a null eventArgs is passed to the base and then ignored.
            if (eventArgs != null && eventArgs.ServiceKey.Equals(new ServiceKey<IConnectionViewModel>()))
            {
                if (eventArgs.ChangeType == ServiceChangeType.Restored
                    || eventArgs.ChangeType == ServiceChangeType.Replaced)
                {
                    // The "as" cast leaves the field null if the new service does not implement
                    // IConnectionViewModel.
                    _connectionViewModel = eventArgs.NewService as IConnectionViewModel;
                }
                else
                {
                    // Once the service is removed the field is null, and a later ConnectionChanged
                    // from the old instance is treated as having no connected item.
                    _connectionViewModel = null;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        } 
        #endregion

        #region Event Handlers
        /// <summary>
        /// Rebuilds ConnectionStatus from the event arguments whenever the connection service
        /// reports a change.
        /// </summary>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string methodName = "ConnectionViewModel_ConnectionChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var parameters = new List<Argument>()
                {
                    new Argument(){ Name="sender", Value=sender, Type="object" },
                    new Argument(){ Name="e", Value=e, Type="ConnectionStatusChangedEventArgs" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, parameters), LogLevel.Trace);
            }

            // A null argument leaves both ConnectedItem and ConnectionStatus unchanged.
            if (e != null)
            {
                // The connected item comes from the stored service, while the text below is built
                // from e.CurrentItem.
                ConnectedItem = _connectionViewModel != null ? _connectionViewModel.ConnectedItem : null;
                // With no connected item, the text changes only for a Disconnected status; other
                // statuses keep the previous text.
                if (ConnectedItem != null)
                {
                    // Establish system terminology
                    string connectionStatus = string.Empty;
                    // This should be "Connected with: <System> <CommType>", not
                    // "Connected When <System> via <CommType>". The former makes more sense to an end-user.
                    if (e.CurrentItem.System.Controller != null && e.CurrentItem.System.Controller.CommType == CommType.FileSimulator)
                    {
                        // Only the file name is shown: "images/run1.img" becomes "run1.img".
                        var simFile = System.IO.Path.GetFileName(e.CurrentItem.System.Controller.OverrideSimulatorFile);
                        connectionStatus = Application.Current.Resources["CONNECTED_TO_IMAGE"].ToString() + " " + simFile;
                    }
                    else
                    {
                        // The resource string is used as a format string with the item's
                        // DisplayTitle as its argument.
                        connectionStatus = string.Format(Application.Current.Resources["CONNTECTED_WITH"].ToString(), e.CurrentItem.DisplayTitle);
                    }
                    // Add commtype if Controller is not null
                    if (e.CurrentItem.System.Controller != null)
                    {
                        string adapterType = string.Empty;
                        // Only J1939 and Simulation yield an adapter name; every other comm type
                        // leaves it empty, so no "via" part is appended.
                        switch (e.CurrentItem.System.Controller.CommType)
                        {
                            case CommType.J1939:
                                // Reads the description of the selected VCI through the concrete
                                // ConnectionViewModel's adapter view model.
                                adapterType = ((_connectionViewModel as ConnectionViewModel).AdapterVM.SelectedVCI.VCIDetails.Description);
                                break;
                            case CommType.J1708:
                                break;
                            case CommType.Simulation:
                                adapterType = (Application.Current.Resources["Simulator"] as string);
                                break;
                            case CommType.WiFi:
                                break;
                            case CommType.FileSimulator:
                                break;
                            default:
                                break;
                        }
                        // For a J1939 adapter named "USB-Link", the text becomes the
                        // connected-with text, a space, and the via resource formatted with
                        // "USB-Link".
                        if (!string.IsNullOrEmpty(adapterType))
                        {
                            connectionStatus += " " + string.Format(Application.Current.Resources["CONNTECTED_VIA"] as string, adapterType);
                        }
                    }
                    // Assigned once after the whole text is composed, so bindings see one change
                    // and no partial string.
                    ConnectionStatus = connectionStatus;
                }
                else if (e.CurrentStatus == EvsaNia.ViewModels.ConnectionStatus.Disconnected)
                {
                    ConnectionStatus = System.Convert.ToString(Application.Current.Resources["EQUIPMENTDISCONNECTED"]);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }

        /// <summary>
        /// Only the disconnected text is refreshed on a language change; a connected status keeps
        /// its old language until the next ConnectionChanged.
        /// </summary>
        void Instance_LanguageChangedEvent(object sender, System.EventArgs e)
        {
            if (ConnectedItem == null)
                ConnectionStatus = System.Convert.ToString(Application.Current.Resources["EQUIPMENTDISCONNECTED"]);
        }
        #endregion
    }
}
