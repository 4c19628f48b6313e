using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Applications.Core;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common;
using Common.Models;
using MetadataServices.Models;

namespace EvsaNia.ViewModels
{
    public class ConnectionViewModel : CollectionItemViewModel, IConnectionViewModel
    {
        /// <summary>
        /// Gets or sets the view model for reflash feature.
        /// </summary>
        private ReflashViewModel _reflashViewModel;

        /// <summary>
        /// Gets or sets a value indicating whether reflash is in progress.
        /// </summary>
        private bool _isReflashInProgress;

        /// <summary>
        /// Gets the view model for the dialog service.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Gets or sets a value indicating whether the connection is ready for use.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Gets or sets a value indicating whether the connection is being changed 
        /// and not ready for use.
        /// </summary>
        private bool _isOperationInProgress;
        
        /// <summary>
        /// Gets or sets the cancellation token source.
        /// </summary>
        private CancellationTokenSource _autoScanCancellationTokenSource;

        /// <summary>
        /// Gets or sets the last detected connection mode.
        /// </summary>
        private CommServices.Services.Comms.CommType _lastDetectedConnectionMode;

        /// <summary>
        /// Define name of the class.
        /// </summary>
        private string _className = "ConnectionViewModel";

        /// <summary>
        /// This member variable stores the available items based on connection mode
        /// supplied.
        /// </summary>
        private Dictionary<CommType, ObservableCollection<ConnectibleEntityViewModel>> _connectableItems =
            new Dictionary<CommType, ObservableCollection<ConnectibleEntityViewModel>>();

        /// <summary>
        /// Gets or sets the instance of User vehicle access history.
        /// </summary>
        private readonly UserVehicleAccessSessions _userVehicleAccessSessions =
            new UserVehicleAccessSessions();

        #region --- Public Definitions ---

        /// <summary>
        /// Raised when the connection status is going to change.
        /// </summary>
        public event EventHandler<ConnectionStatusChangingEventArgs> ConnectionChanging = 
            (o, e) => { };

        /// <summary>
        /// Raised when the connection status has changed.
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionChanged = 
            (o, e) => { };
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionViewModel"/> class.
        /// </summary>
        public ConnectionViewModel()
        {
            var functionName = "ConnectionViewModel";

            this.FilterVM = new SearchSortFilterConnectibleItemsViewModel();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            if (ApplicationContext.ServiceLocator.TryGetInstance<AdapterViewModel>(out AdapterViewModel adapterViewModel))
            {
                this.AdapterVM = adapterViewModel;
            }

            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogService))
            {
                _dialogService = dialogService;
            }
            else
            {
                // If no dialog service is registered, a ZenvivanDialogService is created so that
                // _dialogService is never null.
                _dialogService = new ZenvivanDialogService();
            }

            if (ApplicationContext.ServiceLocator.TryGetInstance<ReflashViewModel>(out ReflashViewModel reflashViewModel))
            {
                _reflashViewModel = reflashViewModel;
            }

            this.CurrentLanguage = EvsaNia.Common.GlobalData.SelectedLanguage;
            // The read-only view wraps _activeSystems, so the binding sees every later Clear and
            // append.
            this.ActiveSystems = new ReadOnlyObservableCollection<ConnectibleEntityViewModel>(_activeSystems);

            this.ConnectDisconnectCommand = new RelayCommand(Execute_ConnectDisconnect, CanExecute_ConnectDisconnect);
            this.DisconnectAllCommand = new RelayCommand(Execute_DisconnectAll, CanExecute_DisconnectAll);
            this.AutoScanCommand = new RelayCommand(Execute_AutoScan, CanExecute_AutoScan);
            this.StopScanCommand = new RelayCommand(Execute_StopAutoScan, CanExecute_StopAutoScan);

            // The scan status handler is attached for the lifetime of this view model; no code
            // here detaches it.
            VelriVex.DiagnosticAPIs.Instance.ConnectionService
                .VehicleSystemScanStatusChanged += this.ConnectionService_VehicleSystemScanStatusChanged;

            // The read-only wrapper shows later changes to _connectedItems, because it wraps the
            // list and does not copy it.
            this.ConnectedItems = new ReadOnlyCollection<ConnectibleEntityViewModel>(_connectedItems);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        #region --- Public Properties ---

        /// <summary>
        /// Gets or sets the value for IsSilent attached dependency property.
        /// </summary>
        public const string IsSilentAttachedPropertyName = "IsSilent";

        /// <summary>
        /// This member variable stores the connected items list.
        /// </summary>
        private List<ConnectibleEntityViewModel> _connectedItems =
            new List<ConnectibleEntityViewModel>();

        /// <summary>
        /// This member variable stores the list of all connected items.
        /// </summary>
        public ReadOnlyCollection<ConnectibleEntityViewModel> ConnectedItems { get; private set; }

        /// <summary>
        /// Gets or sets the current language in the application.
        /// </summary>
        private string CurrentLanguage { get; set; }

        /// <summary>
        /// This member variable stores the readonly collection of connectivity items.
        /// </summary>
        private ReadOnlyObservableCollection<ConnectibleEntityViewModel> _items;

