namespace EvsaNia.ViewModels
{
    using EvsaNia.Views;
    using EltaNia.Models.Feature;
    using EltaNia.Services;
    using Applications.Core;
    using Applications.Core.DataModel;
    using BaseServices.Models;
    using BaseServices.Services;
    using CommServices.Services;
    using global::Common;
    using global::Common.Models;
    using Dorvodor.Registration.Api;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics.Contracts;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Represents a FaultsDashBoardViewModel.
    /// </summary>
    /// <seealso cref="Applications.Core.SystemFeatureViewModel" />
    public class FaultsDashBoardViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// The connection view model
        /// </summary>
        private readonly IConnectionViewModel _connectionViewModel;

        /// <summary>
        /// The timer
        /// </summary>
        private readonly System.Timers.Timer _timer;

        /// <summary>
        /// The status message
        /// </summary>
        private Message _statusMessage;

        /// <summary>
        /// The holds flag to avoid concurrent read.
        /// </summary>
        private bool _isDTCReadExecuting;

        /// <summary>
        /// The current dtc items
        /// </summary>
        private List<DTCElement> _currentDtcItems;

        /// <summary>
        /// The freeze frame visibility
        /// </summary>
        private Visibility freezeFrameVisibility;

        /// <summary>
        /// The DTC service
        /// </summary>
        private DTCService _dtcService;

        /// <summary>
        /// The fault data view
        /// </summary>
        private ICollectionView _faultDataView;

        /// <summary>
        /// The current sort column
        /// </summary>
        private string _currentSortColumn;

        /// <summary>
        /// The current sort direction
        /// </summary>
        private ListSortDirection _currentSortDirection;

        /// <summary>
        /// The primary filter
        /// </summary>
        private string _primaryFilter;

        /// <summary>
        /// The secondary filter
        /// </summary>
        private string _secondaryFilter;

        /// <summary>
        /// The is active enabled
        /// </summary>
        private bool _isActiveEnabled;

        /// <summary>
        /// The is inactive enabled
        /// </summary>
        private bool _isInactiveEnabled;

        /// <summary>
        /// The is red enabled
        /// </summary>
        private bool _isRedEnabled;

        /// <summary>
        /// The is amber enabled
        /// </summary>
        private bool _isAmberEnabled;

        /// <summary>
        /// The is none enabled
        /// </summary>
        private bool _isNoneEnabled;

        /// <summary>
        /// The is reset checked
        /// </summary>
        private bool _isResetChecked;

        /// <summary>
        /// The is active checked
        /// </summary>
        private bool _isActiveChecked;

        /// <summary>
        /// The is inactive checked
        /// </summary>
        private bool _isInactiveChecked;

        /// <summary>
        /// The is red checked
        /// </summary>
        private bool _isRedChecked;

        /// <summary>
        /// The is amber checked
        /// </summary>
        private bool _isAmberChecked;

        /// <summary>
        /// The is none checked
        /// </summary>
        private bool _isNoneChecked;

        /// <summary>
        /// The ECM key timer
        /// </summary>
        private System.Timers.Timer _ecmKeyTimer;

        /// <summary>
        /// The variable to hold flag vehicle identification.
        /// </summary>
        private bool _isSerialNumberApplicable;

        /// <summary>
        /// The vehicle identification number.
        /// </summary>
        private string _serialNumber;

        /// <summary>
        /// The is fault data null or empty.
        /// </summary>
        private bool _isFaultDataNullOrEmpty;

        private string _className = "FaultsDashBoardViewModel";


        /// <summary>
        /// The key on time parameter
        /// </summary>
        private IParameter _keyOnTimeParameter;

        /// <summary>
        /// The fault data
        /// </summary>
        private ObservableCollection<DTCElement> faultData;

        /// <summary>
        /// The auto refresh flag
        /// </summary>
        private bool autoRefreshEnabled;

        /// <summary>
        /// The refresh button visibility
        /// </summary>
        private Visibility refreshButtonVisibility;

        /// <summary>
        /// The last refresh
        /// </summary>
        private string lastRefresh;

        /// <summary>
        /// The auto refresh visibility
        /// </summary>
        private Visibility autoRefreshVisibility;

        /// <summary>
        /// Gets the diagnostic command.
        /// </summary>
        /// <value>
        /// The diagnostic command.
        /// </value>
        public ICommand DiagnosticCommand { get; private set; }

        /// <summary>
        /// Gets the freeze frames command.
        /// </summary>
        /// <value>
        /// The freeze frames command.
        /// </value>
        public ICommand FreezeFramesCommand { get; private set; }

        /// <summary>
        /// Gets the clear command.
        /// </summary>
        /// <value>
        /// The clear command.
        /// </value>
        public ICommand ClearCommand { get; private set; }

        /// <summary>
        /// Gets the group command.
        /// </summary>
        /// <value>
        /// The group command.
        /// </value>
        public ICommand GroupCommand { get; private set; }

