/*
 * Drives a WPF calibration dashboard for the connected controller. It reads the controller's
 * calibration parameters through the speed ECU calibration service, asks that service whether a
 * newer revision is offered, and checks a local store for a copy; the outcome becomes the label
 * text, brushes and visibility flags the view binds to. The refresh command runs
 * ExecuteRefreshCommand, then RefreshFeatureData, CheckForSCMCalibrationUpdate and
 * CheckCalibrationUpdateAvailability, and ends in UpdateCurrentLatestSCMDisplay. The install
 * command either downloads in a background task under a progress dialog or hands the local copy to
 * the selection panel. It reads _calibrationUpdateStatus without a null test, so a refresh must
 * have set that field first. Install and return events from the selection panel and the reflash
 * view model swap DisplayView between the dashboard and the reflash screen.
 */
using EvsaNia.Views;
using Applications.Core;
using Common;
using Common.Models;
using EltaNia;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration.Models;
using CommServices.Services.Comms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Feature page whose selection changes are forwarded to the selection panel and whose visible
    /// content is switched through DisplayView and IsReflashView.
    /// </summary>
    public class CalibrationDashboardViewModel : SystemFeatureViewModel
    {
        #region Variables

        /// <summary>
        /// Passed as the class name to every BuildLogMsg call in this class.
        /// </summary>
        private String _className = "CalibrationDashboardViewModel";
        /// <summary>
        /// Stays null when the locator has no connection view model registered; several methods
        /// test for that before use, and its ConnectionChanged event is subscribed in the
        /// constructor.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Set to true the first time the page is selected and never cleared afterwards.
        /// </summary>
        private Boolean _isInitialized;
        /// <summary>
        /// Creates the modal progress dialogs used by refresh and download, and the message dialog
        /// shown after a bootloader flash.
        /// </summary>
        private IDialogService _dialogService;
        /// <summary>
        /// Parameters read from the ECU, keyed by identifiers such as "0182", "F194", "FD03",
        /// "FD12" and "ECUState"; a "0182" value is split at '.' into a code part and a revision
        /// part. ExecuteRefreshCommand fills this field, and the display and download code read it.
        /// </summary>
        private Dictionary<String, String> _calParameters;
        /// <summary>
        /// Result of the last update check, written by the RefreshFeatureData background task. A
        /// successful download replaces it with a local-copy result.
        /// ExecuteDownloadAndInstallBtnCommand dereferences it, so a refresh must run first.
        /// </summary>
        private ZenvivanCalibrationUpdateCheckResultDataOM _calibrationUpdateStatus;
        /// <summary>
        /// Last local-store lookup; its AvailableAtPath and FileRevision build the code after a
        /// download, and it is passed on for a local install.
        /// </summary>
        private ZenvivanLocalCalAvailabilityCheckResultDataOM _localCalibrationAvailabilityResult;
        /// <summary>
        /// Created and registered in the constructor; GetSelectionVM replaces it with whatever
        /// instance the locator returns.
        /// </summary>
        private CalibrationSelectionPanelViewModel _calibrationSelectionPanelViewModel;
        /// <summary>
        /// Null until GetMainWindowVM runs; later used for run-location conversion and for error
        /// mnemonic lookups in the display and error dialog.
        /// </summary>
        private CalibrationMainWindowViewModel _mainWindowVM;

        private String _labelCurrentInstalledSCM;
        private String _labelCurrentSCMCode = string.Empty;
        private String _currentSCMCodeValue = string.Empty;

        private String _calSelectionPanelHeader;

        private String _downloadAndInstallBtn;
        private bool _downloadAndInstallBtnVisibility;
        private bool _isNewCalibrationFileAvailableVisibility;
        private bool _isSCMConnectedVisibility;
        private bool _separatorVisibility;
        /// <summary>
        /// Starts true, and UpdateCurrentLatestSCMDisplay sets it back to true on each pass before
        /// hiding it for failure and up-to-date results.
        /// </summary>
        private bool _secondStackPanelVisibility = true;

        private String _labelSeeCalInfo;
        /// <summary>
        /// Starts true; Execute_SeeCalDetailsCommand sets it from the online history check and then
        /// sets it back to true.
        /// </summary>
        private Boolean _labelSeeCalInfoIsEnabled = true;
        private String _labelSeeCalInfoCloud;
        private Boolean _labelSeeCalInfoCloudVisibility;

        private String _labelLatestSCMCode;

        private String _labelNewSCMCodeAvailable;
        /// <summary>
        /// True while the reflash screen is shown; written through the field by the install and
        /// return handlers, which raise the notification themselves.
        /// </summary>
        private Boolean _isReflashView;
        /// <summary>
        /// Holds either this dashboard or the ReflashViewModel taken from the locator; the
        /// constructor starts it as this.
        /// </summary>
        private Object _displayView;
        private Boolean _isSerialNumberApplicable;
        private String _serialNumber;
        /// <summary>
        /// Chooses between the Install and Download and Install wording, and between the download
        /// and local-install paths of the install command.
        /// </summary>
        private Boolean _isLocalCalRevisionAvailable;
        /// <summary>
        /// Both services below are filled only by the ZenvivanSpeedEcuCalibrationService setter.
        /// </summary>
        private IZenvivanCalPreferenceDBService _zenvivanCalPreferenceDBService;
        private ISpeedECUCalibrationLocalDBService _speedECUCalibrationLocalDBService;
        
        ZenvivanSpeedEcuCalibrationService _zenvivanSpeedEcuCalibrationService;
        //Using internal for Unit Tests
        internal ZenvivanSpeedEcuCalibrationService ZenvivanSpeedEcuCalibrationService
        {
            get
            {
                return _zenvivanSpeedEcuCalibrationService;
            }
            set
            {
                _zenvivanSpeedEcuCalibrationService = value;
                // A null value keeps the two services resolved from the previous value. A non-null
                // value resolves both again by fixed keys; the as casts leave either one null when
                // the returned object does not implement the requested interface.
                if (_zenvivanSpeedEcuCalibrationService != null)
                {
                    _zenvivanCalPreferenceDBService = _zenvivanSpeedEcuCalibrationService.GetEcuCustomCalibrationService(new Guid("{05DCB1D5-505A-4D23-A189-C1EB3A30B924}")) as IZenvivanCalPreferenceDBService;
                    _speedECUCalibrationLocalDBService = _zenvivanSpeedEcuCalibrationService.GetEcuCustomCalibrationService(new Guid("{485D7859-D283-4FA8-A11A-220B68B19CC9}")) as ISpeedECUCalibrationLocalDBService;
                }
            }
        }
        /// <summary>
        /// Public parameter set filled by CheckForSCMCalibrationUpdate; it is a separate dictionary
        /// from _calParameters, which the display reads.
        /// </summary>
        public Dictionary<String, String> calParameters { get; set; }

        /// <summary>
        /// Gets / sets calibration selection panel viewmodel
        /// </summary>
        public CalibrationSelectionPanelViewModel CalibrationSelectionPanelViewModel
        {
            get { return _calibrationSelectionPanelViewModel; }
            set
            {
                SetPropertyValue(ref _calibrationSelectionPanelViewModel, value, true);
            }
        }

        public String LabelCurrentInstalledSCM
        {
            get
            {
                return _labelCurrentInstalledSCM;
            }
            set
            {
                SetPropertyValue(ref _labelCurrentInstalledSCM, value, true);
            }
        }
        /// <summary>
        /// Gets / sets boolean value for LabelCurrentSCMCode text
        /// </summary>
        public String LabelCurrentSCMCode
        {
            get
            {
                return _labelCurrentSCMCode;
            }
            set
            {
                SetPropertyValue(ref _labelCurrentSCMCode, value, true);
            }
        }

        public String LabelSeeCalInfo
        {
            get
            {
                return _labelSeeCalInfo;
            }
            set
            {
                SetPropertyValue(ref _labelSeeCalInfo, value, true);
            }
        }

        #region <Label Cloud fields> 

        /// <summary>
        /// Declared with new, so it hides an inherited member of the same name; code typed as the
        /// base class reaches the base member, not this one.
        /// </summary>
        public new String LabelSeeCalInfoCloud
        {
            get
            {
                return _labelSeeCalInfoCloud;
            }
            set
            {
                _labelSeeCalInfoCloud = value;
                SetPropertyValue(ref _labelSeeCalInfoCloud, value, true);
            }
        }

        public Boolean LabelSeeCalInfoCloudVisibility
        {
            get
            {
                return _labelSeeCalInfoCloudVisibility;
            }
            set
            {
                SetPropertyValue(ref _labelSeeCalInfoCloudVisibility, value, true);
            }
        }

        #endregion </Label Cloud fields>

        public String LabelNewSCMCodeAvailable
        {
            get
            {
                return _labelNewSCMCodeAvailable;
            }
            set
            {
                SetPropertyValue(ref _labelNewSCMCodeAvailable, value, true);
            }
        }

        public String LabelLatestSCMCode
        {
            get
            {
                return _labelLatestSCMCode;
            }
            set
            {
                SetPropertyValue(ref _labelLatestSCMCode, value, true);
            }
        }

        public String CalSelectionPanelHeader
        {
            get
            {
                return _calSelectionPanelHeader;
            }
            set
            {
                SetPropertyValue(ref _calSelectionPanelHeader, value, true);
            }
        }


        public String DownloadAndInstallBtn
        {
            get
            {
                return _downloadAndInstallBtn;
            }
            set
            {
                SetPropertyValue(ref _downloadAndInstallBtn, value, true);
            }
        }

        public bool DownloadAndInstallBtnVisibility
        {
            get
            {
                return _downloadAndInstallBtnVisibility;
            }
            set
            {
                SetPropertyValue(ref _downloadAndInstallBtnVisibility, value, true);
            }
        }

        public bool IsNewCalibrationFileAvailableVisibility
        {
            get
            {
                return _isNewCalibrationFileAvailableVisibility;
            }
            set
            {
                SetPropertyValue(ref _isNewCalibrationFileAvailableVisibility, value, true);
            }
        }

        public bool IsSCMConnectedVisibility
        {
            get
            {
                return _isSCMConnectedVisibility;
            }
            set
            {
                SetPropertyValue(ref _isSCMConnectedVisibility, value, true);
            }
        }

        public bool SeparatorVisibility
        {
            get
            {
                return _separatorVisibility;
            }
            set
            {
                 SetPropertyValue(ref _separatorVisibility, value, true);
            }
        }
        public bool SecondStackPanelVisibility
        {
            get
            {
                return _secondStackPanelVisibility;
            }
            set
            {
                SetPropertyValue(ref _secondStackPanelVisibility, value, true);
            }
        }

        public bool IsReflashView
        {
            get
            {
                return _isReflashView;
            }
            set
            {
                SetPropertyValue(ref _isReflashView, value, true);
            }
        }

        public object DisplayView
        {
            get
            {
                return _displayView;
            }
            set
            {
                SetPropertyValue(ref _displayView, value, true);
            }
        }

        /// <summary>
        /// Computed on each read from the connected item's system title; empty when there is no
        /// connection view model or connected item.
        /// </summary>
        public String SelectedSystem
        {
            get
            {
                string selectedSystem = string.Empty;

                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    selectedSystem = _connectionViewModel.ConnectedItem.System.Title;
                }

                return selectedSystem;
            }
        }

        public Boolean IsSerialNumberApplicable
        {
            get
            {
                return _isSerialNumberApplicable;
            }
            set
            {
                SetPropertyValue(ref _isSerialNumberApplicable, value, true);
            }
        }

        public String SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            // Only the selection handler writes this; it is null when the controller has no usable
            // "SerialNumber" identifier.
            private set
            {
                SetPropertyValue(ref _serialNumber, value, true);
            }
        }

        public Boolean LabelSeeCalInfoIsEnabled
        {
            get
            {
                return _labelSeeCalInfoIsEnabled;
            }

            set
            {
                SetPropertyValue(ref _labelSeeCalInfoIsEnabled, value, true);
            }
        }


        /// <summary>
        /// Reset to the theme foreground brush on every display update, then switched to the
        /// "ActiveStepColor" brush for failed checks.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _labelNewSCMCodeAvailableForeground;

        public System.Windows.Media.SolidColorBrush LabelNewSCMCodeAvailableForeground
        {
            get { return _labelNewSCMCodeAvailableForeground; }
            set
            {
                SetPropertyValue(ref _labelNewSCMCodeAvailableForeground, value, true);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Bound commands; SeeCalDetailsCommand is declared with its handlers further down.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }
        public ICommand DownloadAndInstallBtnCommand { get; private set; }
        public ICommand SendToSCMCommand { get; private set; }

#endregion

        #region Constructor
        public CalibrationDashboardViewModel()
        {
            // Local name passed to the entry and exit log messages.
            String FUNCTION_NAME = "CalibrationDashboardViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME));

            IConnectionViewModel connection;
            // The connection view model is optional; without it the connection-dependent features
            // are simply not wired.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out connection))
            {
                _connectionViewModel = connection;
                _connectionViewModel.ConnectionChanged += new EventHandler<ConnectionStatusChangedEventArgs>(ConnectionViewModel_ConnectedItemChanged);
            }

            IDialogService dialogService;
            if (ApplicationContext.ServiceLocator.TryGetInstance(out dialogService))
            {
                _dialogService = dialogService;
            }

            _calibrationSelectionPanelViewModel = new CalibrationSelectionPanelViewModel();
            // Registered so that the locator hands out this panel; GetSelectionVM later reads the
            // panel back through the locator.
            ApplicationContext.ServiceLocator.Register<CalibrationSelectionPanelViewModel>(CalibrationSelectionPanelViewModel);

            #region Commands
            // Both of these commands can always execute; only SendToSCMCommand checks connection
            // state.
            DownloadAndInstallBtnCommand = new RelayCommand(this.ExecuteDownloadAndInstallBtnCommand, this.CanExecute_DownloadAndInstallBtnCommand);
            RefreshCommand = new RelayCommand(this.ExecuteRefreshCommand, this.CanExecute_RefreshCommand);
            #endregion
            // The panel raises this when an install is started from it, and the handler switches
            // the page to the reflash view.
            CalibrationSelectionPanelViewModel.InstallButtonExecuted += CalibrationSelectionPanelViewModel_InstallButtonExecuted;
            // Written through the field, so no change notification is raised during construction;
            // the dashboard shows itself until an install swaps the content.
            _displayView = this;
            SeeCalDetailsCommand = new RelayCommand(this.Execute_SeeCalDetailsCommand, this.CanExecute_SeeCalDetailsCommand);
            SendToSCMCommand = new RelayCommand(this.Execute_SendToSCMCommand, this.CanExecute_SendToSCMCommand);


            #region Please refer below setting SCM from Resources
            // Each lookup falls back to an English default when the key is missing or is not a
            // string or brush. The catch sets the same defaults when the resources cannot be read
            // at all, for example when Application.Current is null.
            try
            {
                LabelCurrentInstalledSCM = Application.Current.Resources["LABEL_CURRENT_INSTALLED_SCM"] as String ?? "Installed SCM Code";
                LabelNewSCMCodeAvailable = Application.Current.Resources["LABEL_NEWSCMCODE_AVAILABLE"] as String ?? "New SCM Code available to";
                CalSelectionPanelHeader = Application.Current.Resources["CAL_SELECTION_PANEL_HEADER"] as String ?? "Search Calibrations";
                DownloadAndInstallBtn = Application.Current.Resources["DOWNLOAD_INSTALL_BTN"] as String ?? "Install";
                LabelNewSCMCodeAvailableForeground = Application.Current.Resources["UI.TextElement.Foreground"] as System.Windows.Media.SolidColorBrush ?? System.Windows.Media.Brushes.White;
            }
            catch (Exception ex)
            {
                //assigning Default values for LABELs

                LabelCurrentInstalledSCM = "Installed SCM Code";
                LabelNewSCMCodeAvailable = "New SCM Code available to";
                CalSelectionPanelHeader = "Search Calibrations";
                DownloadAndInstallBtn = "Install";
                LabelNewSCMCodeAvailableForeground = System.Windows.Media.Brushes.White;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred while initializing new instance of CalibrationDashboardViewModel class", _className, "CalibrationDashboardViewModel", exception: ex));
            }

            #endregion

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }
        #region Events
        /// <summary>
        /// Enabled only while a connected item reports IsConnected and the selection panel allows
        /// sending.
        /// </summary>
        private bool CanExecute_SendToSCMCommand(object obj)
        {
            return _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.IsConnected && _calibrationSelectionPanelViewModel.IsSendToSCMEnabled;
        }

        /// <summary>
        /// Passes the command parameter on unchanged; the panel does the transfer.
        /// </summary>
        private void Execute_SendToSCMCommand(object obj)
        {
            _calibrationSelectionPanelViewModel.TransferSelectedCalibrationToSCM(obj);
        }

        /// <summary>
        /// Runs the base handling first, then recomputes the serial number display and forwards the
        /// new selection state to the selection panel.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            String FUNCTION_NAME = "OnIsSelectedChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "currentIsSelectedValue", Value=currentIsSelectedValue, Type="bool"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }

            base.OnIsSelectedChanged(currentIsSelectedValue);
            TryInvokeActiveDispatcher(() =>
            {
                // Any null link in the chain from connection to SystemIdentifiers gives false, so
                // the serial number is hidden rather than throwing.
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System != null && _connectionViewModel.ConnectedItem.System.Controller != null && _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null)
                    IsSerialNumberApplicable = _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber");
                else
                    IsSerialNumberApplicable = false;
                if (IsSerialNumberApplicable)
                {
                    // The identifier value is read as object; the as cast gives null for any other
                    // type, and the ?. chain turns a null Value into a null SerialNumber. For
                    // example, a ParameterValue whose Value is 12345 shows "12345".
                    _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out var serialNumber);
                    ParameterValue serialNo = serialNumber as ParameterValue;
                    SerialNumber = serialNo?.Value?.ToString();
                }
                else
                {
                    SerialNumber = null;
                }
            });
            // Both operands are plain bools, so & gives the same result as && here.
            if (!_isInitialized & currentIsSelectedValue)
            {
                _isInitialized = true;
            }
            // Keeps the selection panel's IsSelected in step with this page.
            _calibrationSelectionPanelViewModel.IsSelected = currentIsSelectedValue;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }

        /// <summary>
        /// System changed event of Connection View Model.
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">The event argument contains Current selected Connection view model</param>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            String FUNCTION_NAME = "ConnectionViewModel_ConnectedItemChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "sender", Value=sender, Type="object"},
                    new Argument(){Name = "e", Value=e, Type="ConnectionStatusChangedEventArgs"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }
            // A new connected item makes GetMainWindowVM fetch the calibration service again. Any
            // other status only hides the serial number row, and SerialNumber keeps its last
            // value.
            if (e != null && e.CurrentStatus == ConnectionStatus.Connected && e.CurrentItem != null)
            {
                GetMainWindowVM();
            }
            else
            {
                TryInvokeActiveDispatcher(() =>
                {
                    IsSerialNumberApplicable = false;
                });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }

        #region SeeCalDetailsCommand

        /// <summary>
        /// Opens the calibration history dialog for the installed or the latest code.
        /// </summary>
        public ICommand SeeCalDetailsCommand { get; private set; }

        /// <summary>
        /// Always enabled; Execute_SeeCalDetailsCommand checks availability when it runs.
        /// </summary>
        private bool CanExecute_SeeCalDetailsCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Picks the code to look up, then opens the history dialog only when online history is
        /// available. The enable flag stores that answer and is set back to true afterwards, so the
        /// link can be used again.
        /// </summary>
        private async void Execute_SeeCalDetailsCommand(object obj)
        {
            String FUNCTION_NAME = "Execute_SeeCalDetailsCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "obj", Value=obj, Type="object"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }
            // A parameter whose text is "Installed" selects the current code, for example
            // "AB12.7"; any other value, or null, selects LabelLatestSCMCode.
            string versionToCheck = obj != null && obj.ToString() == "Installed" ? LabelCurrentSCMCode : LabelLatestSCMCode;

            CalibrationHistoryDialogView view = new CalibrationHistoryDialogView();
            // With the main window as owner, the dialog stays above it and is minimized with it.
            view.Owner = Application.Current.MainWindow;

            var contxt = new CalibrationHistoryDialogViewModel(versionToCheck, ZenvivanSpeedEcuCalibrationService);
            // The view model receives the same calibration service this dashboard holds.
            LabelSeeCalInfoIsEnabled = contxt.CheckOnlineCalibrationHistoryAvailable();

            if (LabelSeeCalInfoIsEnabled)
            {
                view.DataContext = contxt;
                // ShowDialog blocks until the history dialog closes, so the flag reset below runs
                // afterwards.
                view.ShowDialog();
            }

            LabelSeeCalInfoIsEnabled = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }

        #endregion SeeCalDetailsCommand

        /// <summary>
        /// Resolves the main window view model and loads its feature service when none is loaded
        /// yet. The direct cast throws InvalidCastException if the service has another type, and a
        /// null service passes through as null. Assigning through the property also resolves the
        /// two database services again.
        /// </summary>
        public void GetMainWindowVM()
        {
            _mainWindowVM = ApplicationContext.ServiceLocator.GetInstance<CalibrationMainWindowViewModel>(string.Empty);
            if (_mainWindowVM.EcuCalibrationService == null)
            {
                _mainWindowVM.LoadFeatureService();
            }
            this.ZenvivanSpeedEcuCalibrationService = (ZenvivanSpeedEcuCalibrationService)_mainWindowVM.EcuCalibrationService;
        }

        /// <summary>
        /// Replaces the panel field with the locator's instance; the InstallButtonExecuted
        /// subscription made in the constructor stays on the original object.
        /// </summary>
        public void GetSelectionVM()
        {
            _calibrationSelectionPanelViewModel = ApplicationContext.ServiceLocator.GetInstance<CalibrationSelectionPanelViewModel>(string.Empty);

        }
        #endregion


        /// <summary>
        /// Switches the page to the shared reflash view model and subscribes to its return event.
        /// </summary>
        private void CalibrationSelectionPanelViewModel_InstallButtonExecuted(object sender, EventArgs e)
        {
            String FUNCTION_NAME = "CalibrationSelectionPanelViewModel_InstallButtonExecuted";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "sender", Value=sender, Type="object"},
                    new Argument(){Name = "e", Value=e, Type="EventArgs"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }

            // Both fields change before either notification is raised, so a binding that reacts to
            // IsReflashView already finds the reflash view model in DisplayView.
            _isReflashView = true;
            _displayView = ApplicationContext.ServiceLocator.GetInstance<ReflashViewModel>(string.Empty);
            NotifyPropertyChanged("IsReflashView");
            NotifyPropertyChanged("DisplayView");
            // The reflash screen is one instance for the session: removed before added, so each
            // install keeps one handler and a flash's end is handled (and its dialog shown) once.
            (_displayView as ReflashViewModel).OnReturnToDashboardButtonExecuted -= OnReturnToDashboardButtonExecuted;
            (_displayView as ReflashViewModel).OnReturnToDashboardButtonExecuted += OnReturnToDashboardButtonExecuted;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }

        /// <summary>
        /// Switches back to the dashboard and, after a flash that started in bootloader-only mode,
        /// reports which system was detected.
        /// </summary>
        private void OnReturnToDashboardButtonExecuted(object sender, EventArgs e)
        {
            String FUNCTION_NAME = "OnReturnToDashboardButtonExecuted";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "sender", Value=sender, Type="object"},
                    new Argument(){Name = "e", Value=e, Type="EventArgs"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }

            _isReflashView = false;
            // The dashboard shown is the instance registered in the locator for this type.
            _displayView = ApplicationContext.ServiceLocator.GetInstance<CalibrationDashboardViewModel>(string.Empty);
            NotifyPropertyChanged("IsReflashView");
            NotifyPropertyChanged("DisplayView");

            if (e != null)
            {
                var eventArgs = ((e as EvsaNia.Common.PostReflashEventArgs));
                // Only a PostReflashEventArgs with previous run location BootloaderOnly and a
                // non-null NewDetectedSystem leads to the message; other argument types give null
                // from the as cast and are ignored.
                if (eventArgs != null && eventArgs != null && (eventArgs.PreviousRunLocation == RunLocation.BootloaderOnly && eventArgs.NewDetectedSystem != null))
                {
                    // An empty NewDetectedSystem selects the no-system message; otherwise the
                    // system name fills the success message's placeholder.
                    string successfulSCMFlashMessage = eventArgs.NewDetectedSystem == string.Empty ? Application.Current.Resources["ROM_BOOT_SCM_FLASH_SUCCESS_NO_SYSTEM_DETECTED_MESSAGE"].ToString() : string.Format(Application.Current.Resources["ROM_BOOT_SCM_FLASH_SUCCESS_MESSAGE"].ToString(), eventArgs.NewDetectedSystem);
                    ZenvivanDialogContextViewModel zenvivanDialog = new ZenvivanDialogContextViewModel(successfulSCMFlashMessage, MessageType.Information, ResultSelectionOptions.OK, DialogResult.OK);
                    // InvokeAsync returns without waiting. At Loaded priority the dialog opens
                    // only after queued work of higher priority, such as rendering the restored
                    // dashboard.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        zenvivanDialog.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                        _dialogService.CreateDialog(zenvivanDialog).ShowDialog();
                    }, System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }

        /// <summary>
        /// Refreshes the dashboard in one of two ways. In bootloader-only mode, on connections
        /// other than RP1210, it skips the online check and only reloads local files and redraws
        /// with the current status. Otherwise it runs the full RefreshFeatureData check first.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private async void ExecuteRefreshCommand(object obj)
        {
            string functionName = "ExecuteRefreshCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "obj", Value=obj, Type="object"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, functionName, arguments));
            }

            try
            {
                // Fetches the service again before each refresh, so a service loaded after
                // construction is picked up.
                GetMainWindowVM();
                _calParameters = await _zenvivanSpeedEcuCalibrationService.GetECUCalibrationFeatureParameters();

                // A missing "ECUState" key makes the indexer throw KeyNotFoundException; the catch
                // below logs it, and ResetSelection is skipped.
                if (_calParameters != null && _mainWindowVM.ConvertRunLocation(_calParameters["ECUState"]) == RunLocation.BootloaderOnly && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && CommType.RP1210 != _connectionViewModel.ConnectedItem.System.Controller.CommType)
                {
                    GetSelectionVM();
                    // The panel is fetched again from the locator before reloading, so the reload
                    // acts on the registered instance.
                    await _calibrationSelectionPanelViewModel.LoadLocalFiles(true);
                    UpdateCurrentLatestSCMDisplay();
                }
                else
                {
                    await RefreshFeatureData();
                    GetSelectionVM();
                    await _calibrationSelectionPanelViewModel.LoadLocalFiles(true);

                }
                // Runs after either branch to clear the selection in the panel.
                _calibrationSelectionPanelViewModel.ResetSelection();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, functionName, exception: ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, functionName));
        }

        /// <summary>
        /// Always enabled; ExecuteDownloadAndInstallBtnCommand picks its path from the current
        /// status.
        /// </summary>
        private Boolean CanExecute_DownloadAndInstallBtnCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Always enabled, so a refresh can be started at any time.
        /// </summary>
        private Boolean CanExecute_RefreshCommand(object obj)
        {
            return true;
        }


        /// <summary>
        /// Installs the offered revision. When the server offers one and no local copy exists, the
        /// file is downloaded under a modal progress dialog and the display is updated. When a
        /// local copy exists, it is installed through the selection panel. Errors returned by the
        /// download go to HandleError.
        /// </summary>
        private async void ExecuteDownloadAndInstallBtnCommand(object obj)
        {
            String FUNCTION_NAME = "ExecuteDownloadAndInstallBtnCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "obj", Value=obj, Type="object"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }

            // Written inside the background task and read after the await; it stays null when the
            // task throws before the service returns.
            DownloadCalibrationResultDataOM calToInstall = null;

            // Needs _calibrationUpdateStatus to be set by a prior refresh; with neither an offered
            // revision nor a local copy, nothing is done.
            if (_calibrationUpdateStatus.IsRevisionAvailable && !_isLocalCalRevisionAvailable)
            {
                var contxt = new ZenvivanDialogContextViewModel(Application.Current.Resources["DOWNLOADING_CALS_FROM_SERVER"].ToString(), MessageType.Undefined, ResultSelectionOptions.Empty, DialogResult.Empty) { ShowProgress = true, IsProgressIndeterminate = true };
                contxt.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                IDialog dialog = _dialogService.CreateDialog(contxt);

                // Every exception in the task, including the AggregateException from a .Result
                // call, is stored in the task and rethrown at the await below, where it is logged.
                Task<bool> download = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ICalibrationDetailsContext calContext;
                        // For GEN45, CYLADOR and ELFA3_1 systems, the code part comes from the
                        // offered revision. Other systems take it from the installed 0182 value.
                        // The revision part always comes from the offered code. For example, an
                        // offered code "AB12.7" gives code "AB12" and revision "7".
                        if (_connectionViewModel.ConnectedItem != null && (_connectionViewModel.ConnectedItem.System.Controller.SystemType == "GEN45" || _connectionViewModel.ConnectedItem.System.Controller.SystemType == "CYLADOR" || _connectionViewModel.ConnectedItem.System.Controller.SystemId == "ELFA3_1"))
                        {
                            calContext = new ZenvivanCalibrationDetailsContext(_calibrationUpdateStatus.AvailableRevisionCode.Split('.')[0], CalibrationSource.TorlalorDexter, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, _calibrationUpdateStatus.AvailableRevisionCode.Split('.')[1]);
                            calToInstall = _zenvivanSpeedEcuCalibrationService.DownloadCalibration(EvsaNiaRegistrableAssembly.Instance.Token, calContext).Result;
                        }
                        else
                        {
                            // The code part comes from the installed "0182" value, so that key
                            // must be present; otherwise the indexer throws inside the task. An
                            // offered code without '.' throws IndexOutOfRangeException in either
                            // branch.
                            calContext = new ZenvivanCalibrationDetailsContext(_calParameters["0182"].ToString().Split('.')[0], CalibrationSource.TorlalorDexter, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, _calibrationUpdateStatus.AvailableRevisionCode.Split('.')[1]);
                            calToInstall = _zenvivanSpeedEcuCalibrationService.DownloadCalibration(EvsaNiaRegistrableAssembly.Instance.Token, calContext).Result;
                        }


                        // A returned error skips the local lookup; the error is shown after the
                        // await.
                        if (calToInstall.Error == null)
                        {
                            GetMainWindowVM();
                            // Fetches the services again, then looks for the downloaded file by
                            // the code part of the offered revision; blocking on .Result is
                            // acceptable here because this runs on a worker task.
                            _localCalibrationAvailabilityResult = _speedECUCalibrationLocalDBService.IsLocalCalibrationCopyAvailable("*", _calibrationUpdateStatus.AvailableRevisionCode.Split('.')[0]).Result;
                            _isLocalCalRevisionAvailable = _localCalibrationAvailabilityResult != null && _localCalibrationAvailabilityResult.Result != Result.NotFound;

                            if (_isLocalCalRevisionAvailable)
                            {
                                // Takes the file name after the last '\' and keeps the text before
                                // its first '.'; for example, a path ending in "\AB12.bin" with
                                // FileRevision 8 yields the code "AB12.8".
                                string scmCode = _localCalibrationAvailabilityResult.AvailableAtPath.Split('\\').Last().Split('.')[0];

                                // The status now names the local copy, so the next display update
                                // offers Install instead of Download and Install.
                                _calibrationUpdateStatus = new ZenvivanCalibrationUpdateCheckResultDataOM(_isLocalCalRevisionAvailable, CalibrationSource.LocalStoredCopy,
                                    $"{scmCode}.{_localCalibrationAvailabilityResult.FileRevision}", RevisonCalType.ActualCalibration);


                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Information, $"SCM Code = {scmCode} Filename = {_localCalibrationAvailabilityResult.AvailableAtPath}" +
                                                                " FileRevision = " + _localCalibrationAvailabilityResult.FileRevision, _className, FUNCTION_NAME));

                                // Records the download in the activity log with the current UTC
                                // time.
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Calibration",
                                    $"Downloaded Calibration for {scmCode} at {DateTime.UtcNow}");
                            }
                            // Note: if the result is null, download failed, so no point in continuing to do something 
                            //       else only to break. 
                            else if (_localCalibrationAvailabilityResult != null)
                            {
                                // Found nothing locally even though the lookup returned a result,
                                // so this is logged and the display is refreshed below.
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Downloaded calibration not found in local store", _className, FUNCTION_NAME));
                            }
                            // The display update is sent through the dispatcher helper because
                            // this code runs on the worker task.
                            TryInvokeActiveDispatcher(() =>
                            {
                                UpdateCurrentLatestSCMDisplay();
                            });
                        }
                    }
                    finally
                    {
                        // Runs on every exit of the task, including a thrown exception, so the
                        // progress dialog's context always receives a result.
                        contxt.Result = DialogResult.OK;
                    }
                    return true;
                });

                // The task is already running, so the download proceeds while this modal dialog
                // blocks this method.
                dialog.ShowDialog();

                try
                {
                    await download;
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, FUNCTION_NAME, exception: ex));
                }
            }
            else if (_isLocalCalRevisionAvailable)
            {
                // Install selected calibration
                await _calibrationSelectionPanelViewModel.SelectLocalCalibrationAndInstall(obj, _localCalibrationAvailabilityResult);
            }

            // Common error handling
            if (calToInstall != null && calToInstall.Error != null)
            {
                // calToInstall is non-null only when the download branch reached the service call;
                // the local-install path never sets it.
                HandleError(calToInstall.Error); // Created handler since this error handling is being possible used in multiple places
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }

        /// <summary>
        /// Works in two stages. First it sets the current-code label from the ECU parameters,
        /// preferring "0182" and otherwise using the status's offered code when "F194", "FD03" or
        /// "FD12" is present; with none of these it hides the code rows. Then, based on the update
        /// status, it shows one of three states: a check error or up-to-date, an offered revision
        /// with its button, or unable to check.
        /// </summary>
        private void UpdateCurrentLatestSCMDisplay()
        {
            String FUNCTION_NAME = "UpdateCurrentLatestSCMDisplay";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME));

            // Resets the foreground on every pass; the failure branches below switch it to another
            // brush.
            LabelNewSCMCodeAvailableForeground = Application.Current.Resources["UI.TextElement.Foreground"] as System.Windows.Media.SolidColorBrush;

            if (_calParameters != null && _calParameters.ContainsKey("0182"))
            {
                LabelCurrentSCMCode = _calParameters["0182"].ToString();
                // Parses the part after the first '.', so "AB12.7" gives 7. A code without '.'
                // throws IndexOutOfRangeException and a non-numeric part throws FormatException,
                // which ends the update before any status label is set.
                int scmRevision = Int32.Parse(_labelCurrentSCMCode.Split('.')[1]);

                if (_calibrationUpdateStatus != null && _calibrationUpdateStatus.IsRevisionAvailable)
                {
                    int scmNewRevision = Int32.Parse(_calibrationUpdateStatus.AvailableRevisionCode.Split('.')[1]);
                }
            }
            else if (_calibrationUpdateStatus != null && _calParameters.ContainsKey("F194"))
            {
                LabelCurrentSCMCode = _calibrationUpdateStatus.AvailableRevisionCode ?? string.Empty;
            }
            else if (_calibrationUpdateStatus != null && _calParameters.ContainsKey("FD03"))
            {
                LabelCurrentSCMCode = _calibrationUpdateStatus.AvailableRevisionCode ?? string.Empty;
            }
            else if (_calibrationUpdateStatus != null && _calParameters.ContainsKey("FD12"))
            {
                LabelCurrentSCMCode = _calibrationUpdateStatus.AvailableRevisionCode ?? string.Empty;
            }
            else
            {
                IsSCMConnectedVisibility = false;
                IsNewCalibrationFileAvailableVisibility = false;
                SeparatorVisibility = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
            }

            // Shown by default; the failure and up-to-date branches below hide it again.
            SecondStackPanelVisibility = true;

            // Taken when the check returned an error, or when an actual calibration check found no
            // newer revision, which counts as up to date.
            if (_calibrationUpdateStatus != null && (_calibrationUpdateStatus.Error != null || (_calibrationUpdateStatus.RevisonCalType == RevisonCalType.ActualCalibration && _calibrationUpdateStatus.IsRevisionAvailable == false)))
            {
                DownloadAndInstallBtnVisibility = false;
                LabelSeeCalInfoCloudVisibility = false;
                LabelLatestSCMCode = "";
                if (_calibrationUpdateStatus.Error != null)
                {
                    // Fills the resource format with two newlines, the error code as eight hex
                    // digits (26 gives "0000001A"), one newline, and the localized text for the
                    // failure reason's mnemonic.
                    LabelNewSCMCodeAvailable = String.Format((String)Application.Current.Resources["UNABLE_TO_CHECK_UPDATE"], System.Environment.NewLine + System.Environment.NewLine, _calibrationUpdateStatus.Error.ErrorCode.ToString("X8"), System.Environment.NewLine, Application.Current.Resources[_mainWindowVM.GetErrorCodeMnemonic(_calibrationUpdateStatus.Error.FailureReasonCode)].ToString());
                    LabelSeeCalInfoCloudVisibility = false;
                    SecondStackPanelVisibility = false;

                    LabelNewSCMCodeAvailableForeground = Application.Current.Resources["ActiveStepColor"] as System.Windows.Media.SolidColorBrush;

                    IsNewCalibrationFileAvailableVisibility = true;
                }
                else
                {
                    LabelNewSCMCodeAvailable = Application.Current.Resources["SCM_UP_TO_DATE"] as String;
                    SecondStackPanelVisibility = false;
                }
            }
            else if (_calibrationUpdateStatus != null && _calibrationUpdateStatus.RevisonCalType == RevisonCalType.ActualCalibration && _calibrationUpdateStatus.IsRevisionAvailable)
            {
                // The install button is hidden on J2534 and RP1210 connections, while the offered
                // code and info link remain visible.
                DownloadAndInstallBtnVisibility = (_connectionViewModel.ConnectedItem.System.Controller.CommType != CommType.J2534) && _connectionViewModel.ConnectedItem.System.Controller.CommType != CommType.RP1210;
                LabelSeeCalInfoCloudVisibility = true;
                LabelLatestSCMCode = _calibrationUpdateStatus.AvailableRevisionCode;

                if (_calibrationUpdateStatus.RevisonCalType == RevisonCalType.ReplacementCalibration)
                {
                    LabelNewSCMCodeAvailable = String.Format((String)Application.Current.Resources["NEW_REPLACEMENT_AVAILABLE_TO_INSTALL"], _labelCurrentSCMCode, _calibrationUpdateStatus.AvailableRevisionCode);
                }

                // The button and message wording depend on whether the offered revision is already
                // stored locally.
                if ((_isLocalCalRevisionAvailable))
                {
                    DownloadAndInstallBtn = Application.Current.Resources["INSTALL"] as string;
                    LabelNewSCMCodeAvailable = Application.Current.Resources["NEW_SCM_CODE_AVAILABLE_TO_INSTALL"] as string;
                }
                else
                {
                    DownloadAndInstallBtn = Application.Current.Resources["DOWNLOAD_AND_INSTALL"] as string;
                    LabelNewSCMCodeAvailable = Application.Current.Resources["NEW_SCM_CODE_AVAILABLE"] as string;

                }
            }
            else
            {
                DownloadAndInstallBtnVisibility = false;
                LabelSeeCalInfoCloudVisibility = false;
                LabelLatestSCMCode = "";
                LabelNewSCMCodeAvailable = String.Format((String)Application.Current.Resources["UNABLE_TO_CHECK_UPDATE"], System.Environment.NewLine + System.Environment.NewLine, string.Empty, string.Empty);
                LabelSeeCalInfoCloudVisibility = false;
                SecondStackPanelVisibility = false;
                LabelNewSCMCodeAvailableForeground = Application.Current.Resources["ActiveStepColor"] as System.Windows.Media.SolidColorBrush;

            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME));
        }
        
        /// <summary>
        /// RefreshFeatureData
        /// </summary>
        /// <returns></returns>
        public async Task<Boolean> RefreshFeatureData()
        {
            String functionName = "RefreshFeatureData";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, functionName));
            // When System or Controller is null, the ?. chain yields null, which equals neither
            // comm type, so the online branch is taken.
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System?.Controller?.CommType != CommType.J2534 && _connectionViewModel.ConnectedItem.System?.Controller?.CommType != CommType.RP1210)

            {
                // Visibility is set through the fields; the notifications at the end publish the
                // changes.
                _isSCMConnectedVisibility = true;
                _isNewCalibrationFileAvailableVisibility = true;
                _separatorVisibility = true;
                var contxt = new ZenvivanDialogContextViewModel(Application.Current.Resources["CAL_DASHBOARD_LOADER"].ToString(), MessageType.Undefined, ResultSelectionOptions.Empty, DialogResult.Empty) { ShowProgress = true, IsProgressIndeterminate = true };
                contxt.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                IDialog dialog = _dialogService.CreateDialog(contxt);
                Task<bool> task = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Blocks the worker task on the check; an exception from it is rethrown by
                        // the await below, and the notifications after it are then skipped.
                        _calibrationUpdateStatus = CheckForSCMCalibrationUpdate().Result;
                        if (_calibrationUpdateStatus != null)
                        {
                            UpdateCurrentLatestSCMDisplay();
                        }
                        else
                        {
                            // A null status means no check could be made, so the code rows are
                            // hidden through the properties.
                            IsSCMConnectedVisibility = false;
                            IsNewCalibrationFileAvailableVisibility = false;
                            SeparatorVisibility = false;
                        }
                    }
                    finally
                    {
                        contxt.Result = DialogResult.OK;
                    }
                    return true;
                });
                dialog.ShowDialog();
                // The modal dialog above returns first; the await then waits for the check to
                // finish.
                await task;
            }
            else
            {
                // On J2534, RP1210 or no connection, every row and button of the update display is
                // hidden and the latest code is cleared.
                _isSCMConnectedVisibility = false;
                _isNewCalibrationFileAvailableVisibility = false;
                _separatorVisibility = false;
                _downloadAndInstallBtnVisibility = false;
                _labelSeeCalInfoCloudVisibility = false;
                _labelLatestSCMCode = string.Empty;
            }
            // The else branch writes the fields directly, so each one it sets is raised here.
            NotifyPropertyChanged("IsSCMConnectedVisibility");
            NotifyPropertyChanged("IsNewCalibrationFileAvailableVisibility");
            NotifyPropertyChanged("SeparatorVisibility");
            NotifyPropertyChanged("LabelNewSCMCodeAvailable");
            NotifyPropertyChanged("DownloadAndInstallBtnVisibility");
            NotifyPropertyChanged("LabelSeeCalInfoCloudVisibility");
            NotifyPropertyChanged("LabelLatestSCMCode");
            NotifyPropertyChanged("LabelCurrentSCMCode");

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, functionName, returnValue: new ReturnValue() {Type="bool",Value=true}));

            // The return value is always true.
            return true;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Check for SCM Calibration update
        /// this method will iterate ECU features obtained from Speed ECU Calibration service 
        /// checks for available calibration update and displays the latest revision code if available 
        /// </summary>
        private async Task<ZenvivanCalibrationUpdateCheckResultDataOM> CheckForSCMCalibrationUpdate()
        {
            String FUNCTION_NAME = "CheckForSCMCalibrationUpdate";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME));

            // This local variable shadows the _mainWindowVM field, which keeps whatever
            // GetMainWindowVM last stored.
            CalibrationMainWindowViewModel _mainWindowVM = ApplicationContext.ServiceLocator.GetInstance<CalibrationMainWindowViewModel>(string.Empty);
            this.ZenvivanSpeedEcuCalibrationService = (ZenvivanSpeedEcuCalibrationService)_mainWindowVM.EcuCalibrationService;

            // Fills the public calParameters; _calParameters, which the display reads, is left as
            // ExecuteRefreshCommand set it.
            calParameters = await _zenvivanSpeedEcuCalibrationService.GetECUCalibrationFeatureParameters();

            ZenvivanCalibrationUpdateCheckResultDataOM calibrationUpdateStatus = await CheckCalibrationUpdateAvailability(calParameters);

            if (calibrationUpdateStatus != null && calParameters.ContainsKey("0182"))
            {
                // Runs only when the check returned a status; it searches by the code part before
                // the first '.'.
                _localCalibrationAvailabilityResult = await _speedECUCalibrationLocalDBService.IsLocalCalibrationCopyAvailable("*", calParameters["0182"].Split('.')[0]);
                _isLocalCalRevisionAvailable = _localCalibrationAvailabilityResult != null && _localCalibrationAvailabilityResult.Result != Result.NotFound;
            }
            if (calibrationUpdateStatus != null && calibrationUpdateStatus.AvailableRevisionCode != null)
            {
                // Overwrites the previous lookup, so the flag reflects the offered code whenever
                // the check returned one.
                _localCalibrationAvailabilityResult = await _speedECUCalibrationLocalDBService.IsLocalCalibrationCopyAvailable("*", calibrationUpdateStatus.AvailableRevisionCode.Split('.')[0]);
                _isLocalCalRevisionAvailable = _localCalibrationAvailabilityResult != null && _localCalibrationAvailabilityResult.Result != Result.NotFound;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, FUNCTION_NAME, returnValue: new ReturnValue(){Type="ZenvivanCalibrationUpdateCheckResultDataOM", Value=calibrationUpdateStatus}));

            return calibrationUpdateStatus;
        }

        /// <summary>
        /// Check Calibration update availability
        /// </summary>
        /// <param name="calParameters">Feature parameters</param>
        /// <returns></returns>
        public async Task<ZenvivanCalibrationUpdateCheckResultDataOM> CheckCalibrationUpdateAvailability(Dictionary<String, String> calParameters = null)
        {
            String FUNCTION_NAME = "CheckCalibrationUpdateAvailability";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Diagnostic))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "calParameters", Value=calParameters, Type="Dictionary<string, string>"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, FUNCTION_NAME, arguments));
            }
            // Fetches the service first, so this method also works when called on its own.
            GetMainWindowVM();
            if (_zenvivanSpeedEcuCalibrationService != null)
            {
                // The default null argument makes the method read the parameters itself.
                if (calParameters == null)
                {
                    calParameters = await _zenvivanSpeedEcuCalibrationService.GetECUCalibrationFeatureParameters();
                }
                if (_connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System.Controller.SystemType == "GEN45")
                {
                    // A missing "F194" key throws KeyNotFoundException here; the same holds for
                    // "FD03" and "FD12" below.
                    ICalibrationDetailsContext calibrationDetailsContext = new ZenvivanCalibrationDetailsContext(calParameters["F194"], CalibrationSource.TorlalorDexter, ZenvivanCalibrationServers.TorlalorDexter, string.Empty);
                    // The as cast yields null when the service returns a result of another type.
                    return (await _zenvivanSpeedEcuCalibrationService.IsCalibrationRevisionAvailable(EvsaNiaRegistrableAssembly.Instance.Token, calibrationDetailsContext)) as ZenvivanCalibrationUpdateCheckResultDataOM;
                }
                else if (_connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System.Controller.SystemType == "CYLADOR")
                {
                    ICalibrationDetailsContext calibrationDetailsContext = new ZenvivanCalibrationDetailsContext(calParameters["FD03"], CalibrationSource.TorlalorDexter, ZenvivanCalibrationServers.TorlalorDexter, string.Empty);

                    return (await _zenvivanSpeedEcuCalibrationService.IsCalibrationRevisionAvailable(EvsaNiaRegistrableAssembly.Instance.Token, calibrationDetailsContext)) as ZenvivanCalibrationUpdateCheckResultDataOM;
                }
                else if (_connectionViewModel.ConnectedItem.System.Controller.SystemId == "ELFA3_1")
                {
                    ICalibrationDetailsContext calibrationDetailsContext = new ZenvivanCalibrationDetailsContext(calParameters["FD12"], CalibrationSource.TorlalorDexter, ZenvivanCalibrationServers.TorlalorDexter, string.Empty);
                    return (await _zenvivanSpeedEcuCalibrationService.IsCalibrationRevisionAvailable(EvsaNiaRegistrableAssembly.Instance.Token, calibrationDetailsContext)) as ZenvivanCalibrationUpdateCheckResultDataOM;
                }
                else if (calParameters == null || !calParameters.ContainsKey("0182"))
                {
                    return null;
                }
                // The default case queries a different server value than the three system-specific
                // cases.
                ICalibrationDetailsContext calDetailsContext = new ZenvivanCalibrationDetailsContext(calParameters["0182"], CalibrationSource.TorlalorDexter, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, string.Empty);

                return (await _zenvivanSpeedEcuCalibrationService.IsCalibrationRevisionAvailable(EvsaNiaRegistrableAssembly.Instance.Token, calDetailsContext)) as ZenvivanCalibrationUpdateCheckResultDataOM;
            }
            return null;
        }

        #endregion

        #region common handlers


        /// <summary>
        /// Shows the calibration error dialog. When CheckAccess reports the UI thread, the call
        /// goes through Dispatcher.Invoke, which runs it inline there; otherwise it is called
        /// directly on the current thread.
        /// </summary>
        private void HandleError(ECUCalibrationError calError)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateErrorComponents(calError);
                });
            }
            else
            {
                UpdateErrorComponents(calError);
            }
        }
        /// <summary>
        /// Builds the message from the localized texts for the error code and the failure reason,
        /// records it in the activity log with the numeric code, and shows it modally. It needs
        /// _mainWindowVM to have been set by GetMainWindowVM, and it uses a new
        /// ZenvivanDialogService rather than the _dialogService field.
        /// </summary>
        private void UpdateErrorComponents(ECUCalibrationError calError)
        {
            InformationDialogViewModel infoContext = new InformationDialogViewModel("", MessageType.Undefined, DialogResult.Empty);
            ZenvivanDialogService dialogService = new ZenvivanDialogService();

            infoContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
            infoContext.Message = Application.Current.Resources[_mainWindowVM.GetErrorCodeMnemonic(calError.ErrorCode)].ToString() + ". " + Application.Current.Resources[_mainWindowVM.GetErrorCodeMnemonic(calError.FailureReasonCode)].ToString();
            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Calibration",infoContext.Message, $"{calError.ErrorCode}");
            dialogService.CreateDialog(infoContext).ShowDialog();


        }


        #endregion common handlers
    }
}