        /// <summary>
        /// Gets or sets the readonly collection of adapter items.
        /// </summary>
        public ReadOnlyObservableCollection<ConnectibleEntityViewModel> Items
        {
            get { return _items; }
            set
            {
                SetPropertyValue(ref _items, value, 
                notifyOnPropertyChange: true, 
                propertyName: "Items",
                trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variable stores the device items.
        /// </summary>
        private ReadOnlyObservableCollection<ConnectibleEntityViewModel> _images;

        /// <summary>
        /// Gets or sets the collection of available images.
        /// </summary>
        public ReadOnlyObservableCollection<ConnectibleEntityViewModel> Images
        {
            get
            {
                return _images;
            }

            set
            {
                SetPropertyValue(ref _images, value,
                    notifyOnPropertyChange: true,
                    propertyName: "Images",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// Gets or sets the value for the adpater view model.
        /// </summary>
        private AdapterViewModel _adapterViewModel;

        /// <summary>
        /// Gets or sets the view model for the adapter area.
        /// </summary>
        public AdapterViewModel AdapterVM
        {
            get { return _adapterViewModel; }

            set
            {
                SetPropertyValue(ref _adapterViewModel, value,
                    notifyOnPropertyChange: true,
                    propertyName: "AdapterVM",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variable stores the search, sort and filter view model.
        /// </summary>
        private SearchSortFilterConnectibleItemsViewModel _filterViewModel;

        /// <summary>
        /// Gets or sets the view model for search, sort and filter.
        /// </summary>
        public SearchSortFilterConnectibleItemsViewModel FilterVM
        {
            get { return _filterViewModel; }

            set
            {
                SetPropertyValue(ref _filterViewModel, value,
                    notifyOnPropertyChange: true,
                    propertyName: "FilterVM",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// Gets or sets the value of AlertNotificationViewModel that needs to be
        /// displayed for High-Level vehicle system scan result.
        /// </summary>
        private AlertNotificationViewModel _resultStatus;

        /// <summary>
        /// Gets or sets the result status notification.
        /// </summary>
        public AlertNotificationViewModel ResultStatus
        {
            get
            {
                return _resultStatus;
            }

            set
            {
                SetPropertyValue(ref _resultStatus, value,
                    notifyOnPropertyChange: true,
                    propertyName: "ResultStatus",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// Gets or sets the value of ProgressNotificationViewModel that needs to be
        /// displayed for High-Level vehicle system scan result.
        /// </summary>
        private ProgressNotificationViewModel _progressStatus;

        /// <summary>
        /// Gets or sets the progress status notification.
        /// </summary>
        public ProgressNotificationViewModel ProgressStatus
        {
            get
            {
                return _progressStatus;
            }

            set
            {
                SetPropertyValue(ref _progressStatus, value,
                    notifyOnPropertyChange: true,
                    propertyName: "ProgressStatus",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// Gets or sets the currents scan state notification for
        /// High-Level Autoscan alongwith associated progress message.
        /// </summary>
        private VehicleSystemScanProgressStatus _currentAutoScanState;

        /// <summary>
        /// Gets or sets the current auto scan state.
        /// </summary>
        public VehicleSystemScanProgressStatus CurrentAutoScanState
        {
            get
            {
                return _currentAutoScanState;
            }

            set
            {
                SetPropertyValue(ref _currentAutoScanState, value,
                    notifyOnPropertyChange: true,
                    propertyName: "CurrentAutoScanState",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variable stores the connected item.
        /// </summary>
        private ConnectibleEntityViewModel _connectedItem;

        /// <summary>
        /// Gets a value indicating whether the ConnectedItem is 
        /// set or not i.e. connected to a system or not.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return ConnectedItem != null && ConnectedItem.IsConnected;
            }
        }

        /// <summary>
        /// Gets the value of ConnectibleEntityViewModel indicating that the currently
        /// connected item.
        /// </summary>
        public ConnectibleEntityViewModel ConnectedItem
        {
            get
            {
                return _connectedItem;
            }

            private set
            {
                SetPropertyValue(ref _connectedItem, value,
                    notifyOnPropertyChange: true,
                    propertyName: "ConnectedItem",
                    trackDirtyState: false);
                // Must run after the field is set, because the registration depends on the new
                // item's connection state and CommType.
                UpdateConnectionStatusRegistration(value);
                // Requery the commands because CanConnect and CanDisconnect depend on
                // ConnectedItem.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// This member variable stores the simulator mode check status.
        /// </summary>
        private bool _isSimulatorModeChecked;

        /// <summary>
        /// Gets or sets a value indicating whether the simulator mode is to be checked or
        /// unchecked.
        /// </summary>
        public bool IsSimulatorModeChecked
        {
            get
            {
                return _isSimulatorModeChecked;
            }

            set
            {
                // The mode change and list rebuild run only on a real change, so setting the same
                // value again keeps the current lists and connection.
                if (_isSimulatorModeChecked != value)
                {
                    SetPropertyValue(ref _isSimulatorModeChecked, value,
                    notifyOnPropertyChange: true,
                    propertyName: "IsSimulatorModeChecked",
                    trackDirtyState: false);
                
                    // GlobalData.DemoMode must be updated before the refresh, because
                    // RefreshConnectableItems reads it to choose Simulator or Actual.
                    EvsaNia.Common.GlobalData.DemoMode = this.IsSimulatorModeChecked;
                    this.RefreshConnectableItems();
                }
            }
        }

        /// <summary>
        /// This member variable stores the flag whether the Simulator Mode 
        /// can be enabled/disabled or not.
        /// </summary>
        private bool _isSimulatorModeEnabled = true;

        /// <summary>
        /// Gets or sets a value indicating whether the simulator mode can be enabled or 
        /// disabled.
        /// </summary>
        public bool IsSimulatorModeEnabled
        {
            get
            {
                return _isSimulatorModeEnabled;
            }

            set
            {
                SetPropertyValue(ref _isSimulatorModeEnabled, value,
                notifyOnPropertyChange: false,
                propertyName: "IsSimulatorModeEnabled",
                trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variable stores the flag whether the auto scan operation,
        /// in progress or not.
        /// </summary>
        private bool _isAutoScanInProgress;

        /// <summary>
        /// Gets or sets a value indicating whether the Auto Scan operation,
        /// is in progress or not.
        /// </summary>
        public bool IsAutoScanInProgress
        {
            get
            {
                return _isAutoScanInProgress;
            }

            set
            {
                SetPropertyValue(ref _isAutoScanInProgress, value,
                notifyOnPropertyChange: true,
                propertyName: "IsAutoScanInProgress",
                trackDirtyState: false);
            }
        }
        #endregion

        /// <summary>
        /// Method to update the timer and connection handlers.
        /// </summary>
        /// <param name="value">Old connection item.</param>
        private void UpdateConnectionStatusRegistration(ConnectibleEntityViewModel value)
        {
            var functionName = "UpdateConnectionStatusRegistration";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Entered ", _className, functionName));

            // Always detach first, so repeated ConnectedItem assignments never leave more than one
            // subscription.
            VelriVex.DiagnosticAPIs.Instance.ConnectionService
                .ConnectionStatusChanged -= this.ConnectionService_ConnectionStatusChanged;
          
            // Only a live connection in CommType.Actual listens for lost connections; simulator
            // and image connections do not watch connection status.
            if (value != null && value.IsConnected && value.System != null 
                && value.System.Controller != null 
                && value.System.Controller.CommType == CommServices.Services.Comms.CommType.Actual)
            {
                VelriVex.DiagnosticAPIs.Instance.ConnectionService
                     .ConnectionStatusChanged += this.ConnectionService_ConnectionStatusChanged;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Exiting ", _className, functionName));
        }

        /// <summary>
        /// Handler method for ConnectionService ConnectionStatusChange Event.
        /// </summary>
        /// <param name="sender">Event Sender.</param>
        /// <param name="e">Arguments for Connection Status.</param>
        private void ConnectionService_ConnectionStatusChanged(
            object sender, IConnectionEventArgs e)
        {
            var functionName = "ConnectionService_ConnectionStatusChanged";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
             "Entered ",
                _className, functionName));

            // Connected_Down means the connection to the live system dropped; the user sees a
            // modal critical-error dialog before the item is disconnected.
            if (e != null && ECUConnectionStatus.Connected_Down == e.ConnectionStatus && this.ConnectedItem != null)
            {
                var connectionMessageDialogViewModel = new ConnectionProgressViewModel(
                    VelriVex.DiagnosticAPIs.Instance.ConnectionService,
                    this.ConnectedItem,
                    MessageType.CriticalError)
                {
                    DialogTitle = Application.Current.Resources["CONNECTION_LOST_STRING"] as string
                };

                connectionMessageDialogViewModel.OverrideButtonVisibility(DialogResult.Cancel, true);
                connectionMessageDialogViewModel.OverrideButtonDisplayText(DialogResult.Cancel,
                    Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);
                const uint overallError = 0x1010102;
                connectionMessageDialogViewModel.ErrorCode = (int)overallError;

                connectionMessageDialogViewModel.Message = Application.Current.Resources["ADAPTER_DISCONNECT_CONNECTION_LOST"] as string;

                IActivityLogger activityLogger = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>();

                activityLogger.Log("Connection", connectionMessageDialogViewModel.Message,
                    $"{connectionMessageDialogViewModel.ErrorCode}");

                _dialogService.CreateDialog(connectionMessageDialogViewModel).ShowDialog();

                // Disconnect runs after the dialog closes, because ShowDialog blocks until then.
                Disconnect(this.ConnectedItem);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Exiting ", _className, functionName));
        }

        /// <summary>
        /// Gets or sets the command to connect or disconnect a VCI/Simulator.
        /// </summary>
        public ICommand ConnectDisconnectCommand { get; private set; }

        /// <summary>
        /// Gets or sets the command to disconnect all connections.
        /// </summary>
        public ICommand DisconnectAllCommand { get; private set; }

        /// <summary>
        /// Gets or sets the command to perform auto scan operation
        /// on detected VCI/Simulator.
        /// </summary>
        public ICommand AutoScanCommand { get; private set; }

        /// <summary>
        /// Gets or sets the command to stop the ongoing scanning operation.
        /// </summary>
        public ICommand StopScanCommand { get; private set; }

        /// <summary>
        /// This member variable stores the current auto scan state.
        /// </summary>
        private string _currentAutoscanStatus = string.Empty;

        /// <summary>
        /// Gets or sets the current Auto Scan status.
        /// </summary>
        public string CurrentAutoscanStatus
        {
            get
            {
                return _currentAutoscanStatus;
            }

            set
            {
                SetPropertyValue(ref _currentAutoscanStatus, value,
                    notifyOnPropertyChange: true,
                    propertyName: "CurrentAutoscanStatus",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variable stores the auto scanned systems observable collection.
        /// </summary>
        private ObservableCollection<ConnectibleEntityViewModel> _activeSystems =
            new ObservableCollection<ConnectibleEntityViewModel>();

        /// <summary>
        /// Gets or sets the list of vehicle systems discovered after  
        /// performing Auto Scan operation.
        /// </summary>
        public ReadOnlyObservableCollection<ConnectibleEntityViewModel> ActiveSystems
        {
            get;
            private set;
        }

        #region --- Function Key Pane ---

        /// <summary>
        /// Method to refresh updated SupportList.
        /// </summary>
        private void RefreshConnectableItems()
        {
            var functionName = "RefreshConnectableItems";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            CommType currentCommType = EvsaNia.Common.GlobalData.DemoMode ?
                CommType.Simulator : CommType.Actual;

            // The lists are rebuilt only when the mode differs from the last one used; reselecting
            // the screen in the same mode keeps the items and the auto-scan results.
            if (currentCommType != _lastDetectedConnectionMode)
            {
                // Item lists are cached per CommType in _connectableItems, so switching back to a
                // mode reuses the same item instances with their state.
                var commList = TryAddingConnectibleItems(currentCommType);
                this.Items = new ReadOnlyObservableCollection<ConnectibleEntityViewModel>(commList);

                var imageCommList = TryAddingConnectibleItems(CommType.Image);
                Images = new ReadOnlyObservableCollection<ConnectibleEntityViewModel>(imageCommList);

                // Changing mode drops the current connected item and the auto-scan results,
                // because they belong to the previous mode.
                this.ConnectedItem = null;
                _activeSystems.Clear();

                // Must be set after the lists are rebuilt; AutoScan and Connect use this value as
                // their CommType.
                _lastDetectedConnectionMode = currentCommType;

                // FilterVM is updated on the dispatcher, because Items is bound to the UI.
                this.TryInvokeActiveDispatcher(
                    () =>
                    {
                        this.FilterVM.UpdateConnectibleItems(this.Items);
                    });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Helper method to check whether we have required command type items or not.
        /// If yes then we will use the same otherwise we will create new collection and
        /// add the items required.
        /// </summary>
        /// <param name="currentCommType">Type fo connection mode.</param>
        /// <returns>Connectible Item collection added with the vehicle systems.</returns>
        private ObservableCollection<ConnectibleEntityViewModel> TryAddingConnectibleItems(
            CommType currentCommType)
        {
            var functionName = "TryAddingConnectibleItems";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            // TryGetValue leaves commList null when the mode has no cache entry; the supported
            // systems are then fetched once and cached.
            _connectableItems.TryGetValue(currentCommType, out var commList);

            if (commList == null)
            {
                var currentSupportedSystems = VelriVex.DiagnosticAPIs.Instance
                .ConnectionService
                .GetAllSupportedSystems(currentCommType);

                commList = new ObservableCollection<ConnectibleEntityViewModel>();

                BuildConnectibleItems(commList, currentSupportedSystems);

                _connectableItems.Add(currentCommType, commList);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));

            return commList;
        }

        /// <summary>
        /// This API builds connectible items by looping through all vehicle systems and
        /// corresponding supported languages.
        /// </summary>
        /// <param name="isAutoConnect">Whether the Connectible Items are
        /// for Auto Connect section or Manual Connect section.</param>
        /// <param name="primarySystemRunLocation">Display where the current system
        /// is connected at.</param>
        /// <param name="items">Current collection of connectible items.</param>
        /// <param name="vehicleSystems">List of supported vehicle systems.</param>
        /// <param name="showItemsCount">Whether to Show count of ECUs enumerated
        /// corresponding to respective system.</param>
        private void BuildConnectibleItems(ObservableCollection<ConnectibleEntityViewModel> items,
            List<IVehicleSystem> vehicleSystems, bool isAutoConnect = false,
            RunLocation primarySystemRunLocation = RunLocation.None, bool showItemsCount = false)
        {
            var functionName = "BuildConnectibleItems";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            if (vehicleSystems != null)
            {
                // The stored access history is merged into the shared _userVehicleAccessSessions,
                // so items created earlier and holding an existing session object see the new
                // times.
                var accessSessions = VelriVex.DiagnosticAPIs.Instance.UserMetadataService.GetUserVehicleAccessSessions(EvsaNia.Common.GlobalData.UserName);

                if (accessSessions != null)
                {
                    _userVehicleAccessSessions.UserName = accessSessions.UserName;
                    foreach (var session in accessSessions.VehicleAccessSession)
                    {
                        // An existing session object is updated in place rather than replaced,
                        // because items may already refer to it.
                        if (_userVehicleAccessSessions.VehicleAccessSession.TryGetValue(
                            session.Key, out UserVehicleAccessSession accessSession))
                        {
                            accessSession.LastConnectedAt = session.Value.LastConnectedAt;
                            accessSession.LastDisconnectedAt =
                                session.Value.LastDisconnectedAt;
                        }
                        else
                        {
                            _userVehicleAccessSessions.AddOrUpdate(session.Value);
                        }
                    }
                }

                foreach (IVehicleSystem vehicleSystem in vehicleSystems)
                {
                    var item = new ConnectibleEntityViewModel(vehicleSystem, this.ConnectDisconnectCommand,
                            isAutoConnect, primarySystemRunLocation);
                    item.ShowItemsCount = showItemsCount;

                    // Matched by the controller's SystemId; items without stored history get no
                    // AccessSession until their first successful connect.
                    if (_userVehicleAccessSessions != null && _userVehicleAccessSessions
                            .VehicleAccessSession.TryGetValue(vehicleSystem.Controller.SystemId,
                            out UserVehicleAccessSession session))
                    {
                        item.AccessSession = session;
                    }

                    // The collection is appended to without clearing; callers that need a fresh
                    // list must clear it first, as AutoScan does for _activeSystems.
                    items.Add(item);
                }
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }
        #endregion

        #region --- Pane Layout ---

        /// <summary>
        /// This member variable stores the number of rows to be occupied by the Manual
        /// Connection Pane.
        /// </summary>
        private int _manualConnectionPaneRowSpan = 1;

        /// <summary>
        /// Gets the number of rows to be occupied by the Manual Connection Pane.
        /// </summary>
        public int ManualConnectionPaneRowSpan
        {
            get
            {
                return _manualConnectionPaneRowSpan;
            }

            private set
            {
                SetPropertyValue(ref _manualConnectionPaneRowSpan, value,
                    notifyOnPropertyChange: true,
                    propertyName: "ManualConnectionPaneRowSpan",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variables stores the number of columns to be occupied by the
        /// Background Image Pane.
        /// </summary>
        private int _backgroundImageColumnSpan = 3;

        /// <summary>
        /// Gets the number of columns to be occupied by the Background Image Pane.
        /// </summary>
        public int BackgroundImageColumnSpan
        {
            get
            {
                return _backgroundImageColumnSpan;
            }

            private set
            {
                SetPropertyValue(ref _backgroundImageColumnSpan, value,
                    notifyOnPropertyChange: true,
                    propertyName: "BackgroundImageColumnSpan",
                    trackDirtyState: false);
            }
        }

        /// <summary>
        /// This member variable stores flag for AS Pane visibility.
        /// </summary>
        private bool _isAutoScannedSystemsPaneVisible = true;

        /// <summary>
        /// Gets or sets a value indicating whether the Auto Scanned Systems Pane is
        /// to be made visible or not.
        /// </summary>
        public bool IsAutoScannedSystemsPaneVisible
        {
            get
            {
                return _isAutoScannedSystemsPaneVisible;
            }

            set
            {
                SetPropertyValue(ref _isAutoScannedSystemsPaneVisible, value,
                    notifyOnPropertyChange: true,
                    propertyName: "IsAutoScannedSystemsPaneVisible",
                    trackDirtyState: false);
            }
        }
        #endregion

        #region --- Base Overrides Methods ---

        /// <summary>
        /// API invoked when the current isSelected value changes.
        /// </summary>
        /// <param name="currentIsSelectedValue">Current IsSelected value
        /// to be used to perform iniialization activities.</param>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            var functionName = "OnIsSelectedChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument()
                    {
                        Name = "currentIsSelectedValue",
                        Value = currentIsSelectedValue,
                        Type = "bool",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                    _className, functionName, arguments));
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                // The adapter list loads only on the first selection, so adapters are never added
                // to AdapterVM.VCIList twice.
                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        this.LoadVCIList();
                        // Set after LoadVCIList returns, so if it throws, the next selection tries
                        // again.
                        _isInitialized = true;
                    }
                }

                // Every selection refreshes the lists, but RefreshConnectableItems rebuilds them
                // only when the mode has changed.
                if (currentIsSelectedValue)
                {
                    this.RefreshConnectableItems();
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR,
                    "Exception occurred ", this._className,
                    functionName, null, null, exception), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Loads the VCI list in Application Level.
        /// </summary>
        private void LoadVCIList()
        {
            var functionName = "LoadVCIList";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            List<IVehicleCommunicationInterface> installedVCIs =
                VelriVex.DiagnosticAPIs.Instance.ConnectionService.GetInstalledVCIs();

            EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue(
                "SelectedAdapter", out Preference adapterPreference);

            // If several adapters match the saved description, the last one becomes PreferredVCI.
            foreach (var vci in installedVCIs)
            {
                this.AdapterVM.VCIList.Add(vci);
                if (adapterPreference != null && vci.VCIDetails.Description.Equals(adapterPreference.Value))
                {
                    this.AdapterVM.PreferredVCI = vci;
                }
            }

            // The service gets AdapterVM.SelectedVCI, not the PreferredVCI set above.
            VelriVex.DiagnosticAPIs.Instance.ConnectionService
                .SetActiveVCI(this.AdapterVM.SelectedVCI);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Invoked when the a ServiceLocator Service has changed.
        /// </summary>
        /// <param name="sender"> Object Sender.</param>
        /// <param name="eventArgs">Service Changed Event Arguments.</param>
        protected override void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs)
        {
            var functionName = "OnServiceLocatorServiceChanged";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            base.OnServiceLocatorServiceChanged(sender, eventArgs);

            if (eventArgs != null && eventArgs.ServiceKey.Equals(new ServiceKey<ReflashViewModel>()))
            {
                this._reflashViewModel = eventArgs.NewService as ReflashViewModel;
                this.UpdateReflashEventHandlers();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Updates the event handlers of reflash.
        /// </summary>
        private void UpdateReflashEventHandlers()
        {
            var functionName = "UpdateReflashEventHandlers";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Entered ", this._className, functionName));

            if (null != this._reflashViewModel)
            {
                // Removing the handlers before adding them keeps exactly one subscription each,
                // even when this runs more than once for the same instance.
                this._reflashViewModel.ReflashStarted -= 
                    this.OnReflashStateUpdate;
                this._reflashViewModel.ReflashFinished -=
                    this.OnReflashStateUpdate;
                this._reflashViewModel.ReflashStarted +=
                    this.OnReflashStateUpdate;
                this._reflashViewModel.ReflashFinished +=
                    this.OnReflashStateUpdate;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Handler method invoked when reflash is started or finished.
        /// </summary>
        /// <param name="sender">Event Sender (Reflash ViewModel).</param>
        /// <param name="e">Event Arguments.</param>
        private void OnReflashStateUpdate(object sender, EventArgs e)
        {
            var functionName = "OnReflashStateUpdate";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            // Reflash state is part of CanConnect and CanDisconnect, so the commands must requery
            // when it changes.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }
        #endregion

        #region --- Execute/CanExecutes ---

        /// <summary>
        /// Method to Determine if the Stop Scan command can be executed.
        /// </summary>
        /// <param name="obj">Command Parameter</param>
        /// <returns>True, if it can be executed.</returns>
        private bool CanExecute_StopAutoScan(object obj)
        {
            // A scan can be stopped only while its token source exists and has not been cancelled
            // yet.
            return _autoScanCancellationTokenSource != null &&
                !_autoScanCancellationTokenSource.IsCancellationRequested;
        }

        /// <summary>
        /// Handler method for Cancel Auto Scan Operation.
        /// </summary>
        /// <param name="obj">Command invokers parameter.</param>
        private void Execute_StopAutoScan(object obj)
        {
            var functionName = "Execute_StopAutoScan";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Entered ", this._className, functionName));

            if (_autoScanCancellationTokenSource != null)
            {
                // Cancel only signals the token; the flags and the token source are reset when
                // ScanVehicleSystemAsync returns in AutoScan.
                _autoScanCancellationTokenSource.Cancel();
                this.ResultStatus = null;
                this.ProgressStatus = new ProgressNotificationViewModel(
                    "Canceling Auto Scan operation", true);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Exiting ", this._className, functionName));
        }

        /// <summary>
        /// Handler method for Auto Scan operation.
        /// </summary>
        /// <param name="obj">Command Parameter</param>
        private async void Execute_AutoScan(object obj)
        {
            var functionName = "Execute_AutoScan";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Entered ", this._className, functionName));

            // Checked again, because the command can be run without a prior CanExecute query.
            if (CanExecute_AutoScan(obj))
            {
                await AutoScan(_lastDetectedConnectionMode);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,
                "Exiting ", this._className, functionName));
        }

        /// <summary>
        /// Method to Determine if the Auto Scan command can be executed.
        /// </summary>
        /// <param name="obj">Command Parameter</param>
        /// <returns>True, if it can be executed.</returns>
        private bool CanExecute_AutoScan(object obj)
        {
            return !_isOperationInProgress;
        }

        /// <summary>
        /// Method to Determine if the disconnect command can be executed.
        /// </summary>
        /// <param name="obj">Command Parameter</param>
        /// <returns>True, if present connection can be disconnected.</returns>
        private bool CanExecute_DisconnectAll(object obj)
        {
            return CanDisconnect(obj as ConnectibleEntityViewModel);
        }

        /// <summary>
        /// Method to Determine if the Connect/Disconnect command can be executed.
        /// </summary>
        /// <param name="obj">Command Parameter</param>
        /// <returns>True, if either be connected or disconnected.</returns>
        private bool CanExecute_ConnectDisconnect(object obj)
        {
            // One command serves both directions; it is enabled if the item can either connect or
            // disconnect.
            return CanDisconnect(obj as ConnectibleEntityViewModel) ||
                CanConnect(obj as ConnectibleEntityViewModel);
        }

        /// <summary>
        /// Determines whether the disconnect operation can be performed or not.
        /// </summary>
        /// <param name="connectibleItem">Connectible item against which the disconnect
        /// operation needs to be performed.</param>
        /// <param name="isSilentConnection">Indicates whether the connection to the
        /// corresponding item is to be performed in silent mode or not. In silent mode,
        /// all notification mechanisms are disabled.</param>
        /// <returns>Returns true if disconnect operation can be performed else false.
        /// </returns>
        public bool CanDisconnect(
            ConnectibleEntityViewModel connectibleItem,
            bool isSilentConnection = false)
        {
            if (connectibleItem != null && connectibleItem.IsConnected)
            {
                if (this._reflashViewModel == null ||
                    !this._reflashViewModel.IsReflashInProgress)
                {
                    // A silent caller may disconnect even while another operation is in progress.
                    return isSilentConnection || !_isOperationInProgress;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the connection operation can be performed or not.
        /// </summary>
        /// <param name="connectibleItem">Connectible item against which the 
        /// connection operation needs to be performed.</param>
        /// <param name="isSilentConnection">Indicates whether the connection to the
        /// corresponding item is to be performed in silent mode or not. In silent mode,
        /// all notification mechanisms are disabled.</param>
        /// <returns>Returns true if connection can be performed else false.</returns>
        public bool CanConnect(
            ConnectibleEntityViewModel connectibleItem,
            bool isSilentConnection = false)
        {
            if (connectibleItem != null && connectibleItem.System != null)
            {
                if (this._reflashViewModel == null ||
                    !this._reflashViewModel.IsReflashInProgress)
                {
                    // Outside silent mode only one item may be ConnectedItem at a time, so a
                    // second connect is refused until it is cleared.
                    return isSilentConnection ||
                        (this.ConnectedItem == null && !_isOperationInProgress);
                }
            }

            return false;
        }

        /// <summary>
        /// Implements Execute_DisconnectAll.
        /// </summary>
        /// <param name="obj">Invokes this so that,DisconnectAll can execcute.</param>
        private async void Execute_DisconnectAll(object obj)
        {
            var functionName = "Execute_DisconnectAll";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument()
                    {
                        Name = "obj",
                        Value = obj,
                        Type = "object",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                    _className, functionName, arguments));
            }

            // Disconnect the image (the work-order screen connects images as Simulated).
            if (this.ConnectedItem != null && this.ConnectedItem.System != null &&
                CommType.Simulated == this.ConnectedItem.System.Controller.CommType)
            {
                WorkOrderDashboardViewModel viewModel;
                if (Applications.Core.ApplicationContext.ServiceLocator.TryGetInstance<WorkOrderDashboardViewModel>(out viewModel))
                {
                    if (viewModel.IsImageConnected)
                    {
                        viewModel.DisconnectImage();
                    }
                }
            }
            else 
            {// Otherwise disconnect the vehicle system.
                var connectibleItem = obj as ConnectibleEntityViewModel;
                if (connectibleItem != null && CanExecute_ConnectDisconnect(obj) && connectibleItem.IsConnected)
                {

                    var args = new ConnectionStatusChangingEventArgs(connectibleItem,
                            ConnectionStatus.Connected, null,
                            ConnectionStatus.Disconnected);

                    ConnectionChanging.Invoke(this, args);

                    // Runs on a worker task so that the wait on ConnectionResetEvent does not
                    // block the UI thread.
                    await Task.Factory.StartNew(
                        () =>
                        {
                            // If user opts to fetch from controller, Connection will be frozen until workorder get fetch from controller.
                            // If user cancels then then only reset is called.

                            EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue(
                                "WorkOrderMode", out Preference preferenceValue);

                            // Same rule as in Execute_ConnectDisconnect: with WorkOrderMode set to
                            // true, the disconnect waits until a ConnectionChanging handler
                            // signals ConnectionResetEvent; a missing preference (a fresh profile) counts as off.
                            if (bool.TryParse(preferenceValue?.Value, out bool woMode) && woMode)
                            {
                                args.ConnectionResetEvent.WaitOne();
                            }

                            this.Disconnect(connectibleItem);
                        });
                }

                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Implements Execute_ConnectDisconnect.
        /// </summary>
        /// <param name="obj">Invokes this so that,Connect or Disconnect can execcute.</param>
        private async void Execute_ConnectDisconnect(object obj)
        {
            var functionName = "Execute_ConnectDisconnect";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                    {
                        new Argument()
                        {
                            Name = "obj",
                            Value = obj,
                            Type = "object",
                        },
                    };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                    _className, functionName, arguments));
            }

            var connectibleItem = obj as ConnectibleEntityViewModel;
            if (connectibleItem != null && CanExecute_ConnectDisconnect(obj))
            {
                if (connectibleItem.IsConnected)
                {
                    var args = new ConnectionStatusChangingEventArgs(connectibleItem,
                            ConnectionStatus.Connected, null,
                            ConnectionStatus.Disconnected);

                    ConnectionChanging.Invoke(this, args);

                    await Task.Factory.StartNew(
                        () =>
                        {
                            // If user opts to fetch from controller, Connection will be frozen until workorder get fetch from controller.
                            // If user cancels then then only reset is called.

                            EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue(
                                "WorkOrderMode", out Preference preferenceValue);

                            // When the WorkOrderMode preference is true, the disconnect waits
                            // until a ConnectionChanging handler signals ConnectionResetEvent; if
                            // no handler ever signals it, the wait never ends and the item stays
                            // connected. A missing preference (a fresh profile) counts as off.
                            if (bool.TryParse(preferenceValue?.Value, out bool woMode) && woMode)
                            {
                                args.ConnectionResetEvent.WaitOne();
                            }

                            this.Disconnect(connectibleItem);
                        });
                }
                else
                {
                    // Notify the observers that connection change is in progress.
                    ConnectionChanging.Invoke(this, new ConnectionStatusChangingEventArgs(ConnectedItem, ConnectionStatus.Disconnected, connectibleItem, ConnectionStatus.Connected));

                    await Connect(connectibleItem, _lastDetectedConnectionMode, isSilentConnection: false);
                }
            }
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }
        #endregion

        #region --- Helper Methods ---

        /// <summary>
        /// Disconnects any vehicle system that is connected for the corresponding
        /// connectible item.
        /// </summary>
        /// <param name="connectibleItem">Connection entity whose vehicle system is
        /// connected.</param>
        /// <param name="isSilentConnection">Indicates whether the connection to the
        /// corresponding item is to be performed in silent mode or not. In silent mode,
        /// all notification mechanisms are disabled.</param>
        public void Disconnect(ConnectibleEntityViewModel connectibleItem, bool isSilentConnection = false)
        {
            var functionName = "Disconnect";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            // Captured before any change so that ConnectionChanged reports the item that was
            // connected before this call.
            var previousItem = this.ConnectedItem;
            var connectionStatus = ConnectionStatus.Unknown;
            // CanDisconnect is false during a reflash and for items that are not connected; the
            // access-history and event code after this block still runs in that case.
            if (CanDisconnect(connectibleItem, isSilentConnection))
            {
                try
                {
                    // Cleared in the finally block, so an exception from DisconnectSystem cannot
                    // leave later commands disabled.
                    _isOperationInProgress = true;

                    var selectedCommType = connectibleItem.System.Controller.CommType;

                    VelriVex.DiagnosticAPIs.Instance.ConnectionService
                        .DisconnectSystem(connectibleItem.System);
                    // A silent disconnect only tells the service to drop the system; the item
                    // keeps IsConnected and ConnectedItem stays unchanged.
                    if (!isSilentConnection)
                    {
                        // Only clear ConnectedItem when the item being disconnected is the current
                        // one; silent items disconnected here leave it alone.
                        if (connectibleItem == this.ConnectedItem)
                        {
                            this.ConnectedItem = null;
                        }

                        if (connectibleItem.SystemViewModel != null)
                        {
                            connectibleItem.SystemViewModel.Shutdown();
                        }

                        connectibleItem.IsConnected = false;
                        connectionStatus = ConnectionStatus.Disconnected;
                        connectibleItem.CurrentRunLocation = RunLocation.None;
                    }

                    var activityLog = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>() as ActivityLogger;
                    activityLog.LogConfig.ConnectionType = string.Empty;
                   
                    activityLog.LogConfig.ECUInfo = string.Empty;

                    activityLog.Log<string>("Connection",
                        "Disconnect:" + connectibleItem.DisplayTitle);
                }
                finally
                {
                    _isOperationInProgress = false;
                    // Always removed from _connectedItems, even if the service call threw.
                    _connectedItems.Remove(connectibleItem);
                }
            }

            // Silent disconnects raise no event and leave the access history unchanged.
            if (!isSilentConnection)
            {
                // The disconnect time is saved only when the item really ended up disconnected and
                // already has an access session.
                if (!connectibleItem.IsConnected && connectibleItem.AccessSession != null)
                {
                    connectibleItem.AccessSession.LastDisconnectedAt = DateTime.Now;
                    VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserVehicleAccessSession(
                        connectibleItem.AccessSession, EvsaNia.Common.GlobalData.UserName);
                }

                this.FilterVM.SortManualConnectibleItems();
                this.NotifyPropertyChanged("IsConnected");

                // The event is marshalled to the dispatcher because Disconnect can be called from
                // the worker task in the command handlers.
                this.TryInvokeActiveDispatcher(
                () =>
                {
                    this.ConnectionChanged.Invoke(this,
                    new ConnectionStatusChangedEventArgs(previousItem,
                    connectionStatus, this.ConnectedItem));
                });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Establishes a connection to a Vehicle System for a given  
        /// connectible entity.
        /// </summary>
        /// <param name="connectibleItem">A connectible entity that needs to be connected.
        /// </param>
        /// <param name="commType">Connection Mode.</param>
        /// <param name="isSilentConnection">Indicates whether the connection to the
        /// corresponding item is to be performed in silent mode or not. In silent mode,
        /// all notification mechanisms are disabled.</param>
        /// <returns>System connection result.</returns>
        public async Task<ISystemConnectionResult> Connect(
            ConnectibleEntityViewModel connectibleItem,
            CommServices.Services.Comms.CommType commType,
            bool isSilentConnection = false)
        {
            var functionName = "Connect";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));
            var previousItem = this.ConnectedItem;
            var connectionStatus = ConnectionStatus.Unknown;
            ISystemConnectionResult connectionResult = null;

            // Without an active adapter, an error dialog is shown and null is returned; CanConnect
            // is not evaluated and ConnectionChanged is not raised.
            if (VCIServiceRegistry.Instance.ActiveVCI == null)
            {
                var connectionMessageDialogViewModel = new ConnectionProgressViewModel(
                   VelriVex.DiagnosticAPIs.Instance.ConnectionService,
                   this.ConnectedItem,
                   MessageType.CriticalError)
                {
                    DialogTitle = Application.Current.Resources["CONNECTION_FAILED"] as string,
                    ErrorCode = 16842764,
                    Message = Application.Current.Resources["NO_ADAPTER_SELECTED"] as string
                };

                IActivityLogger activityLogger = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>();

                activityLogger.Log("Connection", connectionMessageDialogViewModel.Message,
                    $"{connectionMessageDialogViewModel.ErrorCode}");

                connectionMessageDialogViewModel.OverrideButtonDisplayText(DialogResult.Cancel,
                    Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);

                this._dialogService.CreateDialog(connectionMessageDialogViewModel).ShowDialog();
                return connectionResult;
            }

            // When CanConnect is false, no connection is tried; outside silent mode
            // ConnectionChanged is still raised with status Unknown.
            if (CanConnect(connectibleItem, isSilentConnection))
            {
                try
                {
                    // This flag blocks other connects, disconnects and scans until the finally
                    // block clears it, even if the service call throws.
                    _isOperationInProgress = true;

                    if (connectibleItem.System != null)
                    {
                        connectibleItem.System.Controller.CommType = commType;
                        if (connectibleItem.ConnectionConfigurator != null)
                        {
                            connectibleItem.ConnectionConfigurator
                                .SetConnectionConfiguration(connectibleItem.System.Controller);
                        }

                        var connectionModeDialogViewModel = new ConnectionProgressViewModel(
                            VelriVex.DiagnosticAPIs.Instance.ConnectionService,
                            connectibleItem, MessageType.Non_Error);

                        // The task is started before the modal dialog opens, so the connection
                        // runs while ShowDialog blocks; the dialog's CancellationToken lets the
                        // user cancel it.
                        var connectSystemTask =
                            VelriVex.DiagnosticAPIs.Instance.ConnectionService
                                .ConnectSystemAsync(connectibleItem.System,
                                connectibleItem.IsAutoScanned,
                                connectionModeDialogViewModel.CancellationToken);

                        // In silent mode no dialog is shown, so nothing can request cancellation
                        // and the await below simply waits for the connection to finish.
                        if (!isSilentConnection)
                        {
                            this._dialogService.CreateDialog(connectionModeDialogViewModel)
                                .ShowDialog();
                        }

                        connectionResult = await connectSystemTask;

                        connectibleItem.CurrentRunLocation =
                            connectionModeDialogViewModel.CurrentRunLocation;

                        // IsConnected follows the service result; a failed attempt leaves the item
                        // disconnected but it is still added to _connectedItems below.
                        connectibleItem.IsConnected = connectionResult.IsSuccess;
                        // Only a connection that is not silent becomes ConnectedItem; silent
                        // connections are tracked only in _connectedItems and by the IsSilent
                        // attached property.
                        if (connectibleItem.IsConnected && !isSilentConnection)
                        {
                            if (connectibleItem.SystemViewModel != null)
                            {
                                connectibleItem.SystemViewModel.Startup(
                                    connectibleItem.System);
                            }

                            // Setting ConnectedItem also re-registers the ConnectionStatusChanged
                            // handler, which is attached only for CommType.Actual.
                            this.ConnectedItem = connectibleItem;
                            connectionStatus = connectibleItem.IsConnected ?
                                ConnectionStatus.Connected : ConnectionStatus.Disconnected;
                        }

                        // Records whether this connection was silent, so other code can tell
                        // silent connections from ones the user made.
                        connectibleItem.TrySetAttachedPropertyValue(
                            IsSilentAttachedPropertyName,
                            isSilentConnection,
                            addIfNotExist: true);
                        _connectedItems.Add(connectibleItem);

                        var activityLog = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>() as ActivityLogger;
                        activityLog.LogConfig.ConnectionType = connectibleItem.System.Controller.CommType.ToString();

                        connectibleItem.System.Controller.SystemIdentifiers.TryGetValue("ControllerName", out object controllerName);
                        activityLog.LogConfig.ECUInfo = (controllerName as ParameterValue)?.Value.ToString();

                        activityLog.Log<string>("Connection",
                            "Connect:" + connectibleItem.DisplayTitle);
                    }
                }
                finally
                {
                    _isOperationInProgress = false;
                }
            }

            // Silent connections raise no property change or ConnectionChanged event and update no
            // access history.
            if (!isSilentConnection)
            {
                this.NotifyPropertyChanged("IsConnected");

                this.TryInvokeActiveDispatcher(
                () =>
                {
                    this.ConnectionChanged.Invoke(this,
                    new ConnectionStatusChangedEventArgs(previousItem,
                    connectionStatus, this.ConnectedItem));
                });

                // The access session's LastConnectedAt is stamped and saved only after a
                // successful connection; an item without a session gets a new one keyed by its
                // SystemId.
                if (this.ConnectedItem != null && this.ConnectedItem.IsConnected)
                {
                    if(this.ConnectedItem.AccessSession != null)
                    {
                        this.ConnectedItem.AccessSession.LastConnectedAt = DateTime.Now;
                    }
                    else
                    {
                        this.ConnectedItem.AccessSession = new UserVehicleAccessSession
                        {
                            SystemId = this.ConnectedItem.System.Controller.SystemId,
                            LastConnectedAt = DateTime.Now
                        };
                    }

                    VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserVehicleAccessSession(
                        this.ConnectedItem.AccessSession, EvsaNia.Common.GlobalData.UserName);
                    this.FilterVM.SortManualConnectibleItems();
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
            return connectionResult;
        }

        /// <summary>
        /// Perform Scan to discover for Vehicle System.
        /// </summary>
        /// <param name="commType">Connection Mode.</param>
        /// <returns>Awaitable task wrapper.</returns>
        public async Task AutoScan(CommType commType)
        {
            var functionName = "AutoScan";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = "commType",
                        Value = commType,
                        Type = "enum",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                    _className, functionName, arguments));
            }

            // Returns without scanning when an operation is in progress; callers are not told that
            // the scan was skipped.
            if (!_isOperationInProgress)
            {
                _isOperationInProgress = true;

                this.ProgressStatus = null;
                this.ResultStatus = null;

                // A new token source for each scan; StopScanCommand is enabled only while it is
                // not null.
                _autoScanCancellationTokenSource = new CancellationTokenSource();
                this.IsAutoScanInProgress = true;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();

                this.IsAutoScannedSystemsPaneVisible = true;
                // Previous results are cleared before scanning, because BuildConnectibleItems only
                // appends.
                _activeSystems.Clear();
                await VelriVex.DiagnosticAPIs.Instance.ConnectionService
                    .ScanVehicleSystemAsync(commType, 
                    _autoScanCancellationTokenSource.Token);

                // These resets run only if the scan task completes without throwing.
                _isOperationInProgress = false;

                _autoScanCancellationTokenSource = null;
                this.IsAutoScanInProgress = false;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Invoked when the Scan Vehicle System Operation changes.
        /// </summary>
        /// <param name="sender">Connection Service object.</param>
        /// <param name="e">Connection Service arguments indicating 
        /// Scan Vehicle system operation.</param>
        private void ConnectionService_VehicleSystemScanStatusChanged(
            object sender,
            IVehicleSystemScanStatusEventArgs e)
        {
            var functionName = "ConnectionService_VehicleSystemScanStatusChanged";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                    _className, functionName));

            // Scan status events arrive from the connection service while ScanVehicleSystemAsync
            // runs.
            this.CurrentAutoScanState = e.Status;

            var runLocation = RunLocation.None;
            this.CurrentAutoscanStatus = e.Status.ToString();
            switch (e.Status)
            {
                case VehicleSystemScanProgressStatus.None:
                    this.ProgressStatus = null;
                    break;

                case VehicleSystemScanProgressStatus.ScanningVehicleSystemStarts:
                    this.ProgressStatus = new ProgressNotificationViewModel(
                    Application.Current.Resources["SCANNINGVEHICLESYSTEMSTARTED"] as string, true);
                    break;

                case VehicleSystemScanProgressStatus.ScanningVehicleSystemInProgress:
                    this.ProgressStatus = new ProgressNotificationViewModel(
                    Application.Current.Resources["SCANNINGVEHICLESYSTEMINPROGRESS"] as string, true);
                    break;

                case VehicleSystemScanProgressStatus.CloudConnectionSucceeded:
                case VehicleSystemScanProgressStatus.CloudConnectionFailed:
                    // The run location is passed to the items built from DetectedSystems in this
                    // same event; other statuses build items with RunLocation.None.
                    runLocation = e.Status ==
                        VehicleSystemScanProgressStatus.CloudConnectionSucceeded ?
                        RunLocation.Cloud : RunLocation.Local;
                    this.ProgressStatus = null;
                    this.ResultStatus = null;
                    break;

                case VehicleSystemScanProgressStatus.NoSystemFound:
                    this.ResultStatus = new AlertNotificationViewModel(
                       Application.Current.Resources["NOVEHICLESYSTEMDETECTED"] as string,
                       NotificationAlertType.Non_Error);
                    this.ProgressStatus = null;

                    break;

                case VehicleSystemScanProgressStatus.IndividualSystemScanCompletedInProgressTrue:
                    this.ProgressStatus = new ProgressNotificationViewModel(
                       Application.Current.Resources["SCANNINGINDIVIDUALSYSTEMSTARTED"] as string, true);
                    break;

                case VehicleSystemScanProgressStatus.IndividualSystemScanCompletedInProgressFalse:
                    this.ProgressStatus = new ProgressNotificationViewModel(
                       Application.Current.Resources["SCANNINGINDIVIDUALSYSTEMSTARTED"] as string, true);
                    break;

                case VehicleSystemScanProgressStatus.SystemScanCompleted:
                    this.ProgressStatus = null;
                    this.ResultStatus = null;
                    break;

                case VehicleSystemScanProgressStatus.NoIndividualSystemFound:
                    this.ProgressStatus = null;
                    this.ResultStatus = new AlertNotificationViewModel(
                       Application.Current.Resources["NOINDIVIDUALSYSTEMDETECTED"] as string, NotificationAlertType.Non_Error);
                    break;

                case VehicleSystemScanProgressStatus.RequestAborted:
                    this.ProgressStatus = null;
                    // This status and the two below clear _isOperationInProgress before
                    // ScanVehicleSystemAsync returns, so other commands become available early.
                    _isOperationInProgress = false;
                    this.ResultStatus = new AlertNotificationViewModel(
                       Application.Current.Resources["SACNREQUESTABORTED"] as string,
                       NotificationAlertType.Non_Critical_Error);
                    break;

                case VehicleSystemScanProgressStatus.CloudConnectionInProgress:
                    this.ProgressStatus = null;
                    _isOperationInProgress = false;
                    break;

                case VehicleSystemScanProgressStatus.ModuleConnectionFailed:
                    this.ProgressStatus = null;
                    _isOperationInProgress = false;
                    this.ResultStatus = new AlertNotificationViewModel(
                       Application.Current.Resources["MODULECONNECTIONFAILED"] as string,
                       NotificationAlertType.Non_Critical_Error);
                    break;
            }
            // Detected systems are appended for any status that carries them; they are built for
            // auto-connect, with their item count shown.
            if (e.DetectedSystems != null)
            {
                BuildConnectibleItems(_activeSystems, e.DetectedSystems, true,
                    runLocation, true);
            }

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName));
        }

        /// <summary>
        /// Reset all Autoscanned Systems regardless the state.
        /// </summary>
        /// <returns>Whether reset successfull.</returns>
        public bool ResetAutoscannedSystems()
        {
            var functionName = "ResetAutoscannedSystems";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ",
                _className, functionName));

            bool couldClear = false;
            // Results are not cleared while a scan or connection is running, and false is returned
            // in that case.
            if (!_isOperationInProgress)
            {
                _activeSystems.Clear();
                couldClear = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ",
                _className, functionName, null, new ReturnValue { Type = "bool", Value = couldClear }));
            return couldClear;
        }
        #endregion
    }
}