        /// <summary>
        /// Gets the read command.
        /// </summary>
        /// <value>
        /// The read command.
        /// </value>
        public ICommand ReadCommand { get; private set; }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Gets the freeze frame visibility.
        /// </summary>
        /// <value>
        /// The freeze frame visibility.
        /// </value>
        public Visibility FreezeFrameVisibility
        {
            get
            {
                return this.freezeFrameVisibility;
            }

            set
            {
                this.SetPropertyValue(ref this.freezeFrameVisibility, value, true, nameof(this.FreezeFrameVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the fault data view.
        /// </summary>
        /// <value>
        /// The fault data view.
        /// </value>
        public ICollectionView FaultDataView
        {
            get { return this._faultDataView; }
            private set { this.SetPropertyValue(ref this._faultDataView, value, true, nameof(this.FaultDataView)); }
        }

        /// <summary>
        /// Gets the sort view.
        /// </summary>
        /// <value>
        /// The sort view.
        /// </value>
        public override ICollectionView SortView => FaultDataView;

        /// <summary>
        /// Gets or sets the primary filter.
        /// </summary>
        /// <value>
        /// The primary filter.
        /// </value>
        public string PrimaryFilter
        {
            get => _primaryFilter;
            set
            {
                _primaryFilter = value;
                SetPropertyValue(ref _primaryFilter, value, true, nameof(PrimaryFilter));
                ApplyFilters();
            }
        }

        /// <summary>
        /// Gets or sets the secondary filter.
        /// </summary>
        /// <value>
        /// The secondary filter.
        /// </value>
        public string SecondaryFilter
        {
            get => _secondaryFilter;
            set
            {
                _secondaryFilter = value;
                SetPropertyValue(ref _secondaryFilter, value, true, nameof(SecondaryFilter));
                ApplyFilters();
            }
        }

        /// <summary>
        /// Gets the reset filters command.
        /// </summary>
        /// <value>
        /// The reset filters command.
        /// </value>
        public ICommand ResetFiltersCommand { get; private set; }

        /// <summary>
        /// Executes the reset filters command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_ResetFiltersCommand(object obj)
        {
            string methodName = "Execute_ResetFiltersCommand";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            // The null checks avoid setting properties that are already clear. ApplyFilters below
            // still runs, so the button states are brought in line either way.
            if (PrimaryFilter != null)
                PrimaryFilter = null;

            if (SecondaryFilter != null)
                SecondaryFilter = null;

            ApplyFilters();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName), LogLevel.Detail);
        }

        /// <summary>
        /// Gets the toggle primary filter command.
        /// </summary>
        /// <value>
        /// The toggle primary filter command.
        /// </value>
        public ICommand TogglePrimaryFilterCommand { get; private set; }

        /// <summary>
        /// Executes the toggle primary filter command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_TogglePrimaryFilterCommand(object obj)
        {
            string methodName = "Execute_TogglePrimaryFilterCommand";
            List<Argument> args;


            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            var filterValue = obj as string;
            // Selecting the filter that is already active turns it off. A parameter that is not a
            // string becomes null, which also clears the filter.
            if (PrimaryFilter == filterValue)
            {
                PrimaryFilter = null;
            }
            else
            {
                // The lamp colours on offer depend on which statuses pass the primary filter. A
                // colour selected under the old status could match nothing under the new one, so
                // the secondary filter is cleared.
                SecondaryFilter = null; // Clear secondary filter when primary changes
                PrimaryFilter = filterValue;
            }
            ApplyFilters();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName), LogLevel.Detail);
        }

        /// <summary>
        /// Gets the toggle secondary filter command.
        /// </summary>
        /// <value>
        /// The toggle secondary filter command.
        /// </value>
        public ICommand ToggleSecondaryFilterCommand { get; private set; }

