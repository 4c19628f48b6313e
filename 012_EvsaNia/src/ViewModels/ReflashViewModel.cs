/*
 * Drives one ECU reflash from the dashboard and shows its progress and outcome.
 * PopulateFlashInformationAsync asks the user to confirm, disconnects the current system, gets a
 * flash service, prepares it with a connection config, runs the reflash, then shows a pass or fail
 * dialog and either reconnects or warns about a changed system identity. While the reflash runs,
 * progress events from the service go to EcuFlashService_ProgressChanged. It updates the step list
 * built by PrintFlashingPreparationResult, the progress bar or spinner, the status label, and the
 * collections of parameters that failed to save or restore. Those collections are cleared at the
 * start of each run and shown by ShowFailedParameters once the reflash returns. Start and finish
 * go out both as events and through a publisher registered as IObservable<ReflashEvent>.
 */
using CommServices.Services.Comms;
using RalviNex.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Models;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.Events;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using Applications.Core;
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using VelriVex;
using DiagnosticFrameworkStateMachine;
using EvsaNia.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DialogResult = Applications.Core.DialogResult;

namespace EvsaNia.ViewModels
{
    #region Reflash ViewModel
    /// <summary>
    /// Reflash ViewModel
    /// </summary>
    public class ReflashViewModel : SystemFeatureViewModel
    {
        #region Events

        /// <summary>
        /// Occurs when the dash board button is clicked.
        /// </summary>
        public event EventHandler OnReturnToDashboardButtonExecuted = (o, e) => { };
        
        /// <summary>
        /// Occurs when the reflash is finished.
        /// </summary>
        public event EventHandler ReflashFinished = (o, e) => { };

        /// <summary>
        /// Occurs when the reflash is started.
        /// </summary>
        public event EventHandler ReflashStarted = (o, e) => { };
        #endregion

        #region Private Fields

        /// <summary>
        /// The class name
        /// </summary>
        private string _className = nameof(ReflashViewModel);
        
        /// <summary>
        /// The connection view model
        /// </summary>
        IConnectionViewModel _connectionViewModel;
        
        /// <summary>
        /// The main window view model
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        
        /// <summary>
        /// The reflash event publisher
        /// </summary>
        private readonly ReflashEventPublisher _reflashEventPublisher = new ReflashEventPublisher();

        /// <summary>
        /// The dialog service
        /// </summary>
        private ZenvivanDialogService _dialogService;

        /// <summary>
        /// The label software number
        /// </summary>
        private string _labelSoftwareNumber = Application.Current.Resources["ECM_CODE"] as string;
        
        /// <summary>
        /// The label current software number
        /// </summary>
        private string _labelCurrentSoftwareNumber;
        
        /// <summary>
        /// The label current status
        /// </summary>
        private string _labelCurrentStatus;
        
        /// <summary>
        /// The cal details heading
        /// </summary>
        private string _calDetailsHeading = Application.Current.Resources["CAL_DETAILS_HEADING"] as string;
        
        /// <summary>
        /// The reflash panel heading
        /// </summary>
        private string _reflashPanelHeading = Application.Current.Resources["REFLASH_PANEL_HEADING"] as string;
        
        /// <summary>
        /// The spinner visibility
        /// </summary>
        private Visibility _spinnerVisibility = Visibility.Collapsed;
        
        /// <summary>
        /// The reflash progress
        /// </summary>
        private string _reflashProgress = Application.Current.Resources["FLASHPROGRESSLBL"] as string;
        
        /// <summary>
        /// The progress bar value
        /// </summary>
        private int _progressBarValue;
        
        /// <summary>
        /// The maximum value
        /// </summary>
        private int _maxValue;
        
        /// <summary>
        /// The reflash labels visibility
        /// </summary>
        private Visibility _reflashLabelsVisibility;
        
        /// <summary>
        /// The progress bar visibility
        /// </summary>
        private Visibility _progressBarVisibility;
        
        /// <summary>
        /// The current dialog
        /// </summary>        
        private string _currentDialog;

        /// <summary>
        /// The failed to restore parameters
        /// </summary>
        private ObservableCollection<IParameter> _failedToRestoreParameters = new ObservableCollection<IParameter>();

        /// <summary>
        /// The failed to save parameters
        /// </summary>
        private readonly ObservableDictionary<string, object> _failedToSaveParameters =
                new ObservableDictionary<string, object>();
        
        /// <summary>
        /// The error codes
        /// </summary>
        private readonly HashSet<string> _errorCodes = new HashSet<string>();
        #endregion
        
        #region Constructors
        /// <summary>
        /// Takes its collaborators from ApplicationContext.ServiceLocator. It also registers this
        /// instance's reflash publisher there, so other components can observe the Started and
        /// Finished events that PopulateFlashInformationAsync publishes.
        /// </summary>
        public ReflashViewModel()
        {
            string _functionName = nameof(ReflashViewModel);

            // Log entering the function
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Entered ", _className, _functionName), LogLevel.L6_ARCHITECTURE);

            IConnectionViewModel connectionViewModel;
            // If no IConnectionViewModel is registered, _connectionViewModel stays null.
            // SelectedSystem checks for that and returns an empty string.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
            }

            // The dialog service from the locator is used only if it is a ZenvivanDialogService.
            // Otherwise a new instance is created, so _dialogService is never null.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out var dialogService) &&
                dialogService is ZenvivanDialogService accDialogService)
            {
                _dialogService = accDialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }

            // Registers the readonly publisher created in the field initializer.
            // PopulateFlashInformationAsync publishes Started only after a successful preparation,
            // and publishes Finished in its finally block on every exit.
            ApplicationContext.ServiceLocator.Register<IObservable<ReflashEvent>>(_reflashEventPublisher);

            _mainWindowViewModel = ApplicationContext.ServiceLocator.GetInstance<MainWindowViewModel>(string.Empty);
            // Steps starts empty. PrintFlashingPreparationResult fills it once preparation
            // succeeds, and it is cleared again at the start of every run.
            Steps = new ObservableCollection<ReflashStepsViewModel>();

            // Names of ZenvivanFlashErrorCodes are cached here so ShowFailMessage can tell which
            // flash statuses have a Zenvivan numeric code.
            _errorCodes = new HashSet<string>(Enum.GetNames(typeof(ZenvivanFlashErrorCodes)));
            // The read-only wrapper reflects every item that EcuFlashService_ProgressChanged adds
            // to _failedToRestoreParameters, so the property never has to be replaced. Code
            // outside this class can read the items but cannot add to them.
            FailedToRestoreParameters = new ReadOnlyObservableCollection<IParameter>(_failedToRestoreParameters);

