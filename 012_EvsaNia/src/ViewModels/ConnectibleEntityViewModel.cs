using Applications.Core;
using Applications.Core.ViewModels;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class ConnectibleEntityViewModel : CollectionItemViewModel, IConnectibleEntityViewModel, ICloneable
    {
        private ObservableCollection<ConnectibleEntityViewModel> _items;

        public event EventHandler<RunLocationChangeEventArgs> RunLocationChanged = (o, e) => { };

        #region IConnectibleEntityViewModel implementation
        private bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetPropertyValue(ref _isConnected, value);
        }

        public UserVehicleAccessSession AccessSession { get; set; }

        private bool _showExpander = true;

        public bool ShowExpander
        {
            get => _showExpander;
            set => SetPropertyValue(ref _showExpander, value);
        }

        private RunLocation _runLocation;
        public RunLocation CurrentRunLocation
        {
            get => _runLocation;
            set
            {
                SetPropertyValue(ref _runLocation, value);
                RunLocationChanged(this, new RunLocationChangeEventArgs(value));

                // Update the title.
                if (this.IsAutoScanned)
                {
                    switch (value)
                    {
                        case RunLocation.Unknown:
                            break;
                        case RunLocation.BootLoader:
                            object controllerName = null;
                            this._system?.Controller?.SystemIdentifiers.TryGetValue("ControllerName", out controllerName);
                            string title = (controllerName as ParameterValue)?.Value?.ToString();
                            if (string.IsNullOrEmpty(title))
                            {
                                title = _system?.Title;
                            }
                            DisplayTitle = $"{title} {(global::System.Windows.Application.Current.Resources["RUNLOCATIONBOOT"])}";
                            ShowExpander = false;
                            break;
                        case RunLocation.MainApp:
                            if (_system is not null)
                            {
                                DisplayTitle = _system.Title;
                            }
                            ShowExpander = true;
                            break;
                    }
                    NotifyPropertyChanged(nameof(IsItemsCountVisible));
                }
            }
        }

        public bool IsAutoScanned { get; private set; }

        public bool ShowItemsCount { get; set; }

        public bool IsItemsCountVisible => ShowItemsCount && RunLocation.MainApp == CurrentRunLocation && Items is not null && 0 < Items.Count;

        public ReadOnlyObservableCollection<ConnectibleEntityViewModel> Items { get; private set; }

        private bool _hasDetails;
        public bool HasDetails
        {
            get => _hasDetails;
            set
            {
                SetPropertyValue(ref _hasDetails, value);
            }
        }

        private string _displayTitle = string.Empty;

        public string DisplayTitle
        {
            get => _displayTitle;
            set
            {
                SetPropertyValue(ref _displayTitle, value);
            }
        }

        private IVehicleSystem _system;

        public IVehicleSystem System
        {
            get => _system;
            private set
            {
                SetPropertyValue(ref _system, value);
                if (value is not null)
                    DisplayTitle = _system.Title;

                UpdateIcon();
            }
        }

        private String _connectDisconnectButtonText = string.Empty;

        public String ConnectDisconnectButtonText
        {
            get { return _connectDisconnectButtonText; }
            set { SetPropertyValue(ref _connectDisconnectButtonText, value); }
        }

        private string _iconUnicode = "\uE002";
        public string IconUnicode
        {
            get => _iconUnicode;
            private set => SetPropertyValue(ref _iconUnicode, value);
        }

        public System.Windows.Input.ICommand ConnectDisconnectCommand { get; private set; }
        #endregion IConnectibleEntityViewModel implementation

        #region SystemViewModelFactory
        private ISystemViewModel _controllerViewModel;

        public ISystemViewModel SystemViewModel
        {
            get { return _controllerViewModel; }
            private set
            {
                SetPropertyValue(ref _controllerViewModel, value);
                if (value is not null)
                {
                    ConnectionConfigurator = value.ConnectionConfigurator;
                }
            }
        }

        private static IControllerViewModelFactory _controllerViewModelFactory = new ControllerViewModelFactory();

        private IControllerConnectionConfigurator _connectionConfigurator;

        public IControllerConnectionConfigurator ConnectionConfigurator
        {
            get { return _connectionConfigurator; }
            set
            {
                SetPropertyValue(ref _connectionConfigurator, value);
                HasDetails = value is not null;
            }
        }

        #endregion SystemViewModelFactory
        private String _className = "ConnectibleEntityViewModel";

        #region Constructor
        // STEP X - Constructor
        public ConnectibleEntityViewModel(IVehicleSystem system,
            System.Windows.Input.ICommand connectDisconnectCommand,
            Boolean isAutoScanned = false,
            RunLocation primarySystemRunLocation = RunLocation.Unknown)
        {
            String methodName = "ConnectibleEntityViewModel";

            // STEP XX - Log method enter
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, methodName, new List<Argument>() { { new Argument() { Name = "system", Value = system, Type = nameof(IVehicleSystem) } },
                    { new Argument() { Name = "isAutoScanned", Value = isAutoScanned, Type = "bool" } } }));

            _items = new ObservableCollection<ConnectibleEntityViewModel>();
            Items = new ReadOnlyObservableCollection<ConnectibleEntityViewModel>(_items);
            this.System = system;
            ConnectDisconnectCommand = connectDisconnectCommand;
            IsAutoScanned = isAutoScanned;
            CurrentRunLocation = primarySystemRunLocation;

            if (system is not null)
            {
                if (system.Controller is not null)
                {
                    SystemViewModel = _controllerViewModelFactory.GetControllerViewModel(system.Controller);
                }

                // Populate system children
                foreach (IVehicleSystem childSystem in system.Children)
                {
                    _items.Add(new ConnectibleEntityViewModel(childSystem, connectDisconnectCommand, isAutoScanned, RunLocation.Unknown));
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, methodName));
        }
        #endregion Constructor

        #region Private Methods
        private void UpdateIcon()
        {
            try
            {
                if (System is not null && System.Controller is not null && !string.IsNullOrEmpty(System.Controller.SystemType))
                {
                    switch (System.Controller.SystemType)
                    {
                        case ControllerViewModelFactory.BP74E:
                        case "CANY2":
                        case "BMS":
                        case ControllerViewModelFactory.NEXUS:
                            IconUnicode = "\uE004";
                            break;
                        case "GEN45":
                        case "CYLADOR":
                            IconUnicode = "\uE003";
                            break;
                        case "ELFA3":
                            IconUnicode = "\uE005";
                            break;
                        case "ZENVAZA":
                            switch (System.Controller.DefaultSystemProductId)
                            {
                                case "BPD":
                                case "BQP":
                                case "BMZ":
                                    IconUnicode = "\uE005";
                                    break;
                            }
                            break;
                        case "GTIS5":
                            switch (System.Controller.SystemId)
                            {
                                case "GTIS5_LORNETIA":
                                    IconUnicode = "\uE015";
                                    break;
                                default:
                                    IconUnicode = "\uE002";
                                    break;
                            }
                            break;
                        default:
                            IconUnicode = "\uE002";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, nameof(UpdateIcon), exception: ex), LogLevel.Error);
            }
        }
        #endregion Private Methods

        #region Public Methods
        public object Clone()
        {
            IVehicleSystem clonedSystem = ((ICloneable)this.System).Clone() as IVehicleSystem;
            return new ConnectibleEntityViewModel(clonedSystem, this.ConnectDisconnectCommand, this.IsAutoScanned, this.CurrentRunLocation)
                {
                    ShowExpander = this.ShowExpander,
                    ShowItemsCount = this.ShowItemsCount,
                    HasDetails = this.HasDetails,
                    DisplayTitle = this.DisplayTitle,
                    ConnectDisconnectButtonText = this.ConnectDisconnectButtonText,
                    IconUnicode = this.IconUnicode,
                    ConnectionConfigurator = this.ConnectionConfigurator
                };
        }
        #endregion Public Methods
    }
}