        /// <summary>
        /// Executes the toggle secondary filter command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_ToggleSecondaryFilterCommand(object obj)
        {
            string methodName = "Execute_ToggleSecondaryFilterCommand";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            var filterValue = obj as string;
            // An empty or non-string parameter is ignored, leaving the current lamp filter in
            // place.
            if (string.IsNullOrEmpty(filterValue))
                return;

            if (SecondaryFilter == filterValue)
            {
                SecondaryFilter = null;
            }
            else
            {
                SecondaryFilter = filterValue;
            }
            ApplyFilters();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName), LogLevel.Detail);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsActiveEnabled
        {
            get => _isActiveEnabled;
            set => SetPropertyValue(ref _isActiveEnabled, value, true, nameof(IsActiveEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is inactive enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is inactive enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsInactiveEnabled
        {
            get => _isInactiveEnabled;
            set => SetPropertyValue(ref _isInactiveEnabled, value, true, nameof(IsInactiveEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is red enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is red enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsRedEnabled
        {
            get => _isRedEnabled;
            set => SetPropertyValue(ref _isRedEnabled, value, true, nameof(IsRedEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is amber enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is amber enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAmberEnabled
        {
            get => _isAmberEnabled;
            set => SetPropertyValue(ref _isAmberEnabled, value, true, nameof(IsAmberEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is none enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is none enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsNoneEnabled
        {
            get => _isNoneEnabled;
            set => SetPropertyValue(ref _isNoneEnabled, value, true, nameof(IsNoneEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is reset checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is reset checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsResetChecked
        {
            get => _isResetChecked;
            set => SetPropertyValue(ref _isResetChecked, value, true, nameof(IsResetChecked));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsActiveChecked
        {
            get => _isActiveChecked;
            set => SetPropertyValue(ref _isActiveChecked, value, true, nameof(IsActiveChecked));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is inactive checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is inactive checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsInactiveChecked
        {
            get => _isInactiveChecked;
            set => SetPropertyValue(ref _isInactiveChecked, value, true, nameof(IsInactiveChecked));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is red checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is red checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsRedChecked
        {
            get => _isRedChecked;
            set => SetPropertyValue(ref _isRedChecked, value, true, nameof(IsRedChecked));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is amber checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is amber checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsAmberChecked
        {
            get => _isAmberChecked;
            set => SetPropertyValue(ref _isAmberChecked, value, true, nameof(IsAmberChecked));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is none checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is none checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsNoneChecked
        {
            get => _isNoneChecked;
            set => SetPropertyValue(ref _isNoneChecked, value, true, nameof(IsNoneChecked));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is serial number applicable].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is serial number applicable]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSerialNumberApplicable
        {
            get => _isSerialNumberApplicable;
            set => SetPropertyValue(ref _isSerialNumberApplicable, value, true, nameof(IsSerialNumberApplicable));
        }

        /// <summary>
        /// Gets the serial number, typically used as Vehicle Identification Number (VIN) in North America.
        /// </summary>
        /// <value>
        /// The VIN.
        /// </value>
        public string SerialNumber
        {
            get => _serialNumber;
            private set => SetPropertyValue(ref _serialNumber, value, true, nameof(SerialNumber));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is fault data null or empty.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is fault data null or empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsFaultDataNullOrEmpty
        {
            get => _isFaultDataNullOrEmpty;
            set => SetPropertyValue(ref _isFaultDataNullOrEmpty, value, true, nameof(IsFaultDataNullOrEmpty));
        }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        /// <value>
        /// The status message.
        /// </value>
        public Message StatusMessage
        {
            get => this._statusMessage;
            set => this.SetPropertyValue(ref this._statusMessage, value, true, nameof(this.StatusMessage));
        }

        /// <summary>
        /// Gets or sets the key on time parameter.
        /// </summary>
        /// <value>
        /// The key on time parameter.
        /// </value>
        public IParameter KeyOnTimeParameter
        {
            get => _keyOnTimeParameter;
            set => SetPropertyValue(ref _keyOnTimeParameter, value, true, nameof(KeyOnTimeParameter));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultsDashBoardViewModel"/> class.
        /// </summary>
        public FaultsDashBoardViewModel()
        {
            string methodName = "FaultsDashBoardViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName),
                LogLevel.Detail);

            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                this._connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }
            // The interval is 1000 ms. Elapsed is raised on a thread-pool thread, not the UI
            // thread, so anything ReadDTC does to bound collections goes through
            // TryInvokeActiveDispatcher.
            this._timer = new System.Timers.Timer(1000);
            this._timer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);

            // This is a separate 1000 ms timer that only re-reads the key-on time. It is started
            // from OnIsSelectedChanged and stopped on deselect or disconnect.
            _ecmKeyTimer = new System.Timers.Timer(1000);
            _ecmKeyTimer.Elapsed += Timer_ECMTime;

            AutoRefreshEnabled = false;
            DiagnosticCommand = new RelayCommand(Execute_SwitchToDiagnostic, CanExecute_SwitchToDiagnostic);
            FreezeFramesCommand = new RelayCommand(Execute_OpenWindow, CanExecute_OpenWindow);
            ClearCommand = new RelayCommand(Execute_ClearFaults, CanExecute_ClearFaults);
            GroupCommand = new RelayCommand(Execute_GroupFaults, CanExecute_GroupFaults);
            ReadCommand = new RelayCommand(Execute_ReadFaults, CanExecute_ReadFaults);
            SaveCommand = new RelayCommand(Execute_SaveFaults, CanExecute_SaveFaults);
            ResetFiltersCommand = new RelayCommand(Execute_ResetFiltersCommand);
            TogglePrimaryFilterCommand = new RelayCommand(Execute_TogglePrimaryFilterCommand);
            ToggleSecondaryFilterCommand = new RelayCommand(Execute_ToggleSecondaryFilterCommand);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Timers the ECM time.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Timer_ECMTime(object sender, EventArgs e)
        {
            // This runs on a thread-pool thread once per second while the key-on timer is enabled.
            ReadECMKey();
        }

        /// <summary>
        /// Filters the logic.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// true if item passes the filter, false if not.
        /// </returns>
        private bool FilterLogic(object obj)
        {
            // Any row that is not a DTCElement is hidden.
            if (!(obj is DTCElement item))
                return false;

            // Status matching ignores case, for example "active" matches a filter of "Active". An
            // empty filter lets every status through.
            if (!string.IsNullOrEmpty(PrimaryFilter) &&
                !item.Status.Equals(PrimaryFilter, StringComparison.OrdinalIgnoreCase))
                return false;

            if (!string.IsNullOrEmpty(SecondaryFilter))
            {
                // A blank or whitespace lamp colour is treated as "None". A fault with "" or " "
                // therefore passes the "None" filter.
                var lampColor = string.IsNullOrWhiteSpace(item.LampColor) ? "None" : item.LampColor;
                if (!lampColor.Equals(SecondaryFilter, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the filters and adjust filter button state.
        /// </summary>
        public void ApplyFilters()
        {
            this.TryInvokeActiveDispatcher(() =>
            {
                FaultDataView?.Refresh();
            });

            UpdateFilterButtonStates();

            // Update toggle states to match filter state
            IsResetChecked = !string.IsNullOrEmpty(PrimaryFilter) || !string.IsNullOrEmpty(SecondaryFilter);
            // The checked states are compared against the localized ACTIVE and INACTIVE resource
            // strings, the same values UpdateFilterButtonStates uses.
            IsActiveChecked = PrimaryFilter == (Application.Current.Resources["ACTIVE"] as string);
            IsInactiveChecked = PrimaryFilter == (Application.Current.Resources["INACTIVE"] as string);
            IsRedChecked = SecondaryFilter == "Red";
            IsAmberChecked = SecondaryFilter == "Amber";
            IsNoneChecked = SecondaryFilter == "None";
        }

        private void UpdateFilterButtonStates()
        {
            // When there is no fault data yet, every enable flag keeps its previous value.
            IEnumerable<DTCElement> sourceToCheck = FaultData;
            if (FaultData != null)
            {
                var active = Application.Current.Resources["ACTIVE"] as string;
                var inactive = Application.Current.Resources["INACTIVE"] as string;

                // The status buttons are enabled from all faults, not just the filtered ones.
                // Either status can be chosen no matter which one is currently selected.
                IsActiveEnabled = FaultData.Any(f => f.Status.Equals(active, StringComparison.OrdinalIgnoreCase));
                IsInactiveEnabled = FaultData.Any(f => f.Status.Equals(inactive, StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrEmpty(PrimaryFilter))
                {
                    // The lamp buttons offered are limited to faults that pass the current status
                    // filter.
                    sourceToCheck = sourceToCheck.Where(f => f.Status.Equals(PrimaryFilter, StringComparison.OrdinalIgnoreCase));
                }

                // Blank lamp colours are left out here, so "None" is enabled only when a fault
                // literally reports "None".
                var availableLampColors = sourceToCheck
                    .Where(f => !string.IsNullOrWhiteSpace(f.LampColor))
                    .Select(f => f.LampColor)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // With both filters set, only the selected colour button stays enabled; the others
                // are disabled until one filter is cleared.
                bool areBothFiltersActive = !string.IsNullOrEmpty(PrimaryFilter) && !string.IsNullOrEmpty(SecondaryFilter);

                IsRedEnabled = availableLampColors.Contains("Red", StringComparer.OrdinalIgnoreCase) &&
                               (!areBothFiltersActive || SecondaryFilter == "Red");
                IsAmberEnabled = availableLampColors.Contains("Amber", StringComparer.OrdinalIgnoreCase) &&
                                 (!areBothFiltersActive || SecondaryFilter == "Amber");
                IsNoneEnabled = availableLampColors.Contains("None", StringComparer.OrdinalIgnoreCase) &&
                                (!areBothFiltersActive || SecondaryFilter == "None");
            }
        }

        /// <summary>
        /// Gets or sets the fault data.
        /// </summary>
        /// <value>
        /// The fault data.
        /// </value>
        public ObservableCollection<DTCElement> FaultData
        {
            get { return this.faultData; }
            set { this.SetPropertyValue(ref this.faultData, value, true, nameof(this.FaultData)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic refresh enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic refresh enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoRefreshEnabled
        {
            get
            {
                return this.autoRefreshEnabled;
            }

            set
            {
                // Setting this property also switches which refresh control is visible and starts
                // or stops the timer. Assigning false in the constructor, on deselect or on
                // disconnect therefore also stops the timer.
                this.SetPropertyValue(ref this.autoRefreshEnabled, value, true, nameof(AutoRefreshEnabled));
                if (value)
                {
                    RefreshButtonVisibility = Visibility.Collapsed;
                    AutoRefreshVisibility = Visibility.Visible;
                    StartAutoRefresh();
                }
                else
                {
                    RefreshButtonVisibility = Visibility.Visible;
                    AutoRefreshVisibility = Visibility.Collapsed;
                    StopAutoRefresh();
                }
            }
        }


        /// <summary>
        /// Gets or sets the refresh button visibility.
        /// </summary>
        /// <value>
        /// The refresh button visibility.
        /// </value>
        public Visibility RefreshButtonVisibility
        {
            get
            {
                return this.refreshButtonVisibility;
            }

            set
            {
                this.SetPropertyValue(ref this.refreshButtonVisibility, value, true, nameof(RefreshButtonVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the last refresh.
        /// </summary>
        /// <value>
        /// The last refresh.
        /// </value>
        public string LastRefresh
        {
            get
            {
                return this.lastRefresh;
            }

            set
            {
                this.SetPropertyValue(ref this.lastRefresh, value, true, nameof(LastRefresh));
            }
        }

        /// <summary>
        /// Gets or sets the auto refresh visibility.
        /// </summary>
        /// <value>
        /// The auto refresh visibility.
        /// </value>
        public Visibility AutoRefreshVisibility
        {
            get
            {
                return this.autoRefreshVisibility;
            }

            set
            {
                this.SetPropertyValue(ref this.autoRefreshVisibility, value, true, nameof(AutoRefreshVisibility));
            }
        }

        /// <summary>
        /// Gets the selected system.
        /// </summary>
        /// <value>
        /// The selected system.
        /// </value>
        public string SelectedSyStem
        {
            get
            {
                string componentName = string.Empty;
                if (this._connectionViewModel != null && this._connectionViewModel.ConnectedItem != null)
                {
                    componentName = this._connectionViewModel.ConnectedItem.System.Title;
                }

                return componentName;
            }
        }

        /// <summary>
        /// Connections the status changed event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ConnectionStatusChangedEventArgs"/> instance containing the event data.</param>
        private void ConnectionViewModel_ConnectionChanged(
            object sender,
            ConnectionStatusChangedEventArgs e)
        {

            string methodName = "ConnectionViewModel_ConnectionChanged";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>()
                    {
                    new Argument() { Name = "sender", Value = sender, Type = "object", },
                    new Argument() { Name = "e", Value = e, Type = "ConnectionStatusChangedEventArgs", },
                    };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            if(e.CurrentStatus != ConnectionStatus.Connected && e.CurrentStatus != ConnectionStatus.Connected)
            {
                if (_timer != null && _timer.Enabled)
                {
                    _timer.Stop();
                    _isDTCReadExecuting = false;   
                }

               

                if(_ecmKeyTimer != null)
                {
                    _ecmKeyTimer.Stop();
                }


                // The service stored by the last read is shut down when the connection drops.
                // _dtcService stays null until a read has found a DTCService.
                _dtcService?.Shutdown();

                // This setter also stops the refresh timer and shows the manual refresh button
                // again.
                AutoRefreshEnabled = false;
                FaultData?.Clear();
                // Filters are reset after the data is cleared, so the button states are recomputed
                // from an empty list.
                Execute_ResetFiltersCommand(null);
                this.TryInvokeActiveDispatcher(() =>
                {
                    IsSerialNumberApplicable = false;
                });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName), LogLevel.Detail);
        }

        /// <summary>
        /// Timers the elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TimerElapsed(object sender, EventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms. A new tick
            // can arrive while the previous read is still talking to the controller. This flag
            // skips a tick rather than running two reads at once.
            if (!_isDTCReadExecuting)
            {
                _isDTCReadExecuting = true;
                this.ReadDTC();
                _isDTCReadExecuting = false;
            }
        }

        /// <summary>
        /// Starts the automatic refresh.
        /// </summary>
        private void StartAutoRefresh()
        {
            _timer.Start();
        }

        /// <summary>
        /// Stops the automatic refresh.
        /// </summary>
        private void StopAutoRefresh()
        {
            _timer.Stop();
            _isDTCReadExecuting = false;
        }

        /// <summary>
        /// Executes the switch to diagnostic.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_SwitchToDiagnostic(object obj)
        {
            string methodName = "Execute_SwitchToDiagnostic";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" }};
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            var tabContainerViewModel = ApplicationContext.ServiceLocator.GetInstance<MainWindowViewModel>(string.Empty);
            tabContainerViewModel.ApplicationContent.ActiveItem = tabContainerViewModel.ApplicationContent.Items.OfType<TabMenuItemViewModel>().
                FirstOrDefault(x => x.Content.ViewModelType == "DiagnosticsViewModel");

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Determines whether this instance [can execute switch to diagnostic] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute switch to diagnostic] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecute_SwitchToDiagnostic(object obj)
        {
            return true;
        }

        /// <summary>
        /// Executes the open window.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_OpenWindow(object obj)
        {
            string methodName = "Execute_OpenWindow";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            // The parameter is matched against the fault Id and must be a string. If no fault
            // matches, no window opens.
            var selectedDTCCOde = FaultData.FirstOrDefault(x => x.Id == (string)obj);
            if (selectedDTCCOde != null)
            {
                var snapshotview = new SnapshotView();
                //pass owner to window
                snapshotview.Owner = Application.Current.MainWindow;
                snapshotview.DataContext = new FaultSnapshotViewModel(selectedDTCCOde);
                // The snapshot window is modal and owned by the main window, so this call returns
                // only when it is closed.
                snapshotview.ShowDialog();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Determines whether this instance [can execute open window] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute open window] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecute_OpenWindow(object obj)
        {
            return true;
        }

        /// <summary>
        /// Executes the save faults.
        /// </summary>
        /// <param name="parameter">The data grid holding the faults to report.</param>
        private void Execute_SaveFaults(object parameter)
        {
            string methodName = "Execute_SaveFaults";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            // The filters are saved, then cleared so the report covers every fault, then restored
            // afterwards. Setting PrimaryFilter through the property does not clear
            // SecondaryFilter; only the toggle command does that. So both values come back as they
            // were.
            var currentPrimaryFilter = PrimaryFilter;
            var currentSecondaryFilter = SecondaryFilter;
            Execute_ResetFiltersCommand(null);

            
            ReportGenerator reportGenerator = new ReportGenerator(Application.Current.Resources["FAULTSREPORT"].ToString());
            // The command parameter must be the DataGrid; any other type makes this cast throw.
            reportGenerator.GenerateReport("FaultsDashBoardViewModel", (DataGrid)parameter);
            PrimaryFilter = currentPrimaryFilter;
            SecondaryFilter = currentSecondaryFilter;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Determines whether this instance [can execute save faults] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute save faults] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecute_SaveFaults(object obj)
        {
            // IsEmpty applies to the filtered view, so the save button is disabled when the active
            // filters hide every row.
            return _connectionViewModel != null
                && _connectionViewModel.IsConnected
                && FaultDataView != null
                && !FaultDataView.IsEmpty;
        }
        /// <summary>
        /// Executes the read faults.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_ReadFaults(object obj)
        {
            string methodName = "Execute_ReadFaults";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            ZenvivanDialogService dialogService = new ZenvivanDialogService();
            var message = Application.Current.Resources["READSCMDATA"].ToString();
            // The progress bar is indeterminate because the read gives no progress steps.
            ProgressDialogContextViewModel detectionSystemViewModel = new(
            message,
            MessageType.Information,
            ResultSelectionOptions.None,
            DialogResult.OK)
            {
                DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(),
                IsIndeterminate = true
            };
            var faultDataDialog = dialogService.CreateDialog(detectionSystemViewModel);

            //Read the faults in the background
            Task.Run(
                async () =>
                {
                    try
                    {
                        ReadDTC();
                        await Task.Delay(100);
                    }
                    catch
                    {
                        //nothing to do
                    }
                    finally
                    {
                        //This will close the dialog once the faults are read.
                        detectionSystemViewModel.Result = DialogResult.OK;
                    }
                    return true;
                });

            //This is a blocking call which will display the dialog until the operation (read the fault) is done.
            faultDataDialog.ShowDialog();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Determines whether this instance [can execute read faults] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute read faults] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecute_ReadFaults(object obj)
        {
            // Reading needs a connected item; the same condition gates the group command.
            return _connectionViewModel != null
              && _connectionViewModel.ConnectedItem != null;
        }

        /// <summary>
        /// Executes the group faults.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Execute_GroupFaults(object obj)
        {
            string methodName = "Execute_GroupFaults";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            var tabContainerViewModel = ApplicationContext.ServiceLocator.GetInstance<MainWindowViewModel>(string.Empty);
            tabContainerViewModel.ApplicationContent.ActiveItem = tabContainerViewModel.ApplicationContent.Items.OfType<TabMenuItemViewModel>().
                FirstOrDefault(x => x.Content.ViewModelType == "DiagnosticsViewModel");

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Determines whether this instance [can execute group faults] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute group faults] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecute_GroupFaults(object obj)
        {
            return _connectionViewModel != null
              && _connectionViewModel.ConnectedItem != null;
        }

        /// <summary>
        /// Executes the clear faults.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void Execute_ClearFaults(object obj)
        {
            string methodName = "Execute_ClearFaults";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                var dialogService = new ZenvivanDialogService();
                // The service is looked up fresh under the "FAULTS" key on every call. If the
                // connected system has no DTCService, the method does nothing.
                var dtcService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("FAULTS") as DTCService;
                if (dtcService != null)
                {
                    // When clearing is locked, no confirmation is shown; only an information
                    // dialog appears.
                    if (!dtcService.IsClearDTCLocked())
                    {
                        var decisionDialog = new DecisionDialogViewModel("", DialogResult.None);
                        decisionDialog.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                        decisionDialog.Message = Application.Current.Resources["CLEARDTCCONFIRMATION"].ToString();
                        var decisionDialogViewModel = dialogService.CreateDialog(decisionDialog);

                        // Only an explicit Yes leads to clearing; every other dialog result leaves
                        // the faults untouched.
                        if (decisionDialogViewModel.ShowDialog().Equals(DialogResult.Yes))
                        {
                            // Auto refresh is paused so no timer-driven read runs against the
                            // controller while the clear command is in flight.
                            if (AutoRefreshEnabled)
                            {
                                StopAutoRefresh();
                            }

                            // The method is async void, so its callers cannot await it. The
                            // dialogs and the re-read below run after the clear completes, back on
                            // the captured UI context.
                            var clearDTCResult = await dtcService.ClearDTCs();

                            if (clearDTCResult)
                            {
                                var infoDialog = new InformationDialogViewModel("", MessageType.Information, DialogResult.None);
                                infoDialog.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                                infoDialog.Message = Application.Current.Resources["CLEARDTCMSG"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log<string>("Fault", $"{infoDialog.Message}");
                                dialogService.CreateDialog(infoDialog).ShowDialog();
                            }

                            // After a clear the list is refreshed either by resuming the timer or
                            // by a one-off read. That way the grid shows what the controller
                            // reports after the clear.
                            if (AutoRefreshEnabled)
                            {
                                StartAutoRefresh();
                            }
                            else
                            {
                                Execute_ReadFaults(null);
                            }
                        }
                    }
                    else
                    {
                        var infoDialog = new InformationDialogViewModel("", MessageType.Information, DialogResult.None);
                        infoDialog.DialogTitle = Application.Current.Resources["CLEARDTCCODES"].ToString();
                        infoDialog.Message = Application.Current.Resources["CLEARDTCLOCKED"].ToString();
                        dialogService.CreateDialog(infoDialog).ShowDialog();
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Determines whether this instance [can execute clear faults] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute clear faults] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecute_ClearFaults(object obj)
        {
            // Clearing is not offered over a VOCOM connection. IsEmpty reflects the filtered view,
            // so if the current filters hide every row, Clear is disabled even when faults exist.
            return _connectionViewModel != null
                && _connectionViewModel.ConnectedItem != null
                && CommServices.Services.Comms.CommType.VOCOM != _connectionViewModel.ConnectedItem.System.Controller.CommType
                && FaultDataView != null
                && !FaultDataView.IsEmpty;
        }
 
        /// <summary>
        /// Reads the ECM key.
        /// </summary>
        private void ReadECMKey()
        {
            string methodName = "ReadECMKey";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName),
                LogLevel.Detail);

            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                var dtcService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("FAULTS") as DTCService;
                if (dtcService != null)
                {
                    KeyOnTimeParameter = dtcService.ReadECMTime();
                    // A reading with no Properties is treated as no value, so the key-on display
                    // is cleared.
                    if (KeyOnTimeParameter?.Properties == null)
                    {
                        KeyOnTimeParameter = null;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }

        /// <summary>
        /// Reads the DTC.
        /// </summary>
        private void ReadDTC()
        {
            string methodName = "ReadDTC";
            List<DTCElement> newDTCItems;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName),
                LogLevel.Detail);
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                var dtcService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("FAULTS") as DTCService;
                if (dtcService != null)
                {
                    // The service is kept so a later disconnect can shut it down.
                    _dtcService = dtcService;

                    try
                    {
                        // The flag is reset before each attempt. It only becomes true again if
                        // this read returns null.
                        IsFaultDataNullOrEmpty = false;
                        newDTCItems = dtcService.ReadDTCs();

                        if (newDTCItems != null)
                        {
                            // The grid is rebuilt only when the new read differs from the last one
                            // shown. On the first read the current list is null, so the data
                            // always differs and the grid is filled. If two reads in a row both
                            // return empty lists, the counts are both 0 and the comparison reports
                            // no change, so the grid and status message stay as they were.
                            if (!CompareDTCElements(ref _currentDtcItems, ref newDTCItems))
                            {
                                // Data differs, update FaultData and refresh UI
                                this.TryInvokeActiveDispatcher(() =>
                                {
                                    StatusMessage = null;
                                    // The current list is replaced inside the dispatcher call, on
                                    // the same pass that rebuilds FaultData. The next comparison
                                    // therefore runs against the list the grid actually shows.
                                    _currentDtcItems = newDTCItems;
                                    // A new collection is created on every change rather than
                                    // cleared and refilled. Because of that, the default view has
                                    // to be fetched again below, since CollectionViewSource keeps
                                    // one default view per collection instance.
                                    FaultData = new ObservableCollection<DTCElement>(); // Clear existing data
                                    foreach (var item in _currentDtcItems)
                                    {
                                        if (item.DataRecords == null)
                                        {
                                            // A fault without data records still goes in the list.
                                            // It carries an error message so the freeze-frame
                                            // window can report that the read failed.
                                            item.FFReadMessageStatus = new Message(Application.Current.Resources["ERROR_READING_FREEZE_FRAME"].ToString(), MessageType.Error);
                                        }
                                        FaultData.Add(item); // Repopulate with new data
                                    }
                                    // The filter has to be attached again to the fresh view.
                                    // Without this, every row would show no matter which filter
                                    // buttons are selected.
                                    FaultDataView = System.Windows.Data.CollectionViewSource.GetDefaultView(FaultData);
                                    FaultDataView.Filter = new Predicate<object>(FilterLogic);
                                    // This runs after the view and filter are in place. The filter
                                    // button enable and checked states are then computed from the
                                    // new FaultData.
                                    ApplyFilters();
                                    if (FaultData.Count == 0)
                                    {
                                        StatusMessage = new Message(Application.Current.Resources["NOFAULTSDETECTED"].ToString(), MessageType.Information);
                                    }
                                });
                            }
                        }
                        else
                        {
                            // A null result from ReadDTCs counts as a failed read, not as "no
                            // faults". Only this branch sets IsFaultDataNullOrEmpty and the
                            // contact-support error message. An empty list instead shows the "no
                            // faults detected" information message. The shown list is
                            // forgotten, so the next read rebuilds the grid even when it is empty.
                            FaultDataView = null;
                            _currentDtcItems = null;
                            IsFaultDataNullOrEmpty = true;
                            StatusMessage = new Message(Application.Current.Resources["ERROR_READING_FAULTS"].ToString() + Environment.NewLine + Application.Current.Resources["PLEASE_CONTACT_SUPPORT"].ToString(), MessageType.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, methodName, null, null, ex), LogLevel.Error);
                    }
                }
            }

            // The count is taken from the backing field. When no data has been read yet, the
            // logged count is empty rather than 0.
            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log<string>("Fault", $"Read Faults:{faultData?.Count}");

            // "hh" with "tt" gives a 12-hour clock with an AM/PM marker, for example "03:07:09
            // PM".
            LastRefresh = Application.Current.Resources["LASTREFRESH"].ToString() + " " + DateTime.Now.ToString("hh:mm:ss tt");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
            LogLevel.Detail);
        }

        /// <summary>
        /// Returns true when both lists hold the same faults with the same displayed values. Any
        /// null-versus-non-null or count mismatch returns false right away.
        /// </summary>
        public bool CompareDTCElements(ref List<DTCElement> currentDTCs, ref List<DTCElement> newDTCs)
        {
            // Check for null or different lengths as a quick fail
            if (currentDTCs == null && newDTCs == null)
            {
                // Two null lists count as equal, so nothing is rebuilt.
                return true;
            }

            if (currentDTCs == null || newDTCs == null || currentDTCs.Count != newDTCs.Count)
            {
                return false;
            }

            // Use a HashSet for efficient lookup
            var currentDTCHashSet = currentDTCs.ToHashSet();

            // Check if all elements in newDTCs match their counterpart in currentDTCs
            return newDTCs.All(newDtcElement =>
            {
                // Use TryGetValue to attempt finding the element in the HashSet
                if (currentDTCHashSet.TryGetValue(newDtcElement, out var currentDtcElement))
                {
                    return HaveSamePropertyValues(currentDtcElement, newDtcElement);
                }
                return false;
            });
        }

        /// <summary>
        /// Eight fields are compared: Status, Description, SPN, FMI, first and last occurrence,
        /// lamp colour and count. A change in any other member, such as DataRecords, does not count
        /// as a change on its own. The null-conditional operators mean two null elements compare as
        /// equal.
        /// </summary>
        private bool HaveSamePropertyValues(DTCElement currentDTCElement, DTCElement newDTCElement)
        {
            return currentDTCElement?.Status == newDTCElement?.Status &&
                   currentDTCElement?.Description == newDTCElement?.Description &&
                   currentDTCElement?.SPN == newDTCElement?.SPN &&
                   currentDTCElement?.FMI == newDTCElement?.FMI &&
                   currentDTCElement?.First_Occurrence == newDTCElement?.First_Occurrence &&
                   currentDTCElement?.Last_Occurrence == newDTCElement?.Last_Occurrence &&
                   currentDTCElement?.LampColor == newDTCElement?.LampColor &&
                   currentDTCElement?.Count == newDTCElement?.Count;
        }

        /// <summary>
        /// Called when the "IsSelected" value is set.
        /// </summary>
        /// <param name="currentIsSelectedValue">if set to <c>true</c> [current is selected value].</param>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string methodName = "OnIsSelectedChanged";
            List<Argument> args;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                args = new List<Argument>() { new Argument() { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entered ", _className, methodName, args),
                LogLevel.Detail);
            }

            try
            {
                // The base handler runs first, before anything here depends on the selection
                // state.
                base.OnIsSelectedChanged(currentIsSelectedValue);
                this.TryInvokeActiveDispatcher(() =>
                {
                    // The serial number is shown only when every link from the connection down to
                    // SystemIdentifiers exists and a "SerialNumber" entry is present.
                    IsSerialNumberApplicable = ((this._connectionViewModel != null) && (this._connectionViewModel.ConnectedItem != null)
                    && (this._connectionViewModel.ConnectedItem.System != null) && (this._connectionViewModel.ConnectedItem.System.Controller != null))
                    && (this._connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null)
                    && (this._connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber"));
                    if (IsSerialNumberApplicable)
                    {
                        object systemIdentifier;
                        this._connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out systemIdentifier);
                        // An identifier that is not a ParameterValue, or that has a null Value,
                        // gives a null serial number.
                        SerialNumber = (systemIdentifier as ParameterValue)?.Value?.ToString();
                    }
                    else
                    {
                        SerialNumber = null;
                    }

                });

                // Freeze frames are hidden for these systems. The first three Ids must match
                // exactly; the last one matches as a prefix.
                if (_connectionViewModel.ConnectedItem.System.Id.Equals(ControllerViewModelFactory.ACCESSORY_INVERTOR) ||
                    _connectionViewModel.ConnectedItem.System.Id.Equals("GTIS5_LORNETIA") ||
                    _connectionViewModel.ConnectedItem.System.Id.Equals("ELFA3_1") ||
                    _connectionViewModel.ConnectedItem.System.Id.StartsWith("GTIS5_ELFA3_V3_2"))
                {
                    FreezeFrameVisibility = Visibility.Collapsed;
                }
                else
                {
                    FreezeFrameVisibility = Visibility.Visible;
                }

                // Leaving the tab turns off auto refresh through the property, which also stops
                // its timer, and halts the key-on timer.
                if (currentIsSelectedValue == false)
                {
                    // Stop the timer when not selected
                    if (AutoRefreshEnabled)
                    {
                        AutoRefreshEnabled = false;
                    }

                    if (_ecmKeyTimer != null)
                    {
                        _ecmKeyTimer.Stop();
                    }
                }
                else
                {
                    // Selecting the tab reads faults and key-on time right away on the calling
                    // thread. The key-on timer is started only if that first read produced a value
                    // to display.
                    ReadDTC();
                    //read ecm key
                    ReadECMKey();

                    if (!string.IsNullOrEmpty(KeyOnTimeParameter?.DisplayValue))
                    {
                        //start timer
                        _ecmKeyTimer?.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, methodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exiting ", _className, methodName),
                LogLevel.Detail);
        }
    }
}