            // Log exiting the function
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the label software number.
        /// </summary>
        /// <value>
        /// The label software number.
        /// </value>
        public string LabelSoftwareNumber
        {
            get
            {
                // Starts as the ECM_CODE resource text. It is null if that resource is missing or
                // is not a string, because the initializer uses an as string cast.
                return _labelSoftwareNumber;
            }
            set
            {
                SetPropertyValue(ref _labelSoftwareNumber, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the label current software number.
        /// </summary>
        /// <value>
        /// The label current software number.
        /// </value>
        public string LabelCurrentSoftwareNumber
        {
            get
            {
                // PopulateFlashInformationAsync clears this at the start of each run and later
                // sets the backing field to the selected version, raising the change notification
                // itself. ShowFailedParameters uses the value as the argument of the
                // restore-failure header.
                return _labelCurrentSoftwareNumber;
            }
            set
            {
                SetPropertyValue(ref _labelCurrentSoftwareNumber, value, true);
            }
        }

        /// <summary>
        /// Gets whether the reflash operation is in progress.
        /// </summary>
        /// <value>
        /// Returns true if ECU flashing in progress else returns false.
        /// </value>
        public bool IsReflashInProgress { get; private set; }

        /// <summary>
        /// Gets or sets the label current status.
        /// </summary>
        /// <value>
        /// The label current status.
        /// </value>
        public string LabelCurrentStatus
        {
            get
            {
                // EcuFlashService_ProgressChanged writes _labelCurrentStatus directly and raises
                // the notification itself. The text is the step name followed by Started,
                // InProgress, Finished or Failed, or the step name alone for the COMPLETE step.
                return _labelCurrentStatus;
            }
            set
            {
                SetPropertyValue(ref _labelCurrentStatus, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the cal details heading.
        /// </summary>
        /// <value>
        /// The cal details heading.
        /// </value>
        public string CalDetailsHeading
        {
            get
            {
                // Starts as the CAL_DETAILS_HEADING resource text, read once when the view model
                // is constructed.
                return _calDetailsHeading;
            }
            set
            {
                SetPropertyValue(ref _calDetailsHeading, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the reflash panel heading.
        /// </summary>
        /// <value>
        /// The reflash panel heading.
        /// </value>
        public string ReflashPanelHeading
        {
            get
            {
                // Starts as the REFLASH_PANEL_HEADING resource text, read once when the view model
                // is constructed.
                return _reflashPanelHeading;
            }
            set
            {
                SetPropertyValue(ref _reflashPanelHeading, value, true);
            }
        }

        /// <summary>
        /// Gets the name of the selected system.
        /// </summary>
        /// <value>
        /// Returns the selected system name.
        /// </value>
        public string SelectedSystem
        {
            get
            {
                // Initialize with empty string
                string userPortStr = string.Empty;

                // Both checks are needed because either the connection view model or its connected
                // item can be null. In either case the empty string is returned, not null. For
                // example, with no system connected the property returns an empty string rather
                // than throwing.
                if ((_connectionViewModel != null) && (_connectionViewModel.ConnectedItem != null))
                {
                    userPortStr = _connectionViewModel.ConnectedItem.System.Title;
                }

                return userPortStr;
            }
        }

        /// <summary>
        /// Gets or sets the reflash progress.
        /// </summary>
        /// <value>
        /// The reflash progress.
        /// </value>
        public string ReflashProgress
        {
            get
            {
                // Starts as the FLASHPROGRESSLBL resource text, read once when the view model is
                // constructed.
                return _reflashProgress;
            }
            set
            {
                SetPropertyValue(ref _reflashProgress, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the progress bar value.
        /// </summary>
        /// <value>
        /// The progress bar value.
        /// </value>
        public int ProgressBarValue
        {
            get
            {
                // Holds a percentage. The progress handler writes the field directly, as a rounded
                // value of ProgressValue over ProgressMaximumValue times 100, and pins MaxValue to
                // 100 beside it.
                return _progressBarValue;
            }
            set
            {
                SetPropertyValue(ref _progressBarValue, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public int MaxValue
        {
            get
            {
                // EcuFlashService_ProgressChanged sets this to 100 whenever a determined-progress
                // step reports, so the bar's scale always matches the percentage in
                // ProgressBarValue.
                return _maxValue;
            }
            set
            {
                SetPropertyValue(ref _maxValue, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the reflash labels visibility.
        /// </summary>
        /// <value>
        /// The reflash labels visibility.
        /// </value>
        public Visibility ReflashLabelsVisibility
        {
            get
            {
                // The field has no initializer, so it starts as Visibility.Visible, which is the
                // zero value of the WPF Visibility enum.
                return _reflashLabelsVisibility;
            }
            set
            {
                SetPropertyValue(ref _reflashLabelsVisibility, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the progress bar visibility.
        /// </summary>
        /// <value>
        /// The progress bar visibility.
        /// </value>
        public Visibility ProgressBarVisibility
        {
            get
            {
                // Starts as Visibility.Visible because the field has no initializer. The progress
                // handler toggles it against SpinnerVisibility: determined steps show the bar and
                // indeterminate steps show the spinner. Both are collapsed once Reflash returns.
                return _progressBarVisibility;
            }
            set
            {
                SetPropertyValue(ref _progressBarVisibility, value, true);
            }
        }

        /// <summary>
        /// Gets or sets the spinner visibility.
        /// </summary>
        /// <value>
        /// The spinner visibility.
        /// </value>
        public Visibility SpinnerVisibility
        {
            get
            {
                // Starts collapsed. It becomes visible only while a step whose ProgressType is
                // Indeterminate is reporting progress.
                return _spinnerVisibility;
            }
            set
            {
                SetPropertyValue(ref _spinnerVisibility, value, true);
            }
        }

        /// <summary>
        /// Gets the steps.
        /// </summary>
        /// <value>
        /// The steps.
        /// </value>
        public ObservableCollection<ReflashStepsViewModel> Steps { get; private set; }

        /// <summary>
        /// Gets or sets the current dialog.
        /// </summary>
        /// <value>
        /// The current dialog.
        /// </value>
        public string CurrentDialog
        {
            get { return _currentDialog; }
            set
            {
                SetPropertyValue(ref _currentDialog, value, true);
            }
        }

        /// <summary>
        /// Gets the parameters that failed to be restored.
        /// </summary>
        /// <value>
        /// The parameters that failed to be restored.
        /// </value>
        public ReadOnlyObservableCollection<IParameter> FailedToRestoreParameters { get; private set; }

        /// <summary>
        /// Gets the failed to save parameters
        /// </summary>
        public IReadOnlyDictionary<string, object> FailedToSaveParameters => _failedToSaveParameters;
        #endregion

        #region Methods

        /// <summary>
        /// Populates the flash information.
        /// </summary>
        /// <param name="reflashHexFilePath">The hex file path.</param>
        /// <param name="filesInFlashPackage">The files in flash package.</param>
        /// <param name="runLocation">The run location.</param>
        /// <param name="selectedVersion">The selected version.</param>
        /// <param name="ecuCalibrationFeatureParameters">The ECU calibration feature parameters.</param>
        public async Task PopulateFlashInformationAsync(
            string reflashHexFilePath,
            List<string> filesInFlashPackage,
            RunLocation runLocation,
            string selectedVersion,
            Dictionary<string, string> ecuCalibrationFeatureParameters)
        {
            // The method runs the whole flow: confirmation dialogs, disconnect, flash service
            // lookup, preparation, reflash, result dialogs, then reconnect or identity warning.
            // Several paths return early. Because the finally block runs on each of them, the
            // progress handler is always detached and ReflashFinished is always raised.
            string _functionName = nameof(PopulateFlashInformationAsync);

            // The argument list is built only when architecture-level logging is enabled, so
            // ordinary runs skip the allocations.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_ARCHITECTURE))
            {
                // build the list of arguments  
                List<Argument> listArgs = new List<Argument>
                {
                    new Argument { Name = nameof(reflashHexFilePath), Value = reflashHexFilePath, Type = "string" },
                    new Argument { Name = nameof(runLocation), Value = runLocation, Type = "RunLocation" },
                    new Argument { Name = nameof(selectedVersion), Value = selectedVersion, Type = "string" },
                    new Argument
                    {
                        Name = nameof(ecuCalibrationFeatureParameters), Value = ecuCalibrationFeatureParameters, Type = "Dictionary<string, string>"
                    }
                };

                // Log entering the function
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Entered ", _className, _functionName, listArgs), LogLevel.L6_ARCHITECTURE);
            }

            // Declared outside the try block so the finally block can detach the progress handler
            // even when an exception is thrown after the service was obtained.
            IECUFlashService ecuFlashService = null;

            try
            {
                // Results from a previous run are cleared on the UI dispatcher, the same way every
                // other change to these bound collections is made. This way a new run starts with
                // no steps and no failed parameters.
                TryInvokeActiveDispatcher(() =>
                {
                    Steps?.Clear();
                    _failedToSaveParameters?.Clear();
                    _failedToRestoreParameters?.Clear();
                });
                // Reset through the setters so the bound labels refresh before the first dialog
                // appears.
                LabelCurrentStatus = string.Empty;
                LabelCurrentSoftwareNumber = string.Empty;

                ConnectibleEntityViewModel currentSystem = null;
                // The vehicle-connection dialog is informational. Its result is not checked, and
                // only the checklist answer below decides whether the run continues.
                ShowPreFlashMessages();

                // Any answer other than Yes ends the run before the system is disconnected.
                // Because the finally block still runs, subscribers receive a Finished event and
                // ReflashFinished even though Started was never sent.
                if (FlashProg_ShowPreFlightChecklist(selectedVersion) != DialogResult.Yes)
                {
                    // User did not confirm to continue
                    OnReturnToDashboardButtonExecuted?.Invoke(this, EventArgs.Empty);

                    // Log exiting the function
                    MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);

                    return;
                }

                // currentSystem keeps the connected item before the disconnect below, because it
                // is needed later to pick the flash service, to reconnect and to build the
                // mismatch message.
                if ((_connectionViewModel != null) && (_connectionViewModel.ConnectedItem != null))
                {
                    currentSystem = _connectionViewModel.ConnectedItem;
                }

                // Disconnect from the dashboard
                _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem, isSilentConnection: true);

                // Defaults to Success, so a run that reaches the switch below without a connection
                // result reconnects to the original system. For example, a failed preparation
                // shows its fail dialog and then reconnects.
                SystemIdentifierMatchResult matchResult = SystemIdentifierMatchResult.Success;
                // Starts as the current system's title. It changes only when the reflash reports a
                // connection result naming another system.
                var newSystemName = currentSystem.System.Title;

                // Get a flash service from the diagnostic lib
                // This is what we will use to communicate with the ECU to put it into flash mode and flash it
                if (currentSystem.System.Controller.SystemType == "MSCM")
                {
                    // For an MSCM system, the flash service is requested for the first connection
                    // item whose SystemType is MSCMFLASHING, not for the connected item. The
                    // auto-scanned flag still comes from the connected item.
                    var mscmFlash = _connectionViewModel.Items.Where(system => system.System.Controller.SystemType == "MSCMFLASHING").FirstOrDefault();
                    ecuFlashService =
                        await DiagnosticAPIs.Instance.ConnectionService.GetFlashService(mscmFlash.System, currentSystem.IsAutoScanned);
                }
                else
                {
                    ecuFlashService =
                        await DiagnosticAPIs.Instance.ConnectionService.GetFlashService(currentSystem.System, currentSystem.IsAutoScanned);
                }
                
                // When no flash service is returned, the else branch builds an
                // FS_CONNECTION_FAILED result, so that case is reported through the same failure
                // dialog as a failed reflash.
                if (ecuFlashService != null)
                {
                    // Register for updates
                    ecuFlashService.ProgressChanged -= EcuFlashService_ProgressChanged;
                    // Removing the handler before adding it keeps a single subscription even if
                    // this service instance was already subscribed during an earlier run.
                    ecuFlashService.ProgressChanged += EcuFlashService_ProgressChanged;

                    var isOptionalSaveAndRestoreUsed = false;
                    // The optional save and restore prompt appears only for the Beacon run
                    // location and only when the Zenvivan service supports it for this file.
                    // Otherwise the option stays false.
                    if (runLocation == RunLocation.Beacon)
                    {
                        // The type pattern limits the optional save-and-restore prompt to
                        // ZenvivanECUFlashService instances. Other flash services never see the
                        // question.
                        if (ecuFlashService is ZenvivanECUFlashService zenvivanECUFlashService &&
                            zenvivanECUFlashService.IsOptionalSaveAndRestoreSupported(
                                reflashHexFilePath,
                                ecuCalibrationFeatureParameters))
                        {
                            // The prompt text is the OPTIONALSAVEANDRESTORE resource, a blank
                            // line, and then the OSNRINSTRUCTIONS resource.
                            var confirmOptionalSnR =
                                Application.Current.Resources["OPTIONALSAVEANDRESTORE"].ToString();
                            confirmOptionalSnR += System.Environment.NewLine;
                            confirmOptionalSnR += System.Environment.NewLine;
                            confirmOptionalSnR += Application.Current.Resources["OSNRINSTRUCTIONS"].ToString();

                            // The decision dialog starts Unselected. Only a Yes answer turns the
                            // option on, and closing the dialog any other way leaves it off.
                            DecisionDialogViewModel saveAndRestoreViewModel =
                                new DecisionDialogViewModel("", Applications.Core.DialogResult.Unselected);
                            ZenvivanDialogService zenvivanDialogService =
                                new ZenvivanDialogService();

                            saveAndRestoreViewModel.DialogTitle = Application.Current.Resources["SAVEANDRESTORE"].ToString();
                            saveAndRestoreViewModel.Message = confirmOptionalSnR;

                            var saveAndRestoreResponse = zenvivanDialogService.
                                CreateDialog(saveAndRestoreViewModel).ShowDialog();

                            if (saveAndRestoreResponse.Equals(DialogResult.Yes))
                            {
                                isOptionalSaveAndRestoreUsed = true;
                            }
                        }
                    }

                    ECUFlashConnectionConfig ecuFlashConnectionConfig;
                    if (currentSystem.System.Controller.SystemType == "TELMERIO")
                    {
                        // TELMERIO units get their MLS list from the calibration parameters, or an
                        // empty string when the key is missing.
                        ecuFlashConnectionConfig = new OTISECUFlashConnectionConfig(ecuCalibrationFeatureParameters.ContainsKey("MLSList") ? ecuCalibrationFeatureParameters["MLSList"] : "");
                    }
                    else
                    {
                        // All systems other than TELMERIO get a plain ECUFlashConnectionConfig,
                        // with no MLS list.
                        ecuFlashConnectionConfig = new ECUFlashConnectionConfig();
                    }

                    if (ecuFlashConnectionConfig != null)
                    {
                        // The config carries the user's save-and-restore choice, the tool's
                        // version, ID and instance from AppConfiguration (looked up under an empty
                        // key), the run location, and the files in the flash package.
                        ecuFlashConnectionConfig.SaveAndRestoreOptionalParameters = isOptionalSaveAndRestoreUsed;
                        ecuFlashConnectionConfig.ToolAppVersion = ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>("").ToolVersion;
                        ecuFlashConnectionConfig.ToolID = ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>("").ToolID;
                        ecuFlashConnectionConfig.ToolInstance = ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>("").ToolInstance;
                        ecuFlashConnectionConfig.CurrentRunLocation = runLocation;
                        ecuFlashConnectionConfig.FilesInFlashPackage = filesInFlashPackage;
                    }

                    // Prepare to flash this controller
                    IFlashingPreparationResult result = ecuFlashService.PrepareForFlashing(ecuFlashConnectionConfig);
                    // The reflash starts only when preparation returns a result whose ErrorCode is
                    // FS_OK. A null result, or a null Result inside it, matches neither this
                    // branch nor the else-if below. In that case no dialog is shown and the method
                    // goes on to reconnect.
                    if ((result != null) && (result.Result?.ErrorCode == FlashServiceErrorCodes.FS_OK))
                    {
                        //This is required to log the flash preparation result
                        PrintFlashingPreparationResult(result);

                        // The field is set directly and then notified. The selected version set
                        // here becomes the argument of the restore-failure header in
                        // ShowFailedParameters.
                        _labelCurrentSoftwareNumber = selectedVersion;
                        NotifyPropertyChanged(nameof(LabelCurrentSoftwareNumber));

                        // The flag is true only between a successful preparation and the end of
                        // the run. The early-return paths and the finally block all set it back to
                        // false.
                        IsReflashInProgress = true;
                        ReflashStarted?.Invoke(this, new EventArgs());
                        _reflashEventPublisher.PublishReflashEvent(new ReflashEvent(ReflashEventType.Started));

                        // Start the reflash
                        var etcResult = await ecuFlashService.Reflash(reflashHexFilePath);

                        // Once Reflash returns, both progress indicators are hidden whatever the
                        // outcome. The explicit notifications repeat the ones the setters raise.
                        SpinnerVisibility = Visibility.Collapsed;
                        ProgressBarVisibility = Visibility.Collapsed;
                        NotifyPropertyChanged(nameof(SpinnerVisibility));
                        NotifyPropertyChanged(nameof(ProgressBarVisibility));

                        // The failed-parameter dialog comes before the pass or fail message. It
                        // reads the collections that progress events filled during Reflash, and it
                        // opens only if at least one of them is non-empty.
                        ShowFailedParameters(ecuCalibrationFeatureParameters);

                        // If the reflash result is not an ECUFlashStateActionData, no pass or fail
                        // dialog is shown. matchResult stays Success, so the method reconnects to
                        // the original system.
                        if (etcResult is ECUFlashStateActionData reflashResultActionData)
                        {
                            // In ConnectionResult, Item1 is the identifier match result and Item2
                            // is an ID that is looked up among the connection items. A null ID
                            // gives an empty name. An ID that matches no item gives null, because
                            // of FirstOrDefault followed by ?.
                            if (reflashResultActionData.ConnectionResult != null)
                            {
                                // Handle connection identifier mismatch here
                                matchResult = reflashResultActionData.ConnectionResult.Item1;
                                newSystemName = reflashResultActionData.ConnectionResult.Item2 != null ?
                                    _connectionViewModel.Items.Where(x =>
                                    x.System.Id.Equals(reflashResultActionData.ConnectionResult.Item2)).FirstOrDefault()?.System.Title : string.Empty;
                            }

                            // A status of FS_OK shows the pass dialog. Except for a Zenvivantor
                            // run, execution then falls through to the switch, which reconnects or
                            // shows the mismatch warning.
                            if (reflashResultActionData.Status == FlashServiceErrorCodes.FS_OK)
                            {
                                ShowPassMessage();
                                // After a successful Zenvivantor run, the method returns straight
                                // to the dashboard without reconnecting or checking the identity
                                // result.
                                if (runLocation == RunLocation.Zenvivantor)
                                {
                                    // PostReflashEventArgs carries the run location and the
                                    // possibly updated system name. The progress handler is
                                    // detached by the finally block, since this return skips the
                                    // unsubscribe further down.
                                    OnReturnToDashboardButtonExecuted?.Invoke(this, new PostReflashEventArgs(runLocation, newSystemName));

                                    // Log exiting the function
                                    MsgLogger.Instance.WriteLine(
                                        Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);

                                    return;
                                }
                            }
                            else if (ShowFailMessage(etcResult, currentSystem))
                            {
                                // ShowFailMessage returns true for every status except
                                // FS_READ_FAILED and FS_ENGINE_RUNNING. In that case the dashboard
                                // event carries a null name, the ECU connection is dropped, and
                                // the method returns without reconnecting.
                                OnReturnToDashboardButtonExecuted?.Invoke(this, new PostReflashEventArgs(runLocation, null));
                                IsReflashInProgress = false;

                                // Explicit disconnect from ECU
                                _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem);

                                // Log exiting the function
                                MsgLogger.Instance.WriteLine(
                                    Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);

                                return;
                            }
                            else
                            {
                                // Only FS_READ_FAILED and FS_ENGINE_RUNNING get here, after their
                                // fail dialog has been shown. Forcing Success discards any
                                // reported identity mismatch, so the method reconnects to the
                                // original system.
                                matchResult = SystemIdentifierMatchResult.Success;
                            }
                        }

                        // Unregister from updates after finishing flashing
                        ecuFlashService.ProgressChanged -= EcuFlashService_ProgressChanged;
                    }
                    else if (result != null && result.Result != null)
                    {
                        // A preparation that fails with a non-OK code shows a failure dialog. The
                        // method does not return here, so it reaches the switch with Success and
                        // reconnects to the original system.
                        ShowFailMessage(result.Result);
                    }
                }
                else
                {
                    // A synthetic result lets the missing flash service be reported through the
                    // same dialog as a failed reflash.
                    var ecuFlashResult = new ECUFlashStateActionData()
                    {
                        Status = FlashServiceErrorCodes.FS_CONNECTION_FAILED,
                    };

                    // FS_CONNECTION_FAILED leaves tryAgain set to true in ShowFailMessage, so this
                    // branch is always taken. The dashboard event here carries EventArgs.Empty
                    // rather than PostReflashEventArgs.
                    if (ShowFailMessage(ecuFlashResult, currentSystem))
                    {
                        OnReturnToDashboardButtonExecuted?.Invoke(this, EventArgs.Empty);
                        IsReflashInProgress = false;

                        // Explicit disconnect from ECU
                        _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem);

                        // Log exiting the function
                        MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);

                        return;
                    }
                }
                // Cleared before the reconnect or mismatch dialog, so IsReflashInProgress is
                // already false while the follow-up work runs.
                IsReflashInProgress = false;

                // Handle certain UX differentiation
                switch (matchResult)
                {
                    case SystemIdentifierMatchResult.Success:
                        // Success, whether real or forced, reconnects to the system that was
                        // connected before the flash.
                        await _connectionViewModel.Connect(currentSystem, CommType.USB, true);
                        break;
                    // Both mismatch results show one information dialog and leave the system
                    // disconnected. Any other SystemIdentifierMatchResult value falls through the
                    // switch and does nothing.
                    case SystemIdentifierMatchResult.MissingExpected:
                    case SystemIdentifierMatchResult.FoundUnexpected:
                        var calTransferSuccessfulDialog = new InformationDialogViewModel(string.Empty, MessageType.Information, DialogResult.OK);
                        ZenvivanDialogService calTransferSuccessfulDialogService = new ZenvivanDialogService();
                        calTransferSuccessfulDialog.DialogTitle = Application.Current.Resources["CAL_TRANSFER_RESULT"].ToString();
                        // The message is the FLASHPROGSUCCESS text, a blank line, and the
                        // HOWEVER_TEXT text, followed by the CAL_FEATURE_ERROR_0022 template. That
                        // template is given four arguments in order: the application title, a
                        // double newline, the original system title, and the new system name,
                        // which may be empty or null.
                        var calTransferSuccessfulMessage =
                                    Application.Current.Resources["FLASHPROGSUCCESS"].ToString() + Environment.NewLine + Environment.NewLine +
                                    Application.Current.Resources["HOWEVER_TEXT"].ToString() +
                                    string.Format(Application.Current.Resources["CAL_FEATURE_ERROR_0022"].ToString(),
                                    Application.Current.Resources["APPLICATION_TITLE"].ToString(),
                                    Environment.NewLine + Environment.NewLine, currentSystem.System.Title, newSystemName);
                        calTransferSuccessfulDialog.Message = calTransferSuccessfulMessage;

                        calTransferSuccessfulDialogService.
                            CreateDialog(calTransferSuccessfulDialog).ShowDialog();
                        // After the mismatch dialog, the connected item is disconnected and the
                        // auto-scanned systems are reset instead of reconnecting.
                        _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem);
                        _connectionViewModel.ResetAutoscannedSystems();
                        break;
                }

                // Reached by every path that does not return early. It reports the run location
                // and whatever system name was resolved.
                OnReturnToDashboardButtonExecuted?.Invoke(this, new PostReflashEventArgs(runLocation, newSystemName));

                // Log exiting the function
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);
            }
            catch (Exception calTransferExceptionArgs)
            {
                // Any exception is logged at error level and sends the user back to the dashboard
                // with a null system name. The exception is not rethrown, so an awaiting caller
                // sees normal completion.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L2_ERROR, "Exception occurred ", _className, _functionName, null, null, calTransferExceptionArgs), LogLevel.L2_ERROR);

                OnReturnToDashboardButtonExecuted?.Invoke(this, new PostReflashEventArgs(runLocation, null));
            }
            finally
            {
                // Unregister from updates after finishing flashing
                if (ecuFlashService != null)
                {
                    // The finally block runs on every exit, including the early returns and the
                    // catch path, so the handler is detached even when the normal unsubscribe line
                    // was skipped.
                    ecuFlashService.ProgressChanged -= EcuFlashService_ProgressChanged;
                }

                // Finished is always published, but Started only after a successful preparation.
                // Subscribers can therefore see Finished without a matching Started, for example
                // when the user cancels the checklist.
                _reflashEventPublisher.PublishReflashEvent(new ReflashEvent(ReflashEventType.Finished));
                IsReflashInProgress = false;
                ReflashFinished?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Prints the flashing preparation result.
        /// </summary>
        /// <param name="flashingPreparationResult">The flashing preparation result.</param>
        private void PrintFlashingPreparationResult(IFlashingPreparationResult flashingPreparationResult)
        {
            string _functionName = nameof(PrintFlashingPreparationResult);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_ARCHITECTURE))
            {
                // build the list of arguments  
                List<Argument> listArgs = new List<Argument>
                {
                    new Argument { Name = nameof(flashingPreparationResult), Value = flashingPreparationResult, Type = "IFlashingPreparationResult" }

                };

                // Log entering the function
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Entered ", _className, _functionName, listArgs), LogLevel.L6_ARCHITECTURE);
            }
            // Each preparation step becomes one row in order, with StepNo set to the step's ID as
            // text. The progress handler later indexes Steps by the parsed StepNo, which reaches
            // the right row only when each ID equals that step's position in the list.
            TryInvokeActiveDispatcher(() =>
            {
                if (flashingPreparationResult != null)
                {
                    foreach (var step in flashingPreparationResult.FlashingSteps)
                    {
                        ReflashStepsViewModel tempReflashStep = new ReflashStepsViewModel
                        {
                            StepName = step.Description,
                            StepNo = step.ID.ToString(),
                            ProgressType = step.ProgressType.ToString()
                        };

                        // After the loop, the last row has its step line collapsed so no connector
                        // is drawn below the final step.
                        Steps.Add(tempReflashStep);
                    }

                    //Setting dotted line comes at the step name just below the end of last stepname 
                    Steps[Steps.Count - 1].StepLineVisibility = Visibility.Collapsed;
                }

                // The progress bar is made visible even when the preparation result is null and no
                // steps were added.
                ProgressBarVisibility = Visibility.Visible;
            });
            // Notified after the dispatcher call so bindings re-read Steps and the progress bar
            // visibility once all rows are in place.
            NotifyPropertyChanged(nameof(Steps));
            NotifyPropertyChanged(nameof(ProgressBarVisibility));

            // Log exiting the function
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);
        }

        /// <summary>
        /// Handles the ProgressChanged event of the EcuFlashService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="IFlashingProgressEventArgs"/> instance containing the event data.</param>
        private void EcuFlashService_ProgressChanged(object sender, IFlashingProgressEventArgs e)
        {
            string _functionName = nameof(EcuFlashService_ProgressChanged);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_ARCHITECTURE))
            {
                // build the list of arguments  
                List<Argument> listArgs = new List<Argument>
                {
                    new Argument { Name = nameof(sender), Value = sender, Type = "object" },
                    new Argument { Name = nameof(e), Value = e, Type = "IFlashingProgressEventArgs" }
                };

                // Log entering the function
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Entered ", _className, _functionName, listArgs), LogLevel.L6_ARCHITECTURE);
            }

            // The flash service may raise this event off the UI thread. All changes to bound
            // collections and fields happen inside the dispatcher call, and the log line after it
            // runs on the calling thread.
            TryInvokeActiveDispatcher(() =>
            {
                if (e != null)
                {
                    // Find a matching item
                    ReflashStepsViewModel tempReflashStep = Steps.FirstOrDefault(step => step.StepName == e.StateDescription);

                    // Steps are matched by exact StepName. An event whose StateDescription matches
                    // no step skips the whole status block, but its Data is still handled below.
                    if (Steps.Any(step => step.StepName == e.StateDescription))
                    {
                        // set progress bar(Main)
                        if (tempReflashStep.ProgressType == ProgressType.Determined.ToString())
                        {
                            SpinnerVisibility = Visibility.Collapsed;
                            ProgressBarVisibility = Visibility.Visible;

                            // ProgressMaximumValue is divided into ProgressValue, the result is
                            // scaled by 100, and Math.Round's default midpoint rule rounds it to
                            // even. A computed 12.5 becomes 12 and 13.5 becomes 14.
                            _progressBarValue = (int)Math.Round(e.ProgressValue / e.ProgressMaximumValue * 100d);
                            _maxValue = 100;
                            NotifyPropertyChanged(nameof(ProgressBarValue));
                            NotifyPropertyChanged(nameof(MaxValue));
                        }
                        else if (tempReflashStep.ProgressType == ProgressType.Indeterminate.ToString())
                        {
                            // ProgressType is compared as text because ReflashStepsViewModel
                            // stores the ToString of the step's progress type. The spinner
                            // replaces the bar while no percentage is known.
                            SpinnerVisibility = Visibility.Visible;
                            ProgressBarVisibility = Visibility.Collapsed;
                        }

                        // The service may report Started as well as InProgress, and both count as
                        // in progress. Values are compared, and the label names the status by its own
                        // name, since several status names share a value and ToString may give any.
                        if (e.StepStatus == FlashingStateStatus.InProgress || e.StepStatus == FlashingStateStatus.Started)
                        {
                            // The row is addressed by the parsed StepNo, not by the reference
                            // found above. Both mean the same row when step IDs equal list
                            // positions.
                            Steps[int.Parse(tempReflashStep.StepNo)].StepStatus = ReflashStepsViewModel.Status.INPROGRESS;
                            _labelCurrentStatus = $"{tempReflashStep.StepName} {(e.StepStatus == FlashingStateStatus.Started ? nameof(FlashingStateStatus.Started) : nameof(FlashingStateStatus.InProgress))}";
                        }
                        else if (e.StepStatus == FlashingStateStatus.Finished)
                        {
                            Steps[int.Parse(tempReflashStep.StepNo)].StepStatus = ReflashStepsViewModel.Status.FINISHED;
                            // When the finished step's name equals the COMPLETE resource text, the
                            // label shows that name alone. Other steps get the word Finished after
                            // their name.
                            _labelCurrentStatus = tempReflashStep.StepName == Application.Current.Resources["COMPLETE"].ToString() ? $"{tempReflashStep.StepName}" : $"{tempReflashStep.StepName} {nameof(FlashingStateStatus.Finished)}";
                        }
                        else if (e.StepStatus == FlashingStateStatus.Failed)
                        {
                            Steps[int.Parse(tempReflashStep.StepNo)].StepStatus = ReflashStepsViewModel.Status.FAILED;
                            _labelCurrentStatus = $"{tempReflashStep.StepName} {nameof(FlashingStateStatus.Failed)}";

                            //Setting remaining flashing step status as Skipped apart from the last step to STOP flashing
                            for (int i = int.Parse(tempReflashStep.StepNo) + 1; i < Steps.Count - 1; i++)
                            {
                                // Every step after the failed one except the last is marked
                                // Skipped. With 6 steps and a failure at StepNo 2, indexes 3 and 4
                                // become Skipped and index 5 keeps its status.
                                Steps[(i)].StepStatus = ReflashStepsViewModel.Status.SKIPPED;
                            }
                        }
                        else if (e.StepStatus == FlashingStateStatus.Skipped)
                        {
                            // A Skipped report changes only the step's status. The label keeps its
                            // previous text, even though it is notified below.
                            Steps[int.Parse(tempReflashStep.StepNo)].StepStatus = ReflashStepsViewModel.Status.SKIPPED;
                        }

                        // Raised after every matched event, whichever branch ran, because the
                        // fields were written directly and bypassed the setters.
                        NotifyPropertyChanged(nameof(LabelCurrentStatus));
                        NotifyPropertyChanged(nameof(SpinnerVisibility));
                        NotifyPropertyChanged(nameof(ProgressBarVisibility));
                    }

                    // Failed-parameter data is handled whether or not the event matched a step.
                    // The results pile up over the run until the next run clears them.
                    if (e.Data != null)
                    {
                        if (e.Data is RestoringParametersResultData restoringParametersResultData)
                        {
                            foreach (var param in restoringParametersResultData.FailedToRestoreParameters)
                            {
                                // Parameters that failed to restore are appended one by one, so
                                // bound views see each addition.
                                _failedToRestoreParameters.Add(param);
                            }
                        }

                        if (e.Data is SavingParametersResultData savingParametersResultData)
                        {
                            foreach (var keyvalue in savingParametersResultData.FailedOptionalSnRParameters)
                            {
                                // Parameters that failed to save are added under their key.
                                // ShowFailedParameters later shows them next to the SnR option
                                // taken from the calibration parameters.
                                _failedToSaveParameters.Add(keyvalue.Key, keyvalue.Value);
                            }
                        }

                        // Both properties are notified whenever any Data arrives, even if it was
                        // neither result type.
                        NotifyPropertyChanged(nameof(FailedToRestoreParameters));
                        NotifyPropertyChanged(nameof(FailedToSaveParameters));
                    }
                }
            });

            // Log exiting the function
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_ARCHITECTURE, "Exiting ", _className, _functionName), LogLevel.L6_ARCHITECTURE);
        }

        #region Private Methods
        
        /// <summary>
        /// Shows the pre flash messages.
        /// </summary>
        public void ShowPreFlashMessages()
        {
            // The VEHICLECONNECTIONCONFIRMATION text is shown in an inquiry dialog that starts
            // Unselected.
            var confirmationMessage = Application.Current.Resources["VEHICLECONNECTIONCONFIRMATION"] as string;

            InformationDialogViewModel calDialog = new InformationDialogViewModel("", MessageType.Inquiry, DialogResult.Unselected);
            ZenvivanDialogService calDialogService = new ZenvivanDialogService();

            calDialog.DialogTitle = Application.Current.Resources["VEHICLE_CONNECTION"].ToString();
            calDialog.Message = confirmationMessage;

            // The dialog result is discarded, so the run continues whatever the user picks here.
            calDialogService.CreateDialog(calDialog).ShowDialog();
        }
       
        /// <summary>
        /// Flash program show pre flight checklist.
        /// </summary>
        /// <param name="latestRevision">The latest revision.</param>
        /// <returns></returns>
        private DialogResult FlashProg_ShowPreFlightChecklist(string latestRevision)
        {
            // READY_TO_REFLASH is formatted with the selected version as its only argument. It is
            // followed by a blank line and six instruction lines, each ending in a newline. A
            // missing instruction resource adds nothing, because appending a null string in C#
            // adds no text.
            string calMessage = string.Format(Application.Current.Resources["READY_TO_REFLASH"] as string, latestRevision);
            calMessage += Environment.NewLine;
            calMessage += Environment.NewLine;
            calMessage += Application.Current.Resources["REFLASH_INSTRUCTION_1"] as string;
            calMessage += Environment.NewLine;
            calMessage += Application.Current.Resources["REFLASH_INSTRUCTION_2"] as string;
            calMessage += Environment.NewLine;
            calMessage += Application.Current.Resources["REFLASH_INSTRUCTION_3"] as string;
            calMessage += Environment.NewLine;
            calMessage += Application.Current.Resources["REFLASH_INSTRUCTION_4"] as string;
            calMessage += Environment.NewLine;
            calMessage += Application.Current.Resources["REFLASH_INSTRUCTION_5"] as string;
            calMessage += Environment.NewLine;
            calMessage += Application.Current.Resources["REFLASH_INSTRUCTION_6"] as string;
            calMessage += Environment.NewLine;

            var calDecisionDialog = new DecisionDialogViewModel("", DialogResult.Unselected);
            ZenvivanDialogService calDecisionDialogService = new ZenvivanDialogService();

            calDecisionDialog.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
            calDecisionDialog.Message = calMessage;
            // The raw result is returned. PopulateFlashInformationAsync continues only when it is
            // DialogResult.Yes.
            var result = calDecisionDialogService.CreateDialog(calDecisionDialog).ShowDialog();

            return result;
        }

        /// <summary>
        /// Shows the pass message.
        /// </summary>
        private void ShowPassMessage()
        {
            // Shows FLASHPROGSUCCESS under the PROCESS_COMPLETE title. The caller then either
            // returns for a Zenvivantor run or reconnects.
            var confirmationMessage = Application.Current.Resources["FLASHPROGSUCCESS"] as string;

            InformationDialogViewModel calDialog = new InformationDialogViewModel("", MessageType.Inquiry, DialogResult.Unselected);
            ZenvivanDialogService calDialogService = new ZenvivanDialogService();

            calDialog.DialogTitle = Application.Current.Resources["PROCESS_COMPLETE"].ToString();
            calDialog.Message = confirmationMessage;
            calDialogService.CreateDialog(calDialog).ShowDialog();
        }

        /// <summary>
        /// Shows the fail message.
        /// </summary>
        /// <param name="ecuFlashResult">The ECU flash result.</param>
        /// <param name="currentSystem">The current system.</param>
        /// <returns>True if the caller should return to the dashboard.</returns>
        private bool ShowFailMessage(IActionData ecuFlashResult, ConnectibleEntityViewModel currentSystem)
        {
            // tryAgain is what the method returns. It stays true except for FS_READ_FAILED and
            // FS_ENGINE_RUNNING, and a true value makes the caller return to the dashboard
            // disconnected instead of reconnecting.
            var tryAgain = true;
            string flashProgramErrorMessage;
            string failureMessage = Application.Current.Resources["CALIBRATION_FAILED"] as string;
            // The cast expects ECUFlashStateActionData, which is the type both callers pass: the
            // reflash result and the synthetic connection failure.
            var status = ((ECUFlashStateActionData)ecuFlashResult).Status;
            // The displayed code defaults to the numeric value of the FlashServiceErrorCodes
            // status and is replaced only by the Zenvivan mapping below.
            int errorCode = (int)status;
            // When the status name also exists in ZenvivanFlashErrorCodes, that enum's numeric
            // value is shown instead of the FlashServiceErrorCodes value.
            if (_errorCodes != null && _errorCodes.Contains(ErrorCodeName(status)))
            {
                // Parsing by name gives the ZenvivanFlashErrorCodes value with the same name,
                // whose number may differ from the FlashServiceErrorCodes value.
                if (Enum.TryParse<ZenvivanFlashErrorCodes>(ErrorCodeName(status), out var zenvivanCode))
                {
                    errorCode = (int)zenvivanCode;
                }
            }

            // Each known status picks its own message resource. The dialog title changes from
            // CALIBRATION_FAILED only for save failures, restore failures and key switch off.
            // FS_DIGITAL_SIGNATURE_ERROR and FS_SECURITY_ACCESS_FAILED_INVALID_KEY show the same
            // message.
            switch (status)
            {
                case FlashServiceErrorCodes.FS_UNKNOWN_ERROR:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_UNKNOWN"] as string;
                    break;
                case FlashServiceErrorCodes.FS_FILE_CORRUPTED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_CORRUPT_FILE"] as string;
                    break;
                case FlashServiceErrorCodes.FS_READ_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_READ_FAILED"] as string;
                    tryAgain = false;
                    break;
                case FlashServiceErrorCodes.FS_CONNECTION_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_CONNECT_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_STOP_COMS_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_CLOSE_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_SAVE_FAILED:
                    failureMessage = Application.Current.Resources["PARAMETER_SAVE_FAILED"] as string;
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_SAVE_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_RESTORE_FAILED:
                    failureMessage = Application.Current.Resources["PARAMETER_RESTORE_FAILED"] as string;
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_RESTORE_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_KEY_SWITCH_OFF:
                    failureMessage = Application.Current.Resources["KEY_SWITCH_OFF"] as string;
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_KEY_SWITCH_OFF"] as string;
                    break;
                case FlashServiceErrorCodes.FS_SAVE_CHANGES_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_SAVE_CHANGES_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_ENGINE_RUNNING:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_ECU_LOCKED"] as string;
                    tryAgain = false;
                    break;
                case FlashServiceErrorCodes.FS_DIGITAL_SIGNATURE_ERROR:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_DIGITAL_SIGNATURE_ERROR"] as string;
                    break;
                case FlashServiceErrorCodes.FS_SECURITY_ACCESS_FAILED_INVALID_KEY:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_DIGITAL_SIGNATURE_ERROR"] as string;
                    break;
                case FlashServiceErrorCodes.FS_SWITCH_CONNECTION_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_SWITCH_CONNECTION_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_RESPONSE_TIMEOUT:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_RESPONSE_TIMEOUT"] as string;
                    break;
                case FlashServiceErrorCodes.FS_ERASE_FLASH_CHECKSUM_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_CRC_CHECK_FAILURE"] as string;
                    break;
                case FlashServiceErrorCodes.FS_PROGRAMMING_PRE_CONDITION_CHECK_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_PROGRAMMING_SESSION_ENTRY_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_PROGRAMMING_SESSION_ENTRY_FAILURE"] as string;
                    break;
                case FlashServiceErrorCodes.FS_SECURITY_ACCESS_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_SECURITY_ACCESS_FAILED"] as string;
                    break;
                case FlashServiceErrorCodes.FS_REQUEST_SEED_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_FAILED_ESTABLISHING_SECURE_SESSION"] as string;
                    break;
                case FlashServiceErrorCodes.FS_PROGRAMMING_SW_DEPENDENCY_CHECK_FAILED:
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_CHECK_PROGAMMING_DEPENDENCIES_FAILED"] as string;
                    break;
                default:
                    // Any status without a case of its own, FS_OK included, gets the general
                    // failure text.
                    flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_GENERAL_FAIL"] as string;
                    break;
            }

            // The dialog has a single OK button, whose label is replaced by the
            // UI.DialogOptions.OverrideCancelToClose resource text.
            var calFailedMessage = new ZenvivanDialogContextViewModel(flashProgramErrorMessage, MessageType.Information,
                                        ResultSelectionOptions.OKOnly, DialogResult.OK);
            calFailedMessage.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
            calFailedMessage.ErrorCode = errorCode;
            calFailedMessage.DialogTitle = failureMessage;

            // The activity log records the displayed code and message under Calibration, so the
            // logged code matches what the user sees.
            ApplicationContext.ServiceLocator
                .GetInstance<IActivityLogger>(string.Empty)
                .Log("Calibration", $"Reflash Error: {calFailedMessage.ErrorCode}:{flashProgramErrorMessage}");

            // Shown through _dialogService, which the constructor takes from the service locator
            // or creates. The other dialogs in this class each create their own
            // ZenvivanDialogService.
            _dialogService.CreateDialog(calFailedMessage).ShowDialog();
            return tryAgain;
        }
        /// <summary>
        /// Shows the fail message.
        /// </summary>
        /// <param name="ecuFlashResult">The ECU flash result.</param>
        private void ShowFailMessage(IECUFlashServiceResult ecuFlashResult)
        {
            // Used only for preparation failures. Unlike the other overload, it does not switch on
            // the error code, and it returns nothing, so the caller always goes on to reconnect.
            string flashProgramErrorMessage;
            string failureMessage = Application.Current.Resources["CALIBRATION_FAILED"] as string;

            if (ecuFlashResult?.ErrorCode == FlashServiceErrorCodes.FS_UNKNOWN_ERROR)
            {
                // Only FS_UNKNOWN_ERROR gets a specific message here. Every other code, including
                // a null result, gets the general failure text.
                flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_UNKNOWN"] as string;
            }
            else
            {
                flashProgramErrorMessage = Application.Current.Resources["FLASH_ERROR_GENERAL_FAIL"] as string;
            }

            int errorCode = (int)ecuFlashResult?.ErrorCode;
            // The same Zenvivan name mapping as the other overload decides the displayed number.
            if (_errorCodes != null && _errorCodes.Contains(ErrorCodeName(ecuFlashResult?.ErrorCode)))
            {
                if (Enum.TryParse<ZenvivanFlashErrorCodes>(ErrorCodeName(ecuFlashResult?.ErrorCode), out var zenvivanCode))
                {
                    errorCode = (int)zenvivanCode;
                }
            }
            var calFailedMessage = new ZenvivanDialogContextViewModel(flashProgramErrorMessage, MessageType.Information,
                                        ResultSelectionOptions.OKOnly, DialogResult.OK);
            calFailedMessage.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
            calFailedMessage.ErrorCode = errorCode;
            calFailedMessage.DialogTitle = failureMessage;

            ApplicationContext.ServiceLocator
                .GetInstance<IActivityLogger>(string.Empty)
                .Log("Calibration", $"Reflash Error: {calFailedMessage.ErrorCode}:{flashProgramErrorMessage}");
                
            // Uses the shared _dialogService, like the other overload, with the title left at
            // CALIBRATION_FAILED.
            _dialogService.CreateDialog(calFailedMessage).ShowDialog();
        }

        /// <summary>
        /// The name under which ZenvivanFlashErrorCodes lists a flash error code: several
        /// FlashServiceErrorCodes names share one value, and ToString may give any of them.
        /// </summary>
        private string ErrorCodeName(FlashServiceErrorCodes? code) =>
            _errorCodes.FirstOrDefault(name => Enum.TryParse(name, out FlashServiceErrorCodes named) && named == code) ?? code.ToString();

        /// <summary>
        /// Shows the failed parameters.
        /// </summary>
        /// <param name="ecuCalibrationFeatureParameters"></param>
        private void ShowFailedParameters(IReadOnlyDictionary<string, string> ecuCalibrationFeatureParameters)
        {            
            //show the dialog only if any para fails
            if ((FailedToSaveParameters != null && FailedToSaveParameters.Count > 0) ||
                (FailedToRestoreParameters != null && FailedToRestoreParameters.Count > 0))
            {
                // If the calibration parameters are null, snrOption stays empty. If the key "0182"
                // is missing, TryGetValue sets it to null, which the header format later turns
                // back into an empty string.
                var snrOption = string.Empty;
                ecuCalibrationFeatureParameters?.TryGetValue("0182", out snrOption);

                // A fresh dialog service is created for this dialog instead of using
                // _dialogService.
                ZenvivanDialogService dialogServicePassed =
              new ZenvivanDialogService();

                // The save header is formatted with the SnR option, and the restore header with
                // LabelCurrentSoftwareNumber. The cast back to ObservableDictionary succeeds
                // because FailedToSaveParameters exposes the readonly backing field of that type.
                var calnrFailedpopup = new SNRFailedParametersDialogContext(
                    string
                        .Format(
                            Application
                                .Current
                                .Resources[
                                    "PARAMETERS_FAILED_TO_SAVE_DIALOG_HEADER"]
                                .ToString(),
                            snrOption ?? string.Empty),
                    FailedToSaveParameters as ObservableDictionary<string,
                        object>,
                    string
                        .Format(
                            Application
                                .Current
                                .Resources[
                                    "PARAMETERS_FAILED_TO_RESTORE_DIALOG_HEADER"]
                                .ToString(),
                            LabelCurrentSoftwareNumber),
                    FailedToRestoreParameters,
                    Application
                        .Current
                        .Resources[
                            "FAILED_TO_WRITE_PARAMETERS_DIALOG_INSTRUCTION"]
                        .ToString(),
                    MessageType.Information);


                // The dialog shows the numeric ERROR_IN_SNR code from
                // ZenvivanCalibrationErrorCodes under the OPERATION_FAILED title.
                calnrFailedpopup.ErrorCode = (int)ZenvivanCalibrationErrorCodes.ERROR_IN_SNR;
                calnrFailedpopup.DialogTitle = Application.Current.Resources["OPERATION_FAILED"]
                .ToString();

                calnrFailedpopup.IsValueCoulumnRequired = false;

                // The dialog blocks until closed. Only after that does
                // PopulateFlashInformationAsync go on to the pass or fail message.
                dialogServicePassed.CreateDialog(calnrFailedpopup).ShowDialog();
            }
        }

        #endregion

        #endregion
    }
    #endregion
}
