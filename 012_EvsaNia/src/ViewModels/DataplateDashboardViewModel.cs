/*
 * Reads the dataplate parameters of the connected system through its "DATAPLATE" feature service
 * and shows them in a bound collection that follows the connection state. A connection event, tab
 * selection or the refresh command leads to FetchParameters. It reads the list on the calling
 * thread, then clears and rebuilds DataplateParameters on the dispatcher and writes three key
 * values to the activity log. On selection, the read runs on a background task behind a progress
 * dialog; for some system types a calibration-update check follows and its result becomes
 * CalibrationUpdateNotification; a serial-number verification dialog is then shown once per
 * connection. A disconnect shuts the service down and resets the collection, the notification and
 * the serial-number state.
 */
using EltaNia.Services;
using Common;
using Applications.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.Models;
using BaseServices.Models;
using CommServices.Services.Comms;
using System.Web;
using SkiaSharp;
using EltaNia;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// A feature view model whose collaborators are resolved from the application service locator
    /// in the constructor; the connection view model, the calibration view model and the work order
    /// view model are shared instances that this class only reads from or subscribes to.
    /// </summary>
    public class DataplateDashboardViewModel : SystemFeatureViewModel
    {
        #region Properties

        /// <summary>
        /// Source of the connected item and its system; its ConnectionChanged event drives the read
        /// and reset logic. It is filled through TryGetInstance, so it stays null when nothing is
        /// registered, which is why most reads check it first.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Replaced by each FetchParameters call with the connected system's feature service; kept
        /// in a field so a later disconnect can call Shutdown on the last service used.
        /// </summary>
        private DataplateService _dataplateService;
        private bool _isInitialized;
        /// <summary>
        /// Used for the progress dialogs and the serial-number dialogs; the error dialogs in the
        /// catch blocks create their own dialog service instead.
        /// </summary>
        private IDialogService _dialogService;
        /// <summary>
        /// Class name written into every entry and exit log message.
        /// </summary>
        private string _className = "DataplateDashboardViewModel";
        /// <summary>
        /// Refilled in place (Clear then Add) rather than replaced, so a view bound to this
        /// instance sees each new read through collection change notifications.
        /// </summary>
        private ObservableCollection<IParameter> _dataplateParameters = new ObservableCollection<IParameter>();

        public ICommand RefreshCommand { get; set; } = null;
        public ICommand SaveCommand { get; set; } = null;
        public ICommand NavigateToCalibrationCommand { get; set; } = null;

        /// <summary>
        /// Passed into every notification that is created, so the notification's close action runs
        /// Execute_CloseCalibrationNotification and clears the property.
        /// </summary>
        private ICommand _closeCalibrationNotificationCommand = null;

        /// <summary>
        /// Stays null when not registered; the calibration update check is skipped in that case.
        /// </summary>
        private CalibrationDashboardViewModel? _calibrationDashboardViewModel;
        private NotificationViewModel _calibrationUpdateNotification;

        /// <summary>
        /// Set after ShowBatteryPackSerialNumber runs and reset on disconnect, so the serial-number
        /// dialog appears at most once per connection however often the tab is selected.
        /// </summary>
        private bool _isBatteryPackSerialNumberDialogShown = false;

        /// <summary>
        /// Gates the refresh command; kept current by OnServiceLocatorServiceChanged when the
        /// registration is added, modified or removed.
        /// </summary>
        private WorkOrderDashboardViewModel? _workorderVM { get; set; }

        /// <summary>
        /// Null means no notification is shown; the close command can only run while it holds a
        /// value. It is set from dispatcher callbacks in the selection path.
        /// </summary>
        public NotificationViewModel? CalibrationUpdateNotification
        {
            get
            {
                return _calibrationUpdateNotification;
            }
            set
            {
                SetPropertyValue(ref _calibrationUpdateNotification, value);
            }
        }

        public ObservableCollection<IParameter> DataplateParameters
        {
            get
            {
                return this._dataplateParameters;
            }
            set
            {
                base.SetPropertyValue(ref _dataplateParameters, value);
            }
        }

        /// <summary>
        /// Returns the connected system's title, or an empty string when there is no connection; it
        /// is formatted into the calibration notification texts.
        /// </summary>
        public string? SelectedSyStem
        {
            get
            {
                string systemName = string.Empty;

                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    systemName = _connectionViewModel.ConnectedItem.System.Title;
                }
                return systemName;
            }
        }

        private bool _isSerialNumberApplicable = false;

        /// <summary>
        /// True only when the connected controller's SystemIdentifiers contain a "SerialNumber"
        /// key; recomputed each time the tab is selected.
        /// </summary>
        public bool IsSerialNumberApplicable
        {
            get
            {
                return _isSerialNumberApplicable;
            }
            set
            {
                SetPropertyValue(ref _isSerialNumberApplicable, value);
            }
        }

        private string _serialNumber = string.Empty;

        /// <summary>
        /// Set on selection from the "SerialNumber" identifier; it is null when no such identifier
        /// exists or when the stored value is not a ParameterValue.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            private set
            {
                SetPropertyValue(ref _serialNumber, value);
            }
        }

        /// <summary>
        /// The last list read from the dataplate service, or null when the read returned null;
        /// written by FetchParameters and read by BuildDataplateParameters and LogActivity.
        /// </summary>
        private IList<BaseServices.Models.IParameter> parameters { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves its collaborators, subscribes to connection changes, then creates the commands;
        /// the dialog service has a local fallback, while the other lookups leave their fields null
        /// when nothing is registered.
        /// </summary>
        public DataplateDashboardViewModel()
        {
            string functionName = "DataplateDashboardViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName), LogLevel.INFO);

            IConnectionViewModel connectionViewModel;
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
            }

            CalibrationDashboardViewModel calibration;
            if (ApplicationContext.ServiceLocator.TryGetInstance<CalibrationDashboardViewModel>(out calibration))
            {
                _calibrationDashboardViewModel = calibration;
            }

            IDialogService dialogService;
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out dialogService))
            {
                _dialogService = dialogService;
            }
            else
            {
                // With no registered dialog service, a local ZenvivanDialogService is used so the
                // dialogs in this class always have a service.
                _dialogService = new ZenvivanDialogService();
            }


            _closeCalibrationNotificationCommand = new RelayCommand(Execute_CloseCalibrationNotification, CanExecute_CloseCalibrationNotification);

            // From here on, every connection status change reaches
            // ConnectionViewModel_ConnectedItemChanged, which either reads the dataplate or resets
            // the view.
            _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
            RefreshCommand = new RelayCommand(Execute_RefreshView, CanExecute_RefreshView);
            SaveCommand = new RelayCommand(Execute_SaveView, CanExecute_SaveView);

            NavigateToCalibrationCommand = new RelayCommand(Execute_NavigateToCalibration, CanExecute_NavigateToCalibration);

            // Fetched once with an empty key; later registrations and removals are tracked by
            // OnServiceLocatorServiceChanged.
            _workorderVM = ApplicationContext.ServiceLocator.GetInstance<WorkOrderDashboardViewModel>(string.Empty);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }
        #endregion

        #region Command Implementation
        /// <summary>
        /// The close command is enabled only while a notification is present.
        /// </summary>
        private bool CanExecute_CloseCalibrationNotification(object obj)
        {
            return CalibrationUpdateNotification != null;
        }

        private void Execute_CloseCalibrationNotification(object obj)
        {
            string functionName = "Execute_CloseCalibrationNotification";
            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "obj", Value = obj, Type = "object" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            // Clearing the property is what removes the notification from the bound view.
            CalibrationUpdateNotification = null;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }

        /// <summary>
        /// To Execute when connection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string functionName = "ConnectionViewModel_ConnectedItemChanged";
            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "sender", Value = sender, Type = "object" }},
                        { new Argument() { Name = "e", Value = e, Type = "ConnectionStatusChangedEventArgs" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            // Only a Connected status with a current item counts as a connection; a null argument
            // or any other status takes the reset branch below.
            if (e != null && e.CurrentStatus == ConnectionStatus.Connected && e.CurrentItem != null)
            {
                // The listed system IDs (one prefix match on "GTIS5_ELFA3_V3_2", the rest exact)
                // get no automatic read on connect; their collection changes only when the tab is
                // selected or refreshed.
                if (!(e.CurrentItem.System.Id.Equals(ControllerViewModelFactory.ACCESSORY_INVERTOR) ||
                    e.CurrentItem.System.Id.StartsWith("GTIS5_ELFA3_V3_2") || e.CurrentItem.System.Id.Equals("GTIS5_FUSION") ||
                    e.CurrentItem.System.Id.Equals(ControllerViewModelFactory.NEXUS) || e.CurrentItem.System.Id.Equals("VCCU") ||
                    e.CurrentItem.System.Id.Equals(ControllerViewModelFactory.CHARGE_CONTROL_UNIT_1) || e.CurrentItem.System.Id.Equals(ControllerViewModelFactory.COOLANTHEATER)))
                {
                    FetchParameters();
                }


            }
            else
            {
                // Null-conditional because no read may have happened yet on this connection, in
                // which case there is no service to shut down.
                _dataplateService?.Shutdown();
                // The shown values are a bound collection, so they are cleared on the dispatcher.
                TryInvokeActiveDispatcher(() => _dataplateParameters?.Clear());
                CalibrationUpdateNotification = null;

                // Resetting the flag lets the serial-number dialog appear again on the next
                // connection.
                _isBatteryPackSerialNumberDialogShown = false;

                TryInvokeActiveDispatcher(() =>
                {
                    IsSerialNumberApplicable = false;
                });
            }

            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }

        /// <summary>
        /// Does work only when the tab becomes selected. The steps run in order: serial-number
        /// state on the dispatcher, a progress dialog, a background task for the read and
        /// calibration check, the dialog itself, and then the serial-number dialog. Any exception
        /// in these steps is turned into a generic dataplate error dialog.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);

                if (currentIsSelectedValue)
                {
                    TryInvokeActiveDispatcher(() =>
                    {
                        if (_connectionViewModel != null && 
                        _connectionViewModel.ConnectedItem != null && 
                        _connectionViewModel.ConnectedItem.System != null && 
                        _connectionViewModel.ConnectedItem.System.Controller != null && 
                        _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null)
                        {
                            // For example, a controller whose SystemIdentifiers hold a
                            // "SerialNumber" entry makes this true; a null identifier map or no
                            // connection takes the else branch and gives false.
                            IsSerialNumberApplicable = _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber");
                        }
                        else
                        {
                            IsSerialNumberApplicable = false;
                        }
                        if (IsSerialNumberApplicable)
                        {
                            // The result of TryGetValue is discarded because ContainsKey was just
                            // checked; a value that is not a ParameterValue gives a null
                            // SerialNumber.
                            _ = _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out var serailNo);
                            SerialNumber = (serailNo as ParameterValue)?.Value?.ToString();
                        }
                        else
                        {
                            SerialNumber = null;
                        }
                    });

                    string de = Application.Current.Resources["READSCMDATA"] as string;
                    // Indeterminate progress dialog with the READSCMDATA text; the background task
                    // ends it by setting its Result in the finally block.
                    var dialogContext = new ZenvivanDialogContextViewModel(de, MessageType.Progress, ResultSelectionOptions.None, DialogResult.OK) { ShowProgress = true, IsProgressIndeterminate = true };
                    IDialog diaIDialog = _dialogService.CreateDialog(dialogContext);

                    // The read and the calibration check run off the calling thread; the task is
                    // not awaited here, and the dialog shown below stays up until the task's
                    // finally block runs.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            this.FetchParameters();


                            // The calibration check needs a calibration view model and a
                            // communication type that is neither J1939 nor IsoBlue.
                            if (_calibrationDashboardViewModel != null && _connectionViewModel.ConnectedItem.System.Controller.CommType != CommType.J1939 && _connectionViewModel.ConnectedItem.System.Controller.CommType != CommType.IsoBlue)
                            {
                                ZenvivanCalibrationUpdateCheckResultDataOM? calibrationUpdateCheckResultDataOM;
                                // Only systems of type TELMERIO, GEN45 or CYLADOR, or with system
                                // ID ELFA3_1, are checked; for example, a GEN45 controller on any
                                // other communication type gets a notification, while other types
                                // get none.
                                if ((_connectionViewModel.ConnectedItem.System.Controller.SystemType == "TELMERIO" || 
                                    _connectionViewModel.ConnectedItem.System.Controller.SystemType == "GEN45" ||
                                    _connectionViewModel.ConnectedItem.System.Controller.SystemType == "CYLADOR") || 
                                    _connectionViewModel.ConnectedItem.System.Controller.SystemId == "ELFA3_1")
                                {
                                    // Awaited on the background task with a null argument; every
                                    // UI update that follows is sent to the dispatcher.
                                    calibrationUpdateCheckResultDataOM = await _calibrationDashboardViewModel.CheckCalibrationUpdateAvailability(null);

                                    TryInvokeActiveDispatcher(() =>
                                    {
                                        if (calibrationUpdateCheckResultDataOM is not null)
                                        {
                                            #region --->> Calibration update/status notification

                                            de = string.Empty;

                                            // Three outcomes: a new revision gives an update
                                            // notification that also carries the navigate command,
                                            // no revision and no error gives a success
                                            // notification, and an error gives an error-specific
                                            // notification.
                                            if (calibrationUpdateCheckResultDataOM.IsRevisionAvailable)
                                            {
                                                de = string.Format(Application.Current.Resources["NEWCALAVAILABLEFOR"] as string, SelectedSyStem);
                                                // Prompt a notification to update the calibration for the connected ECU
                                                CalibrationUpdateNotification = new CalibrationUpdateNotificationViewModel(de, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000, NavigateToCalibrationCommand);
                                            }
                                            else if (!calibrationUpdateCheckResultDataOM.IsRevisionAvailable &&
                                                    calibrationUpdateCheckResultDataOM.Error is null)
                                            {
                                                de = string.Format(Application.Current.Resources["SCM_UP_TO_DATE"] as string, SelectedSyStem);
                                                // Prompt a notification to inform SCM is up to date
                                                CalibrationUpdateNotification = new AlertNotificationViewModel(de, NotificationAlertType.Success, _closeCalibrationNotificationCommand, 30000);
                                            }
                                            else if (calibrationUpdateCheckResultDataOM.Error is not null)
                                            {
                                                // Four error codes map to their own resource message
                                                // and CommonEventErrorCodes value, code 27 passes
                                                // the received code through unchanged, and any other
                                                // code falls back to the unknown-error message.
                                                switch (calibrationUpdateCheckResultDataOM.Error.ErrorCode)
                                                {
                                                    case 0x2001102:
                                                        CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["UNABLE_TO_CHECK_CAL_NO_INTERNET"] as string, (int)CommonEventErrorCodes.DataPlateNoInternetError, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                                        break;
                                                    case 0x2011002:
                                                        CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["UNABLE_TO_CHECK_CAL_AUTH_ERROR"] as string, (int)CommonEventErrorCodes.DataplateCALAuthError, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                                        break;
                                                    case 0x2011003:
                                                        CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["UNABLE_TO_CHECK_CAL_INVALID_RESPONSE"] as string, (int)CommonEventErrorCodes.DataplateCALInvalidResponse, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                                        break;
                                                    case 0x2011004:
                                                        CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["UNABLE_TO_CHECK_CAL_CODE_NOT_FOUND"] as string, (int)CommonEventErrorCodes.DataplateCALCodeNotFound, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                                        break;
                                                    case 27:
                                                        CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["ECU_VERSION_IS_HIGHER_THAN_SERVER_ERROR"] as string, calibrationUpdateCheckResultDataOM.Error.ErrorCode, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                                        break;
                                                    default:
                                                        CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["UNABLE_TO_CHECK_CAL_UNKNOWN_ERROR"] as string, (int)CommonEventErrorCodes.DataplateCALUnknownError, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                                        break;
                                                }
                                                // The cast holds because every case of the switch
                                                // above creates a
                                                // DataplateErrorNotificationViewModel; the message
                                                // and error code go to the activity log.
                                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DataPlate", CalibrationUpdateNotification.Message ?? "", $"{((DataplateErrorNotificationViewModel)CalibrationUpdateNotification).ErrorCode}");

                                            }
                                            if (CalibrationUpdateNotification != null)
                                            {
                                                // Starts the closing countdown of the notification
                                                // chosen above.
                                                CalibrationUpdateNotification.BeginNotificationClosureCountdown();
                                            }
                                            #endregion
                                        }
                                        else
                                        {
                                            // A null check result is reported the same way as an
                                            // unknown error code.
                                            CalibrationUpdateNotification = new DataplateErrorNotificationViewModel(Application.Current.Resources["UNABLE_TO_CHECK_CAL_UNKNOWN_ERROR"] as string, (int)CommonEventErrorCodes.DataplateCALUnknownError, Application.Current.Resources["UNABLE_TO_CHECK_CAL"] as string, NotificationAlertType.Information, _closeCalibrationNotificationCommand, 30000);
                                        }
                                    });
                                }
                            }

                        }
                        finally
                        {
                            // Set in finally so the progress dialog ends even when the read or the
                            // calibration check throws.
                            dialogContext.Result = DialogResult.Cancel;
                        }

                        return true;
                    });
                    // Shown only after the background task has been started, so that task's
                    // finally block is what ends the dialog.
                    diaIDialog.ShowDialog();

                    // Runs after the progress dialog returns, at most once per connection, and not
                    // on IsoBlue connections.
                    if (IsSerialNumberApplicable && !_isBatteryPackSerialNumberDialogShown && _connectionViewModel.ConnectedItem.System.Controller.CommType != CommType.IsoBlue)
                    {
                        ShowBatteryPackSerialNumber();
                    }

                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Empty;
                // Uses the same dialog content, error code and activity-log entry as the error
                // path in FetchParameters, but shows the dialog from a new dialog service
                // instance.
                errorMessage = Application.Current.Resources["DATAPLATE_UNKNOWN_ERROR"].ToString();

                var dialogContext = new ZenvivanDialogContextViewModel(errorMessage, MessageType.Error, ResultSelectionOptions.OverrideResponse, DialogResult.Cancel);
                dialogContext.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)CommonEventErrorCodes.UnknownErrorDataplate;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Dataplate", errorMessage, $"{dialogContext.ErrorCode}");

                var diaIDialog = new ZenvivanDialogService().CreateDialog(dialogContext);
                diaIDialog.ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }

        /// <summary>
        /// Saving is only possible while the connection view model reports a connection.
        /// </summary>
        private bool CanExecute_SaveView(object obj)
        {
            return _connectionViewModel != null && _connectionViewModel.IsConnected;
        }

        private void Execute_SaveView(object obj)
        {
            string functionName = "Execute_SaveView";
            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "obj", Value = obj, Type = "object" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            // The command parameter must be the DataGrid to export; the report title comes from
            // the SYSTEM_INFORMATION resource.
            var reportGenerator = new ReportGenerator((Application.Current.Resources["SYSTEM_INFORMATION"]).ToString());


            reportGenerator.GenerateReport("DataplateDashboardViewModel", (System.Windows.Controls.DataGrid)obj);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }
        /// <summary>
        /// Refresh is disabled while the work order view model reports a connected image, and
        /// enabled when no work order view model is available.
        /// </summary>
        private bool CanExecute_RefreshView(object obj)
        {
            return _workorderVM == null || !_workorderVM.IsImageConnected;
        }

        private void Execute_NavigateToCalibration(object obj)
        {
            var functionName = "Execute_NavigateToCalibration";
            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "obj", Value = obj, Type = "object" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            MainWindowViewModel mainWindowVM = ApplicationContext.ServiceLocator.GetInstance<MainWindowViewModel>(string.Empty);

            // Activates the first tab whose content has ViewModelType "CalibrationViewModel"; when
            // no tab matches, FirstOrDefault gives null and that null becomes the ActiveItem.
            mainWindowVM.ApplicationContent.ActiveItem = mainWindowVM.ApplicationContent.Items.OfType<TabMenuItemViewModel>().FirstOrDefault(x => x.Content.ViewModelType == "CalibrationViewModel");

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }

        private bool CanExecute_NavigateToCalibration(object obj)
        {
            // Navigation to the calibration tab is always allowed.
            return true;
        }

        /// <summary>
        /// Rereads the dataplate behind a modal progress dialog; the read runs on a background task
        /// and the dialog text is the same READSCMDATA resource used on selection.
        /// </summary>
        private async void Execute_RefreshView(object obj)
        {
            string functionName = "Execute_RefreshView";

            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "obj", Value = obj, Type = "object" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            string dText = Application.Current.Resources["READSCMDATA"].ToString();
            var contxt = new ProgressDialogContextViewModel(dText, MessageType.Progress, ResultSelectionOptions.None, DialogResult.Cancel);
            contxt.IsIndeterminate = true;
            var diag = _dialogService.CreateDialog(contxt);
            // The task closes the progress dialog itself by setting the result, also when the read
            // throws; the one-second delay keeps the dialog visible for at least that long even
            // when the read returns at once.
            Task<bool> task = Task.Run(async () =>
            {
                try
                {
                    this.FetchParameters();
                    await Task.Delay(1000);
                }
                finally
                {
                    contxt.Result = DialogResult.Cancel;
                }

                return true;
            });
            diag.ShowDialog();
            // Awaited after the dialog returns, so the exit log is written only once the read and
            // the delay have finished.
            await task;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }


        #endregion

        #region Private Members
        /// <summary>
        /// Appends the last read list to the bound collection; the caller clears it first in the
        /// same dispatcher call. A null or empty list leaves the collection empty.
        /// </summary>
        private void BuildDataplateParameters()
        {
            string functionName = "BuildDataplateParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName), LogLevel.INFO);

            if (parameters != null && parameters.Count > 0)
            {
                foreach (var item in parameters)
                {
                    // An entry with an empty DisplayValue whose read status is Failure is shown
                    // with the NOT_AVAILABLE text; an empty value without a failed read is added
                    // as it is.
                    if (string.IsNullOrEmpty(item.DisplayValue) && (item as Parameter).ReadStatus.Status == Status.Failure)
                    {
                        (item as Parameter).DisplayValue = Application.Current.Resources["NOT_AVAILABLE"].ToString();
                    }
                    _dataplateParameters.Add(item);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }

        /// <summary>
        /// Does nothing when there is no connected item or the feature service is not a
        /// DataplateService. Otherwise it reads on the calling thread, rebuilds the collection on
        /// the dispatcher and logs the key values. Any exception becomes an error dialog instead of
        /// reaching the caller.
        /// </summary>
        private void FetchParameters()
        {
            string functionName = "FetchParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName), LogLevel.INFO);

            try
            {
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    // The "as" cast gives null when the feature service has another type, which
                    // skips the read.
                    _dataplateService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("DATAPLATE") as DataplateService;

                    if (_dataplateService != null)
                    {
                        // A null result from ReadDataplate stays null here; LogActivity then logs
                        // "Failed To Read" for all three values, because Where throws on a null
                        // source and each block catches it.
                        parameters = _dataplateService.ReadDataplate()?.ToList();
                        TryInvokeActiveDispatcher(() =>
                        {
                            // Clearing and rebuilding run in one dispatcher call, so old and new
                            // entries never appear together in the view.
                            _dataplateParameters.Clear();
                            BuildDataplateParameters();
                        });
                        // Runs on the calling thread with the same list that was handed to the
                        // rebuild.
                        LogActivity(parameters);
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Empty;
                errorMessage = Application.Current.Resources["DATAPLATE_UNKNOWN_ERROR"].ToString();

                var dialogContext = new ZenvivanDialogContextViewModel(errorMessage, MessageType.Error, ResultSelectionOptions.OverrideResponse, DialogResult.Cancel);
                dialogContext.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)CommonEventErrorCodes.UnknownErrorDataplate;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Dataplate", errorMessage, $"{dialogContext.ErrorCode}");

                // FetchParameters may run on a background task, so the dialog window is created
                // and shown on the dispatcher.
                TryInvokeActiveDispatcher(() =>
                {
                    var diaIDialog = new ZenvivanDialogService().CreateDialog(dialogContext);
                    diaIDialog.ShowDialog();
                });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Writes the SCM code, engine serial number and SCM part number to the activity log. Each
        /// lookup has its own try block, so a missing ID only affects its own entry; for example, a
        /// list without "1480" logs "Engine Serial Number: Failed To Read" and still logs the other
        /// two values.
        /// </summary>
        private void LogActivity(IList<IParameter> parameters)
        {
            // The logger from the locator is cast to ActivityLogger before use.
            var logger = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>() as ActivityLogger; try
            {
                // First throws when no parameter has this ID, so the catch logs "Failed To Read"
                // the same way as an empty value. The SCM code is the "0182" parameter, as the
                // report header reads it.
                var data = parameters.Where(p => p.ID == "0182").First();
                // An entry that is present but has an empty display value is logged as a failed
                // read, like a missing one.
                if(data == null || string.IsNullOrEmpty(data.DisplayValue))
                {
                    logger.Log("Dataplate", "SCM Code: Failed To Read");
                }
                else
                {
                    logger.Log("Dataplate", "SCM Code: "+data.DisplayValue);
                }
            }
            catch (Exception ex)
            {
                logger.Log("Dataplate", "SCM Code: Failed To Read");
            }
            
            try
            {
                // The "1480" parameter is logged under the label Engine Serial Number; a missing
                // ID or an empty value both log a failed read.
                var data = parameters.Where(p => p.ID == "1480").First();
                if (data == null || string.IsNullOrEmpty(data.DisplayValue))
                {
                    logger.Log("Dataplate", "Engine Serial Number: Failed To Read");
                }
                else
                {
                    logger.Log("Dataplate", "Engine Serial Number: " + data.DisplayValue);
                }
            }
            catch 
            {
                logger.Log("Dataplate", "Engine Serial Number: Failed To Read");
            }

            try
            {
                // The "92BF" parameter is logged under the label SCM Part Number, with the same
                // failure handling as the two entries above.
                var data = parameters.Where(p => p.ID == "92BF").First();
                if (data == null || string.IsNullOrEmpty(data.DisplayValue))
                {
                    logger.Log("Dataplate", "SCM Part Number: Failed To Read");
                }
                else
                {
                    logger.Log("Dataplate", "SCM Part Number: " + data.DisplayValue);
                }
            }
            catch
            {
                logger.Log("Dataplate", "SCM Part Number: Failed To Read");
            }
        }

        /// <summary>
        /// Keeps _workorderVM in step with the locator: an added or modified registration gives the
        /// new instance (null if it has another type), and any other change clears it, which
        /// re-enables refresh.
        /// </summary>
        protected override void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs)
        {
            string functionName = "OnServiceLocatorServiceChanged";
            if (MsgLogger.Instance.CanLogMsg((LogLevel.INFO)))
            {
                List<Argument> inputParams = new List<Argument>
                {
                        { new Argument() { Name = "sender", Value = sender, Type = "object" }},
                        { new Argument() { Name = "eventArgs", Value = eventArgs, Type = "ServiceChangedEventArgs" }}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName, inputParams), LogLevel.INFO);
            }
            base.OnServiceLocatorServiceChanged(sender, eventArgs);

            // Only the WorkOrderDashboardViewModel registration with an empty key is tracked;
            // other service changes are handled only by the base class.
            if (eventArgs != null && eventArgs.ServiceKey.Equals(new ServiceKey<WorkOrderDashboardViewModel>(string.Empty)))
            {
                if (eventArgs.ChangeType == ServiceChangeType.Added || eventArgs.ChangeType == ServiceChangeType.Modified)
                {
                    _workorderVM = eventArgs.NewService as WorkOrderDashboardViewModel;
                }
                else
                {
                    _workorderVM = null;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }

        /// <summary>
        /// Shows the serial number for the user to verify, or an error dialog with the
        /// PACK_SERIAL_NUMBER_READ_FAILED code when it is null, empty or whitespace. Exceptions are
        /// only logged.
        /// </summary>
        private void ShowBatteryPackSerialNumber()
        {
            string functionName = "ShowBatteryPackSerialNumber";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, functionName), LogLevel.INFO);

            try
            {
                if (!string.IsNullOrWhiteSpace(SerialNumber))
                {
                    // The format gets the serial number followed by two newlines as its arguments;
                    // both dialogs share the VERIFY_CONNECTION title.
                    ZenvivanDialogContextViewModel dialogContextViewModel = new ZenvivanDialogContextViewModel(string.Format(Application.Current.Resources["BATTERY_PACK_SERIAL_NUMBER_VERIFICATION"].ToString(), SerialNumber, Environment.NewLine, Environment.NewLine), MessageType.Warning, ResultSelectionOptions.OverrideResponse, DialogResult.Cancel);
                    dialogContextViewModel.DialogTitle = Application.Current.Resources["VERIFY_CONNECTION"].ToString();
                    _dialogService.CreateDialog(dialogContextViewModel).ShowDialog();
                }
                else
                {
                    ZenvivanDialogContextViewModel dialogContextViewModel = new ZenvivanDialogContextViewModel(Application.Current.Resources["SERIAL_NUMBER_READ_FAILED"].ToString(), MessageType.Error, ResultSelectionOptions.OverrideResponse, DialogResult.Cancel);
                    dialogContextViewModel.ErrorCode = (int)CommonEventErrorCodes.PACK_SERIAL_NUMBER_READ_FAILED;
                    dialogContextViewModel.DialogTitle = Application.Current.Resources["VERIFY_CONNECTION"].ToString();
                    _dialogService.CreateDialog(dialogContextViewModel).ShowDialog();
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred " + "Error while showing battery pack serial number information to the user.", _className, functionName, exception: exception), LogLevel.ERROR);
            }
            finally
            {
                // Set in finally, so a dialog that fails to show is still counted as shown and is
                // not retried on the next selection during the same connection.
                _isBatteryPackSerialNumberDialogShown = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, functionName), LogLevel.INFO);
        }
        #endregion
    }
}
