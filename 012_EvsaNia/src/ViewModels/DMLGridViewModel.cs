using Applications.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using VelriVex;
using Applications.Core.Presentation.Behaviors;
using CommServices.Services.Comms;
using EltaNia.Services;
using System.Windows.Threading;
using EvsaNia.Common;
using BaseServices.Models;
using MetadataServices.Models;
using Microsoft.Win32;
using EvsaNia.Models;
using System.Text;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Every bindable value goes through SetPropertyValue or NotifyPropertyChanged. Values such as
    /// RecordPlayBackStatus, MinMax and ParameterGroupNames are raised by name right after the
    /// field they depend on is written, because those fields are set directly and not through their
    /// own setters.
    /// </summary>
    public class DMLGridViewModel : CollectionItemViewModel
    {
        #region properties and declarations
        /// <summary>
        /// Passed with each method's own functionName to Conversions.BuildLogMsg, so every entry
        /// and exit line in the log names this class.
        /// </summary>
        private string _className = "DMLGridViewModel";

        /// <summary>
        /// Singleton shared with the paging control. Its AllMonitoringParameters is pointed at
        /// MonitoringParameters in the constructor and again after every monitor-mode move in
        /// MoveRight and RemoveFromGroup, so paging reads the list those methods change.
        /// </summary>
        public PaginationViewModel Pagination { get; } = PaginationViewModel.Instance;

        /// <summary>
        /// Raised by CancelGroup when neither edit nor create mode is active, and by
        /// Execute_Confirm after a group is saved from the monitoring list; subscribers decide what
        /// closing means.
        /// </summary>
        public event Action RequestClose;

        private IConnectionViewModel _connectionViewModel;

        /// <summary>
        /// Null until RefreshDMLParameters reads it from the connected system. MoveRight and
        /// RemoveFromGroup call AddParameter and RemoveParameter on it in monitor mode, so those
        /// paths depend on a completed refresh.
        /// </summary>
        private IDMLService _dmlService;
        public IDMLService DmlService
        {
            get => _dmlService;
            set
            {
                SetPropertyValue(ref _dmlService, value, true);
            }
        }

        /// <summary>
        /// Holds one view model per Parameter, keyed by the Parameter's own equality.
        /// AllParameters, every group collection in ParameterGroupMap and MonitoringParameters hold
        /// these same instances, so moving a parameter between lists is a Remove from one
        /// collection and an Add to another. FetchParameters creates a view model only for a
        /// Parameter not yet in the map and purges entries whose Parameter is no longer offered. A
        /// disconnect clears the map, so the next load starts fresh.
        /// </summary>
        private Dictionary<Parameter, DMLParameterViewModel> _parameterViewModelsMap = new Dictionary<Parameter, DMLParameterViewModel>();

        /// <summary>
        /// Backing field of the left list. MoveRight, CancelGroup and the SelectedGroup setter edit
        /// the current collection in place, while FilterItems may swap in a new one through the
        /// AvailableParameters setter when a text filter is active. Code must therefore not keep a
        /// reference to an earlier instance.
        /// </summary>
        private ObservableCollection<DMLParameterViewModel> _availableParameters;

        /// <summary>
        /// Holds the localized time-unit names in a fixed order: real time, milliseconds, seconds,
        /// minutes, hours. SelectedSampleRateTimeFrame compares against the same resource strings,
        /// so the list is rebuilt whenever the language changes.
        /// </summary>
        public ObservableCollection<string> SampleRates { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// Bound to the left grid's current item; it is used to enable MoveRight through
        /// CanMoveRight.
        /// </summary>
        private DMLParameterViewModel _selectedLeftItem;

        /// <summary>
        /// Bound to the right grid's current item; CanRemove checks it only in monitor mode.
        /// </summary>
        private DMLParameterViewModel _selectedRightItem;

        /// <summary>
        /// Parameters currently monitored. The type is IDragableItem for the view, but the loops in
        /// RefreshData, FilterItems, Execute_Confirm and the SelectedGroup setter cast each element
        /// to DMLParameterViewModel, so only that type may be added.
        /// </summary>
        public ObservableCollection<IDragableItem> MonitoringParameters { get; private set; } = new ObservableCollection<IDragableItem>();

        /// <summary>
        /// Every parameter view model of the connected system. The constructor stores this very
        /// collection in ParameterGroupMap under the localized all-parameters key, so clearing it
        /// on disconnect also empties that group.
        /// </summary>
        public ObservableCollection<DMLParameterViewModel> AllParameters { get; private set; } = new ObservableCollection<DMLParameterViewModel>();

        /// <summary>
        /// Right-hand list while a group is edited or created: the members that will be saved.
        /// Execute_EditGroup fills it from the group, MoveRight adds to it, RemoveFromGroup removes
        /// from it and CancelGroup clears it. FilterRightGridItems may replace the instance.
        /// </summary>
        public ObservableCollection<DMLParameterViewModel> SelectedGroupItems { get; private set; } = new ObservableCollection<DMLParameterViewModel>();

        /// <summary>
        /// Maps a group name to its members. The all-parameters entry is AllParameters itself under
        /// the localized ALLPARAMETER text; every other entry is built by RefreshData from stored
        /// groups. RefreshData only adds members, so save, delete and import remove a group's entry
        /// first and let the refresh rebuild it from what is stored.
        /// </summary>
        public Dictionary<string, ObservableCollection<DMLParameterViewModel>> ParameterGroupMap { get; private set; } = new Dictionary<string, ObservableCollection<DMLParameterViewModel>>();

        /// <summary>
        /// Holds the applied sample rate and unit, both as strings. The selected values are
        /// compared against it to decide whether the apply and cancel controls show and which rate
        /// to restore.
        /// </summary>
        private MonitoringSettings _monitoringSettings;

        /// <summary>
        /// Ticks once a second on the UI dispatcher; each tick adds one second to TimeInterval and
        /// raises Time.
        /// </summary>
        public DispatcherTimer Timer { get; private set; }

        public TimeSpan TimeInterval { get; set; }

        /// <summary>
        /// Result of DmlService.GetAvailableParameters, kept so FetchParameters and
        /// ConvertParameter can enumerate it later.
        /// </summary>
        private IParameterGroup _parameterGroup;

        /// <summary>
        /// Name of the group shown in the left list. It is written through SelectedGroup, whose
        /// setter rebuilds AvailableParameters.
        /// </summary>
        private string _selectedGroup;

        /// <summary>
        /// Name of the group being edited or deleted. It survives the switch of SelectedGroup to
        /// all parameters inside Execute_EditGroup, so CancelGroup and FilterRightGridItems can
        /// still reach the group's entry. The save paths move it to the new name after a rename.
        /// </summary>
        private string _selectedGroupForEdit;

        private int _sampleRate;

        /// <summary>
        /// Kept as text because it is bound to an editable box; "0" is the value the real-time unit
        /// forces.
        /// </summary>
        private string _selectedSampleRate = "0";

        /// <summary>
        /// Filters the left list; its setter calls FilterItems.
        /// </summary>
        private string _textToFilter;

        /// <summary>
        /// Filters the right list in edit mode; its setter calls FilterRightGridItems.
        /// </summary>
        private string _textToFilterRightGrid;

        /// <summary>
        /// True while an existing group is edited. MoveRight, RemoveFromGroup, FilterItems and the
        /// SelectedGroup setter branch on it, and CancelGroup tests it before the create flag.
        /// </summary>
        private bool _isEditGroup;

        /// <summary>
        /// True while a new group is being assembled; CreateGroup sets it and CancelGroup clears
        /// it.
        /// </summary>
        private bool _isCreateGroup;

        /// <summary>
        /// Turned off during editing so the group selector cannot change while the right list
        /// belongs to one group.
        /// </summary>
        private bool _comboBoxEnabled;

        /// <summary>
        /// Name typed for a new or edited group; its setter keeps TextLimit in step.
        /// </summary>
        private string _newGroupName;

        /// <summary>
        /// Regular expression exposed through TextValidationValue: an optional minus sign, a digit
        /// from 1 to 9, then any digits. "20" and "-3" match; "0", "05" and an empty text do not.
        /// </summary>
        private string _textValidationValue = "^-?[1-9][0-9]*$";

        /// <summary>
        /// Exposed through NameTextValidationValue: one or more ASCII letters or digits, so spaces
        /// and punctuation fail.
        /// </summary>
        private string _nameTextValidationValue = "^[a-zA-Z0-9]+$";

        /// <summary>
        /// Handed to SaveGroupDialogContext as the group-name rule: any run of word characters,
        /// spaces and the listed punctuation, including an empty name. Emptiness is rejected later
        /// in Execute_Confirm and Execute_SaveGroupCommand.
        /// </summary>
        private string _groupNameTextValidationValue = @"^[\w.@ %\-+{}()#^&()_';,=$!~`\[\]]*$";

        /// <summary>
        /// Localized unit currently chosen in the sample-rate box; its setter derives the range and
        /// a default rate from it.
        /// </summary>
        private string _selectedSampleRateTimeFrame;

        /// <summary>
        /// Range hint text, such as the formatted MILISECMINMAX resource. The unit setter writes it
        /// directly and then raises MinMax.
        /// </summary>
        private string _minMax;

        /// <summary>
        /// Upper bound for the current unit: 999 for milliseconds, 59 for seconds and minutes, 1
        /// for hours and any other text, 0 for real time.
        /// </summary>
        private int _maximumSampleRate;

        /// <summary>
        /// Lower bound for the current unit: 20 for milliseconds, 1 for seconds, minutes and hours,
        /// 0 for real time.
        /// </summary>
        private int _minimumSampleRate;

        /// <summary>
        /// Starts enabled. It is set false whenever the connected controller uses J2534, both in
        /// the constructor and on each connect.
        /// </summary>
        private bool _isSamplingRateEnabled = true;

        /// <summary>
        /// Set opposite to IsSamplingRateEnabled in each J2534 check: true for J2534, false
        /// otherwise.
        /// </summary>
        private bool _isImageConnected;

        /// <summary>
        /// While true, the create, export, import and create-from-monitor commands are disabled.
        /// </summary>
        private bool _isRecording;

        private bool _isRecordFilePlay;

        /// <summary>
        /// Decides whether monitor moves reach the DML service. MoveRight calls AddParameter only
        /// when this is true, RemoveFromGroup calls RemoveParameter only when it is false, and
        /// RefreshData resets it to false.
        /// </summary>
        private bool _isPlayStop;

        /// <summary>
        /// Backing fields for the pane and button visibilities. Their zero default is
        /// Visibility.Visible, so EditGroupBtnVisibility, which the constructor never sets, starts
        /// visible.
        /// </summary>
        private Visibility dmlDataGridVisibility;
        private Visibility editGroupVisibility;
        private Visibility monitorBtnVisibility;
        private Visibility addToGroupBtnVisibility;
        private Visibility groupBtnGridVisibility;
        private Visibility editGroupBtnVisibility;
        private Visibility createGroupVisibility;
        private Visibility sampleRateApplyGridVisibility;

        /// <summary>
        /// Status line for playback from a recorded file, seeded from the SHOWDATAFROMFILE
        /// resource. IsPauseRecordData rewrites it and raises RecordPlayBackStatus.
        /// </summary>
        public string _recordPlayBackStatus = System.Windows.Application.Current.Resources["SHOWDATAFROMFILE"].ToString();
        /// <summary>
        /// Appended to the status text when playback resumes. While it is null, the status is the
        /// resource text followed by a space.
        /// </summary>
        public string _recordedFileName = null;
        private bool _isPauseRecordData = false;

        #region ICommands
        /// <summary>
        /// MoveRightCommand and AddToGroupCommand share MoveRight, and MoveLeftCommand and
        /// RemoveCommand share RemoveFromGroup. The mode flags inside those handlers decide which
        /// lists change.
        /// </summary>
        public ICommand MoveRightCommand { get; private set; }
        public ICommand MoveLeftCommand { get; private set; }
        public ICommand EditGroupCommand { get; private set; }
        public ICommand AddToGroupCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand SaveGroupCommand { get; private set; }
        public ICommand CreateGroupCommand { get; private set; }
        public ICommand ImportGroupCommand { get; private set; }
        public ICommand ExportGroupCommand { get; private set; }
        public ICommand DeleteGroupCommand { get; private set; }
        public ICommand CreateGroupFromMonitorCommand { get; private set; }
        /// <summary>
        /// Step buttons beside the sample-rate box. Their CanExecute methods also clamp the typed
        /// value to the unit's range.
        /// </summary>
        public ICommand NumericDecreaseButtonCommand { get; set; }
        public ICommand NumericIncreaseButtonCommand { get; set; }
        /// <summary>
        /// Apply copies the selected rate and unit into _monitoringSettings; cancel restores the
        /// selected unit from it.
        /// </summary>
        public ICommand ApplySampleRateCommand { get; set; }
        public ICommand CancelSampleRateCommand { get; set; }
        /// <summary>
        /// Bound to the save dialog that Execute_CreateGroupFromMon opens; its parameter is the
        /// typed group name.
        /// </summary>
        public ICommand ConfirmCommand { get; set; }

        #endregion

        #endregion

        public TimeSpan CurrentTimeSpan
        {
            get => _currentTimeSpan;
            set
            {
                SetPropertyValue(ref _currentTimeSpan, value, true);
            }
        }

        private TimeSpan _currentTimeSpan;

        public TimeSpan _targetTimeSpan;

        public TimeSpan TargetTimeSpan
        {
            get => _targetTimeSpan;
            set
            {
                SetPropertyValue(ref _targetTimeSpan, value, true);
            }
        }


        /// <summary>
        /// Pausing shows the PLAYBACKPAUSED text. Resuming shows SHOWDATAFROMFILE, a space and
        /// _recordedFileName, so with a file name of run1 the status reads that resource text, a
        /// space and run1.
        /// </summary>
        public bool IsPauseRecordData
        {
            get => _isPauseRecordData;
            set
            {
                SetPropertyValue(ref _isPauseRecordData, value, true);
                if (_isPauseRecordData)
                {
                    _recordPlayBackStatus = System.Windows.Application.Current.Resources["PLAYBACKPAUSED"].ToString();
                }
                else
                {
                    _recordPlayBackStatus = System.Windows.Application.Current.Resources["SHOWDATAFROMFILE"]?.ToString() + " " + _recordedFileName;
                }
                // The status field was written directly, bypassing the RecordPlayBackStatus
                // setter, so the change must be raised here for the binding to update.
                NotifyPropertyChanged(nameof(RecordPlayBackStatus));
            }
        }

        public string RecordPlayBackStatus
        {
            get => _recordPlayBackStatus;
            set
            {
                SetPropertyValue(ref _recordPlayBackStatus, value, true);
            }
        }

        private int _maxProgressValue;
        /// <summary>
        /// Upper limit for ProgressValue; both are plain bindable integers with no range check
        /// here.
        /// </summary>
        public int MaxProgressValue
        {
            get => _maxProgressValue;
            set
            {
                SetPropertyValue(ref _maxProgressValue, value, true);
            }
        }

        private int _progressValue;
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                SetPropertyValue(ref _progressValue, value, true);
            }
        }

        #region constructor
        /// <summary>
        /// Setup order matters. The collections and the all-parameters map entry must exist before
        /// SelectedSampleRateTimeFrame and SelectedGroup are assigned, because those setters read
        /// _monitoringSettings, AvailableParameters and ParameterGroupMap.
        /// </summary>
        public DMLGridViewModel()
        {
            string functionName = "DMLGridViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, functionName));

            // Without a registered connection view model, _connectionViewModel stays null, no
            // connection events arrive, and every command check that tests for a connected item
            // returns false.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                // On a connect, this handler switches the J2534-specific flags. On any other
                // status, it drops all loaded parameters.
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }

            MoveRightCommand = new RelayCommand(MoveRight, CanMoveRight);
            MoveLeftCommand = new RelayCommand(RemoveFromGroup, CanRemove);
            AddToGroupCommand = new RelayCommand(MoveRight, CanMoveRight);
            EditGroupCommand = new RelayCommand(Execute_EditGroup, CanEditGroup);
            RemoveCommand = new RelayCommand(RemoveFromGroup, CanRemove);
            CancelCommand = new RelayCommand(CancelGroup, CanCancel);
            SaveGroupCommand = new RelayCommand(Execute_SaveGroupCommand, CanSaveGroup);
            CreateGroupCommand = new RelayCommand(CreateGroup, CanCreateGroup);
            ImportGroupCommand = new RelayCommand(Execute_ImportGroup, CanImportGroup);
            ExportGroupCommand = new RelayCommand(Execute_ExportGroup, CanExportGroup);
            DeleteGroupCommand = new RelayCommand(Execute_DeleteGroup, CanDeleteGroup);
            ConfirmCommand = new RelayCommand(Execute_Confirm, CanConfirm);
            CreateGroupFromMonitorCommand = new RelayCommand(Execute_CreateGroupFromMon, Can_CreateGroupFromMon);
            NumericDecreaseButtonCommand = new RelayCommand(Execute_NumericDecreaseButtonCommand, CanExecute_NumericDecreaseButtonCommand);
            NumericIncreaseButtonCommand = new RelayCommand(Execute_NumericIncreaseButtonCommand, CanExecute_NumericIncreaseButtonCommand);
            ApplySampleRateCommand = new RelayCommand(Execute_ApplySampleRateCommand, CanExecute_ApplySampleRateCommand);
            CancelSampleRateCommand = new RelayCommand(Execute_CancelSampleRateCommand, CanExecute_CancelSampleRateCommand);

            // New collections replace the initializer instances. AvailableParameters goes through
            // its setter, so the change is raised.
            ParameterGroupMap = new Dictionary<string, ObservableCollection<DMLParameterViewModel>>();
            AvailableParameters = new ObservableCollection<DMLParameterViewModel>();
            MonitoringParameters = new ObservableCollection<IDragableItem>();
            SelectedGroupItems = new ObservableCollection<DMLParameterViewModel>();
            // The all-parameters group is AllParameters itself, stored under the localized text.
            // It must be in the map before SelectedGroup is set below, because that setter indexes
            // the map with the selected name.
            ParameterGroupMap.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]), AllParameters);
            // The order of these adds fixes the order shown in the unit box.
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_HOURS"]));

            // Reset puts the settings into their default state. The unit it leaves decides the
            // initial range, because assigning SelectedSampleRateTimeFrame next recomputes the
            // bounds and may overwrite the rate assigned just before, for example to "0" when the
            // unit is real time.
            _monitoringSettings = new MonitoringSettings();
            _monitoringSettings.Reset();

            SelectedSampleRate = _monitoringSettings.SampleRate;
            SelectedSampleRateTimeFrame = _monitoringSettings.SampleRateTimeFrame;

            //Visibility
            SampleRateApplyGridVisibility = Visibility.Collapsed;
            // The initial layout is the plain grid with the monitor button; the edit and create
            // panes and the add-to-group button are hidden.
            DMLDataGridVisibility = Visibility.Visible;
            EditGroupVisibility = Visibility.Collapsed;
            CreateGroupVisibility = Visibility.Collapsed;
            MonitorBtnVisibility = Visibility.Visible;
            AddToGroupBtnVisibility = Visibility.Collapsed;
            GroupBtnGridVisibility = Visibility.Visible;

            ComboBoxEnabled = true;

            // Paging reads the same collection instance that MoveRight and RemoveFromGroup change.
            Pagination.AllMonitoringParameters = MonitoringParameters;
            _isEditGroup = false;
            _isRecording = false;
            // Only a one-second tick handler is wired here. TimeInterval starts at zero and grows
            // by one second per tick.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(1);
            Timer.Tick += OnTimerTick;
            TimeInterval = TimeSpan.Zero;

            // Selecting the all-parameters group fills the left list from AllParameters, which
            // stays empty until the first refresh.
            SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);
            // A language switch rebuilds all localized keys and unit names in
            // Instance_LanguageChangedEvent.
            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            IsRecordFilePlay = false;
            // The null-conditional chain yields null when there is no connection view model or no
            // connected item. Null is not J2534, so the defaults of enabled sampling and no image
            // connection remain.
            if (_connectionViewModel?.ConnectedItem?.System.Controller.CommType == CommType.J2534)
            {
                IsSamplingRateEnabled = false;
                IsImageConnected = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion constructor
        #region Connection
        /// <summary>
        /// Receives connection status changes. A connect only re-evaluates the J2534 flags; any
        /// other status throws away every parameter view model and leaves edit or create mode. A
        /// null argument only causes logging.
        /// </summary>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string functionName = "ConnectionViewModel_ConnectionChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>{new Argument { Name = "sender", Value = sender, Type = "object" },
                                        {new Argument { Name="e",Value=e,Type="ConnectionStatusChangedEventArgs"} } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, functionName, arguments));
            }

            if (e != null && e.CurrentStatus == ConnectionStatus.Connected)
            {
                // J2534 connections disable the sample-rate controls here. Through the command
                // checks, they also block group creation, editing, import and export.
                if (_connectionViewModel?.ConnectedItem?.System.Controller.CommType == CommType.J2534)
                {
                    IsSamplingRateEnabled = false;
                    IsImageConnected = true;
                }
                else
                {
                    IsSamplingRateEnabled = true;
                    IsImageConnected = false;
                }
            }
            else if (e != null && e.CurrentStatus != ConnectionStatus.Connected)
            {
                // Clearing the map makes the next FetchParameters create fresh view models for
                // every parameter instead of reusing ones tied to the old connection.
                // AllParameters is the all-parameters group itself, so that group empties too.
                _parameterViewModelsMap.Clear();
                AllParameters.Clear();
                // Leaving edit or create mode restores the grid layout, so the view is not left in
                // a pane built on the discarded parameters.
                if (_isEditGroup || _isCreateGroup) { CancelGroup(null); }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion Connection


        /// <summary>
        /// Loads parameters when the tab becomes selected; deselection only logs. The progress
        /// dialog is created first, the load is started on the thread pool, and then the modal
        /// ShowDialog call runs while the load proceeds.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, functionName, arguments));
            }
            try
            {
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                if (currentIsSelectedValue == true)
                {
                    ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(System.Windows.Application.Current.Resources["READDMLDATA"].ToString())
                    {
                        DialogTitle = System.Windows.Application.Current.Resources["SYSTEM_MSG"].ToString(),
                        ShowProgress = true,
                        IsProgressIndeterminate = true
                    };

                    var dialog = dialogService.CreateDialog(dialogContext);

                    // Errors from the load are handled inside the task and never reach the outer
                    // catch. The message is written to the activity logger with the ReadFailed
                    // code, shown in an error dialog and logged.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await RefreshDMLParameters();
                        }
                        catch (Exception ex)
                        {
                            string error = string.Empty;
                            error = System.Windows.Application.Current.Resources["PARAMETER_READ_FAILED"].ToString();

                            ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(error, MessageType.Error, ResultSelectionOptions.OkCancel, DialogResult.Cancel);
                            alertdialog.DialogTitle = System.Windows.Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                            alertdialog.OverrideButtonDisplayText(DialogResult.Cancel, System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            alertdialog.ErrorCode = (int)DMLErrorCodes.ReadFailed;

                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", error, alertdialog.ErrorCode.ToString());

                            dialogService.CreateDialog(alertdialog).ShowDialog();
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, ex));
                        }
                        finally
                        {
                            // Runs after success or failure alike and sets the progress dialog's
                            // result to Cancel.
                            dialogContext.Result = DialogResult.Cancel;
                        }
                        return true;
                    }
                    );
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, ex));
                // Errors while creating or showing the progress dialog are logged and rethrown to
                // the caller.
                throw;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// Does nothing unless a connected item exists. The steps run in order: take the feature
        /// service, read the offered parameters, let FetchParameters create or drop view models,
        /// then let RefreshData place those view models into stored groups, which needs them to
        /// exist first.
        /// </summary>
        public async Task RefreshDMLParameters()
        {
            string functionName = "RefreshDMLParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName));
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                // The connected system's live-data service; the tab is offered only for systems
                // that have one, so systems without it are never asked.
                DmlService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService(EltaNia.Models.Constants.Features.DML) as IDMLService;
                // Snapshot consumed by FetchParameters, which runs right after.
                _parameterGroup = DmlService.GetAvailableParameters();
                await FetchParameters();
                await RefreshData();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// Confirming is allowed only with a non-empty typed name and a connected item; the name is
        /// trimmed only when the command runs.
        /// </summary>
        private bool CanConfirm(object obj)
        {
            if (!string.IsNullOrEmpty(NewGroupName) && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            { return true; }
            else { return false; }
        }

        /// <summary>
        /// Saves the monitored parameters as a new group under the name typed in the save dialog.
        /// An empty name shows a message and then opens the dialog again. An existing name is only
        /// overwritten after a Yes; its map entry is dropped first, as in Execute_SaveGroupCommand,
        /// so the refresh rebuilds it with the new members only.
        /// </summary>
        private async void Execute_Confirm(object obj)
        {
            string functionName = "Execute_Confirm";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            // The save dialog passes the typed text as the parameter; a null parameter keeps the
            // current NewGroupName.
            if (obj != null)
            {
                NewGroupName = obj as string;
            }

            try
            {
                // Trimming comes first, so "  Fuel  " is saved as "Fuel", and a name of only
                // spaces becomes empty and is rejected.
                NewGroupName = NewGroupName?.Trim();
                if (string.IsNullOrEmpty(_newGroupName))
                {

                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                    {
                        DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                        Message = System.Windows.Application.Current.Resources["PLEASEENTERGROUPNAME"].ToString()
                    };
                    dialogService.CreateDialog(infoDialog).ShowDialog();
                    // Opens the save dialog again after the message, so the user can type a name
                    // without starting over from the monitoring list.
                    Execute_CreateGroupFromMon(null);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                    return;
                }

                // Stays true unless an existing name is found and the overwrite prompt gets any
                // answer other than Yes.
                bool rtnvalue = true;
                CustomLiveDataGroup customServiceGroup = new CustomLiveDataGroup();

                // Existence is judged from the keys of ParameterGroupMap, that is, from the groups
                // RefreshData has already loaded.
                if (ParameterGroupMap.ContainsKey(NewGroupName))
                {
                    string alert = string.Empty;
                    alert = string.Format(System.Windows.Application.Current.Resources["NAMEALREADYINUSEANDOVRRIDE"].ToString());
                    ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(alert, MessageType.Error, ResultSelectionOptions.YesNo, DialogResult.No);
                    ZenvivanDialogService dg = new ZenvivanDialogService();
                    alertdialog.DialogTitle = System.Windows.Application.Current.Resources["GROUP_NAME_EXITS"].ToString();
                    alertdialog.ErrorCode = (int)DMLErrorCodes.GroupNameExists;

                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", alert, alertdialog.ErrorCode.ToString());

                    if (dg.CreateDialog(alertdialog).ShowDialog() != DialogResult.Yes)
                    {
                        rtnvalue = false;
                    }
                }

                if (rtnvalue == true)
                {
                    ParameterGroupMap.Remove(NewGroupName);
                    customServiceGroup.Description_Mnemonic = NewGroupName;
                    // Groups are stored per system type, so the same name can exist for different
                    // connected systems.
                    customServiceGroup.SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString();
                    // Member PIDs are taken from the monitoring list in its current order.
                    foreach (DMLParameterViewModel parameter in MonitoringParameters)
                    {
                        customServiceGroup.PID.Add(parameter.PID);
                    }
                    VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(customServiceGroup);
                    // Rebuilds ParameterGroupMap so the new group appears among
                    // ParameterGroupNames before the all-parameters group is selected again.
                    await RefreshData();
                    SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);
                    // Raised before the success message is shown.
                    RequestClose?.Invoke();
                    ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(string.Format(System.Windows.Application.Current.Resources["DML_CREATE_GROUP_SUCCESS"] as string, NewGroupName), MessageType.Success, ResultSelectionOptions.OkCancel);
                    ZenvivanDialogService dg = new ZenvivanDialogService();
                    dg.CreateDialog(alertdialog).ShowDialog();
                }

            }
            catch (Exception ex)
            {
                // The method is async void, so an exception escaping it could not be observed by
                // the command. Every failure is therefore turned into the GroupingFailed dialog
                // and log entries here.
                string error = string.Empty;
                error = System.Windows.Application.Current.Resources["DML_GROUPING_FAILED"].ToString();

                ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(error, MessageType.Error, ResultSelectionOptions.OkCancel, DialogResult.Cancel);
                alertdialog.DialogTitle = System.Windows.Application.Current.Resources["GROUPING_FAILED"].ToString();
                alertdialog.OverrideButtonDisplayText(DialogResult.Cancel, System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                alertdialog.ErrorCode = (int)DMLErrorCodes.GroupingFailed;

                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", error, alertdialog.ErrorCode.ToString());

                ZenvivanDialogService dg = new ZenvivanDialogService();
                dg.CreateDialog(alertdialog).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred  Generic Exception", _className, functionName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// On a language change every localized list and key is rebuilt. The sample unit resets to
        /// real time, because stored unit names are localized strings that would no longer match
        /// the new list. The all-parameters entry of ParameterGroupMap moves to the new language's
        /// key before it is selected.
        /// </summary>
        private void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            string functionName = "Instance_LanguageChangedEvent";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "sender", Value = sender, Type = "object" },
                                                                { new Argument { Name="e",Value=e,Type="EventArgs"} } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            // The old key is found by the collection it maps to, not by its text, because the
            // resources now return the new language's wording.
            string previousAllParametersKey = ParameterGroupMap.FirstOrDefault(g => g.Value == AllParameters).Key;
            if (previousAllParametersKey != null)
            {
                ParameterGroupMap.Remove(previousAllParametersKey);
            }
            // The indexer adds or replaces, so this line cannot fail if the new text already
            // exists as a key.
            ParameterGroupMap[System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"])] = AllParameters;
            // Group names are computed from the keys, so the list must be raised after the key
            // change.
            NotifyPropertyChanged("ParameterGroupNames");
            // Selecting by the new key succeeds because the entry was just re-added under it.
            SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);

            SampleRates.Clear();
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]));
            SampleRates.Add(System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_HOURS"]));

            // The unit is moved to the new real-time text. Assigning SelectedSampleRateTimeFrame
            // below then takes the real-time branch, which sets the range to 0 and the rate to
            // "0". The apply controls stay hidden because the selected and applied units now
            // match.
            _monitoringSettings.SampleRateTimeFrame = System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]);
            SelectedSampleRate = _monitoringSettings.SampleRate;
            SelectedSampleRateTimeFrame = _monitoringSettings.SampleRateTimeFrame;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// After 75 ticks, TimeInterval is 1 minute 15 seconds and Time reads "00:01:15". The hh
        /// format shows only the hour component, so 25 hours read "01:00:00".
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            TimeInterval = TimeInterval + TimeSpan.FromSeconds(1);
            NotifyPropertyChanged("Time");
        }

        #region CreateGroupFromMon
        /// <summary>
        /// Creating a group from the monitoring list needs at least one monitored parameter, no
        /// recording in progress, a connected item and a non-J2534 connection.
        /// </summary>
        private bool Can_CreateGroupFromMon(object obj)
        {
            return !_isRecording && (MonitoringParameters != null && MonitoringParameters.Count > 0) && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && (CommType.J2534 != _connectionViewModel.ConnectedItem.System.Controller.CommType);
        }

        /// <summary>
        /// Clears the name and opens the save dialog bound to ConfirmCommand. The actual save
        /// happens in Execute_Confirm when the dialog confirms.
        /// </summary>
        private void Execute_CreateGroupFromMon(object obj)
        {
            string functionName = "Execute_CreateGroupFromMon";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            NewGroupName = string.Empty;
            ZenvivanDialogService dialogService = new ZenvivanDialogService();
            // TextLimit is passed after the name was cleared, so it is false here; the group-name
            // pattern is handed over for the dialog's input check.
            SaveGroupDialogContext saveGroupDialogContext = new SaveGroupDialogContext(TextLimit, ConfirmCommand, NewGroupName, GroupNameTextValidationValue);
            dialogService.CreateDialog(saveGroupDialogContext).ShowDialog();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion CreateGroupFromMon

        #region DeleteGroup

        /// <summary>
        /// Only a connected item is required; the group acted on is _selectedGroupForEdit.
        /// </summary>
        private bool CanDeleteGroup(object obj)
        {
            return (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null);
        }

        private async void Execute_DeleteGroup(object obj)
        {
            string functionName = "Execute_DeleteGroup";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            // The question shows the group name appended to the resource text.
            DecisionDialogViewModel decision = new DecisionDialogViewModel("")
            {
                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                Message = System.Windows.Application.Current.Resources["AREYOUSUREWANTDELGROUPCOLONSPACE"].ToString() + _selectedGroupForEdit
            };


            ZenvivanDialogService dialogService = new ZenvivanDialogService();
            dialogService.CreateDialog(decision).ShowDialog();

            // Any answer other than Yes leaves storage and the view untouched.
            if (decision.Result == DialogResult.Yes)
            {
                // Removes the stored group for the connected system type. Its map entry is dropped
                // before the refresh, since RefreshData only adds entries and would not remove it.
                VelriVex.DiagnosticAPIs.Instance.UserMetadataService.DeleteCustomLiveDataGroup(_selectedGroupForEdit, _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString());
                ParameterGroupMap.Remove(_selectedGroupForEdit);
                await RefreshData();
                // The layout returns to the grid with the group buttons, the same state that the
                // edit branch of CancelGroup produces.
                DMLDataGridVisibility = Visibility.Visible;
                EditGroupVisibility = Visibility.Collapsed;
                CreateGroupVisibility = Visibility.Collapsed;
                AddToGroupBtnVisibility = Visibility.Collapsed;
                MonitorBtnVisibility = Visibility.Visible;

                GroupBtnGridVisibility = Visibility.Visible;
                EditGroupBtnVisibility = Visibility.Visible;

                IsEditGroup = false;
                ComboBoxEnabled = true;
                TextToFilterRightGrid = "";
                SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);
                InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                {
                    DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                    Message = System.Windows.Application.Current.Resources["DELOFGROUPSUCCESS"].ToString()
                };
                dialogService.CreateDialog(infoDialog).ShowDialog();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion DeleteGroup

        #region CreateGroup
        /// <summary>
        /// Create needs a connected non-J2534 item and no recording in progress.
        /// </summary>
        private bool CanCreateGroup(object obj)
        {
            return !_isRecording && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && (CommType.J2534 != _connectionViewModel.ConnectedItem.System.Controller.CommType);
        }
        #endregion CreateGroup

        #region CreateGroup
        /// <summary>
        /// Enters create mode with an empty name and an empty right list. The flag is set before
        /// SelectedGroup, so the setter removes SelectedGroupItems, now empty, from the left list
        /// instead of the monitored parameters. The left list therefore shows every parameter,
        /// monitored ones included.
        /// </summary>
        private void CreateGroup(object obj)
        {
            string functionName = "CreateGroup";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            IsCreateGroup = true;
            NewGroupName = string.Empty;
            EditGroupVisibility = Visibility.Collapsed;
            DMLDataGridVisibility = Visibility.Collapsed;
            CreateGroupVisibility = Visibility.Visible;
            GroupBtnGridVisibility = Visibility.Collapsed;
            EditGroupBtnVisibility = Visibility.Collapsed;
            SelectedGroupItems.Clear();
            SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion CreateGroup

        #region SaveGroupCommand
        /// <summary>
        /// Saving needs a connected item, a non-empty name and at least one member on the right.
        /// </summary>
        private bool CanSaveGroup(object obj)
        {
            return _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && !string.IsNullOrEmpty(_newGroupName)
                && SelectedGroupItems.Count > 0;
        }

        /// <summary>
        /// Saves the right list under NewGroupName. A name already in ParameterGroupMap asks to
        /// overwrite; during editing an unchanged name is still a key, so it also goes through that
        /// prompt. A new name in edit mode renames the group, removing the old entry and stored
        /// group first, and a new name in create mode simply adds. Each successful save ends in
        /// CancelGroup.
        /// </summary>
        private async void Execute_SaveGroupCommand(object obj)
        {
            string functionName = "Execute_SaveGroupCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            try
            {
                NewGroupName = NewGroupName?.Trim();
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                CustomLiveDataGroup customServiceGroup = new CustomLiveDataGroup();
                if (string.IsNullOrEmpty(_newGroupName))
                {
                    InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                    {
                        DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                        Message = System.Windows.Application.Current.Resources["PLEASEENTERGROUPNAME"].ToString()
                    };
                    dialogService.CreateDialog(infoDialog).ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                    return;
                }

                // Overwrite path: the map entry and the stored group are deleted, then the group
                // is stored again with the right list's PIDs.
                if (ParameterGroupMap.ContainsKey(NewGroupName))
                {
                    string alert = string.Empty;
                    alert = System.Windows.Application.Current.Resources["NAMEALREADYINUSEANDOVRRIDE"].ToString();
                    ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(alert, MessageType.Error, ResultSelectionOptions.YesNo, DialogResult.No);
                    alertdialog.DialogTitle = System.Windows.Application.Current.Resources["GROUP_NAME_EXITS"].ToString();
                    alertdialog.ErrorCode = (int)DMLErrorCodes.GroupNameExists;

                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", alert, alertdialog.ErrorCode.ToString());

                    if (dialogService.CreateDialog(alertdialog).ShowDialog() == DialogResult.Yes)
                    {
                        ParameterGroupMap.Remove(NewGroupName);
                        VelriVex.DiagnosticAPIs.Instance.UserMetadataService.DeleteCustomLiveDataGroup(NewGroupName, _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString());

                        customServiceGroup.Description_Mnemonic = NewGroupName;
                        customServiceGroup.SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString();
                        foreach (DMLParameterViewModel parameter in SelectedGroupItems)
                        {
                            customServiceGroup.PID.Add(parameter.PID);
                        }
                        VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(customServiceGroup);
                        // Pointing the edit name at the saved name lets CancelGroup, which in edit
                        // mode reads ParameterGroupMap[_selectedGroupForEdit], find the rebuilt
                        // entry.
                        _selectedGroupForEdit = _newGroupName;
                        await RefreshData();
                        InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                        {
                            DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                            Message = System.Windows.Application.Current.Resources["GROUPSAVESUCCESS"].ToString()
                        };
                        dialogService.CreateDialog(infoDialog).ShowDialog();
                        // Leaves edit or create mode and returns to the grid.
                        CancelGroup(null);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                        return;
                    }
                    else
                    {
                        // Declining the overwrite keeps the editor open with its contents.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                        return;
                    }
                }
                else
                {
                    if (_isEditGroup)
                    {
                        // The name equals the group being edited, so the group is stored under the
                        // same name with the current members.
                        if (NewGroupName == _selectedGroupForEdit)
                        {
                            customServiceGroup.Description_Mnemonic = NewGroupName;
                            customServiceGroup.SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString();
                            foreach (DMLParameterViewModel parameter in SelectedGroupItems)
                            {
                                customServiceGroup.PID.Add(parameter.PID);
                            }
                            VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(customServiceGroup);
                            await RefreshData();
                            InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                            {
                                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                Message = System.Windows.Application.Current.Resources["GROUPSAVESUCCESS"].ToString()
                            };
                            dialogService.CreateDialog(infoDialog).ShowDialog();
                        }
                        else if (!ParameterGroupMap.ContainsKey(NewGroupName))
                        {
                            // Rename: the old map entry and stored group go first, so the refresh
                            // does not keep the old name; then the group is stored under the new
                            // one.
                            ParameterGroupMap.Remove(_selectedGroupForEdit);
                            VelriVex.DiagnosticAPIs.Instance.UserMetadataService.DeleteCustomLiveDataGroup(_selectedGroupForEdit, _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString());
                            customServiceGroup.Description_Mnemonic = NewGroupName;
                            customServiceGroup.SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString();
                            foreach (DMLParameterViewModel parameter in SelectedGroupItems)
                            {
                                customServiceGroup.PID.Add(parameter.PID);
                            }
                            VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(customServiceGroup);
                            // Moves the edit name to the new key so CancelGroup selects the
                            // renamed group.
                            _selectedGroupForEdit = _newGroupName;
                            await RefreshData();
                            InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                            {
                                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                Message = System.Windows.Application.Current.Resources["GROUPSAVESUCCESS"].ToString()
                            };
                            dialogService.CreateDialog(infoDialog).ShowDialog();
                        }
                        else
                        {
                            InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                            {
                                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                Message = System.Windows.Application.Current.Resources["NAMEALREADYINUSE"].ToString()
                            };
                            dialogService.CreateDialog(infoDialog).ShowDialog();
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                            return;
                        }
                    }
                    else
                    {
                        // Create mode stores a brand-new group. A name already in the map only
                        // shows a message and keeps the editor open.
                        if (!ParameterGroupMap.ContainsKey(NewGroupName))
                        {
                            customServiceGroup.Description_Mnemonic = NewGroupName;
                            customServiceGroup.SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString();
                            foreach (DMLParameterViewModel parameter in SelectedGroupItems)
                            {
                                customServiceGroup.PID.Add(parameter.PID);
                            }
                            VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(customServiceGroup);
                            await RefreshData();
                            InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                            {
                                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                Message = System.Windows.Application.Current.Resources["GROUPSAVESUCCESS"].ToString()
                            };
                            dialogService.CreateDialog(infoDialog).ShowDialog();
                        }
                        else
                        {
                            InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                            {
                                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                Message = System.Windows.Application.Current.Resources["NAMEALREADYINUSE"].ToString()
                            };
                            dialogService.CreateDialog(infoDialog).ShowDialog();
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                            return;
                        }
                    }
                    // Every successful branch that did not return ends here and leaves edit or
                    // create mode.
                    CancelGroup(null);
                    SelectedGroupItems.Clear();

                }
            }
            catch (Exception ex)
            {
                // Any failure in the save paths becomes the GroupingFailed dialog plus activity
                // and error log entries; the editor stays in its mode.
                string error = string.Empty;
                error = System.Windows.Application.Current.Resources["DML_GROUPING_FAILED"].ToString();

                ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(error, MessageType.Error, ResultSelectionOptions.OkCancel, DialogResult.Cancel);
                alertdialog.DialogTitle = System.Windows.Application.Current.Resources["GROUPING_FAILED"].ToString();
                alertdialog.OverrideButtonDisplayText(DialogResult.Cancel, System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                alertdialog.ErrorCode = (int)DMLErrorCodes.GroupingFailed;

                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", error, alertdialog.ErrorCode.ToString());

                ZenvivanDialogService dg = new ZenvivanDialogService();
                dg.CreateDialog(alertdialog).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred  Generic Exception", _className, functionName, null, null, ex));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion SaveGroupCommand

        #region CancelGroup
        /// <summary>
        /// Cancel is always available; CancelGroup decides by mode what cancelling means.
        /// </summary>
        private bool CanCancel(object obj)
        {
            return true;
        }

        /// <summary>
        /// Leaves the current mode. Edit mode restores the grid and shows the edited group; create
        /// mode shows the new group if it now exists and all parameters otherwise; with neither
        /// flag set, RequestClose is raised. The name and the right list are cleared at the end in
        /// every case.
        /// </summary>
        private void CancelGroup(object obj)
        {
            string functionName = "CancelGroup";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            if (_isEditGroup)
            {
                DMLDataGridVisibility = Visibility.Visible;
                EditGroupVisibility = Visibility.Collapsed;
                CreateGroupVisibility = Visibility.Collapsed;
                AddToGroupBtnVisibility = Visibility.Collapsed;
                MonitorBtnVisibility = Visibility.Visible;

                GroupBtnGridVisibility = Visibility.Visible;
                EditGroupBtnVisibility = Visibility.Visible;


                AvailableParameters.Clear();
                // The flag is cleared before SelectedGroup is set below, so the setter filters out
                // monitored parameters instead of the right list.
                IsEditGroup = false;
                ComboBoxEnabled = true;
                TextToFilterRightGrid = "";

                // Indexing assumes _selectedGroupForEdit is a key; the save paths move it to the
                // saved name before calling here.
                foreach (DMLParameterViewModel param in ParameterGroupMap[_selectedGroupForEdit])
                {
                    AvailableParameters.Add(param);
                }
                SelectedGroup = _selectedGroupForEdit;
            }
            else if (_isCreateGroup)
            {
                IsCreateGroup = false;

                // ParameterGroupNames is computed from the map keys. A group that RefreshData did
                // not create, because none of its PIDs matched, falls back to all parameters.
                if (string.IsNullOrEmpty(NewGroupName) || !ParameterGroupNames.Contains(_newGroupName))
                {
                    SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);
                }
                else
                {
                    SelectedGroup = NewGroupName;
                }

                DMLDataGridVisibility = Visibility.Visible;
                EditGroupVisibility = Visibility.Collapsed;
                CreateGroupVisibility = Visibility.Collapsed;
                GroupBtnGridVisibility = Visibility.Visible;
                EditGroupBtnVisibility = Visibility.Visible;
            }
            else
            {
                // Outside edit and create mode, cancel means closing the view.
                RequestClose?.Invoke();

            }
            NewGroupName = string.Empty;
            SelectedGroupItems.Clear();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion CancelGroup

        #region EditGroup
        /// <summary>
        /// Editing is offered for any group except the all-parameters one, on a connected non-J2534
        /// item.
        /// </summary>
        private bool CanEditGroup(object obj)
        {
            if (SelectedGroup != System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]) && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && (CommType.J2534 != _connectionViewModel.ConnectedItem.System.Controller.CommType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enters edit mode for the selected group. For example, with group Engine holding A and B
        /// and all parameters A to D, the right list becomes A, B and the left list C, D. The name
        /// is copied before SelectedGroup switches to all parameters, because that switch changes
        /// _selectedGroup.
        /// </summary>
        private void Execute_EditGroup(object obj)
        {
            string functionName = "Execute_EditGroup";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            DMLDataGridVisibility = Visibility.Collapsed;
            EditGroupVisibility = Visibility.Visible;
            MonitorBtnVisibility = Visibility.Collapsed;
            AddToGroupBtnVisibility = Visibility.Visible;
            GroupBtnGridVisibility = Visibility.Collapsed;
            EditGroupBtnVisibility = Visibility.Collapsed;

            AvailableParameters.Clear();
            SelectedGroupItems.Clear();

            // Must be true before SelectedGroup is assigned below, so the setter removes
            // right-list members instead of monitored ones.
            IsEditGroup = true;

            ComboBoxEnabled = false;

            // Starting from the old name means that saving unchanged keeps the group's name, while
            // typing another name renames it.
            NewGroupName = _selectedGroup;
            _selectedGroupForEdit = _selectedGroup;

            foreach (DMLParameterViewModel parameter in ParameterGroupMap[NewGroupName])
            {
                SelectedGroupItems.Add(parameter);
            }
            SelectedGroup = System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);

            // Removes the group's members from the left list again after the setter and
            // FilterItems have rebuilt it.
            foreach (DMLParameterViewModel parameter in SelectedGroupItems)
            {
                AvailableParameters.Remove(parameter);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion EditGroup

        #region ExportGroup
        /// <summary>
        /// Export needs a custom group selected, no recording, and a connected non-J2534 item.
        /// </summary>
        private bool CanExportGroup(object obj)
        {
            if (_isRecording || SelectedGroup == System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]))
            {
                return false;
            }
            return _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && (CommType.J2534 != _connectionViewModel.ConnectedItem.System.Controller.CommType);

        }

        /// <summary>
        /// Import is offered only while the all-parameters group is selected, on a connected
        /// non-J2534 item with no recording.
        /// </summary>
        private bool CanImportGroup(object obj)
        {
            return _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && (CommType.J2534 != _connectionViewModel.ConnectedItem.System.Controller.CommType) && !_isRecording && SelectedGroup == System.Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]);
        }

        /// <summary>
        /// Writes the selected group to an .efg XML file chosen by the user. The group object
        /// carries the name, a numbered ID, the connection type and one ParameterCookie per member
        /// PID; ImportGroup later reads the PID back from the cookie's third '|' field. Failures
        /// are only logged, and no dialog is shown.
        /// </summary>
        private void Execute_ExportGroup(object obj)
        {
            string functionName = "Execute_ExportGroup";
            try
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
                {
                    List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
                }

                int exportCount = 0;
                // Captured once, so the proposed file name and the serialized name agree.
                string selectedgroup = SelectedGroup;

                string directoryPath = GlobalData.ImportExportDirectoryPath;
                // The dialog opens in the import/export folder and proposes the group name as the
                // file name.
                SaveFileDialog dialog = new SaveFileDialog
                {
                    InitialDirectory = directoryPath,
                    Filter = "LiveDataGroup (*.efg)|*.efg",
                    FileName = selectedgroup + ".efg",
                    Title = System.Convert.ToString(System.Windows.Application.Current.Resources["SELSAVELOCATION"])
                };
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                // Nothing is written when the save dialog is dismissed.
                if (dialog.ShowDialog() == true)
                {
                    if (!string.IsNullOrEmpty(dialog.FileName))
                    {
                        string fileName = dialog.FileName;
                        // Creates the import/export folder if it is absent, since the count below
                        // reads from it.
                        if (!Directory.Exists(directoryPath))
                            Directory.CreateDirectory(directoryPath);

                        // The ID number counts the .efg files already in the import/export folder,
                        // plus one; three files there give 4, whatever folder the user finally
                        // chose.
                        exportCount = Directory.GetFiles(directoryPath, "*.efg").Length + 1;
                        string commType = _connectionViewModel.ConnectedItem.System.Controller.CommType.ToString();
                        DMLUserGroup exportGroup = new DMLUserGroup()
                        {
                            CustomGroup = new CustomGroup()
                            {
                                Name = selectedgroup,
                                ID = string.Format("7485_1274_{0}", exportCount),
                                ConnectionType = commType,
                                Parameters = new List<GroupParameter>()
                            }
                        };
                        CustomLiveDataGroup customServiceGroup = new CustomLiveDataGroup()
                        {
                            Description_Mnemonic = SelectedGroup,
                            SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString()
                        };
                        foreach (DMLParameterViewModel parameter in ParameterGroupMap[SelectedGroup])
                        {
                            customServiceGroup.PID.Add(parameter.PID);
                            // The PID becomes the third '|'-separated field of the cookie, the
                            // position ImportGroup reads.
                            exportGroup.CustomGroup.Parameters.Add(new GroupParameter() { ParameterCookie = $"1274|135|{parameter.PID}" });
                        }
                        XmlSerializer serializer = new XmlSerializer(typeof(DMLUserGroup));
                        XmlWriterSettings settings = new XmlWriterSettings
                        {
                            Indent = true,
                            Encoding = Encoding.UTF8
                        };
                        // FileMode.Create overwrites an existing file. The writer indents and
                        // encodes in UTF-8, and both streams are closed by the using blocks.
                        using (var fileStream = new FileStream(fileName, FileMode.Create))
                        using (var xmlStream = XmlWriter.Create(fileStream, settings))
                        {
                            serializer.Serialize(xmlStream, exportGroup);
                        }

                        InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                        {
                            DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                            Message = System.Windows.Application.Current.Resources["EXPORTOFGROUPSUCCESS"].ToString()
                        };
                        dialogService.CreateDialog(infoDialog).ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ",_className, functionName, null, null, ex));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        #endregion ExportGroup

        #region ImportGroup

        /// <summary>
        /// Reads a group from an .efg file and stores it for the connected system type. A file that
        /// parses but has no name, no PIDs or another system variant is reported as an import
        /// failure. A name already stored asks to overwrite. Success paths refresh and return
        /// early, while cancel and failure paths fall through to a final refresh and the selection
        /// of all parameters.
        /// </summary>
        private async void Execute_ImportGroup(object obj)
        {
            string functionName = "Execute_ImportGroup";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            try
            {
                ZenvivanDialogService dialogService = new ZenvivanDialogService();

                string directoryPath = GlobalData.ImportExportDirectoryPath;
                // The dialog opens in the import/export folder and proposes LiveDataGroup.efg.
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Title = System.Convert.ToString(System.Windows.Application.Current.Resources["SELLIVEDATAGROUPFILE"]),
                    Filter = "LiveDataGroup (*.efg)|*.efg",
                    FileName = "LiveDataGroup.efg",
                    InitialDirectory = directoryPath
                };
                if (dialog.ShowDialog() == true)
                {
                    // ImportGroup returns false when no ParameterCookie was found, which is
                    // reported with the same import-failure dialog as an invalid group.
                    if (ImportGroup(dialog.FileName, out CustomLiveDataGroup importGroupData))
                    {
                        bool returnValue = false;
                        // Checks before storing: a non-empty name, at least one PID, and a system
                        // variant equal to the connected controller's type.
                        if (importGroupData != null && !string.IsNullOrEmpty(importGroupData.Description_Mnemonic)
                        && importGroupData.PID.Count() > 0
                        && importGroupData.SystemVariant == _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString())
                        {
                            // Duplicates are checked against the stored groups of this system
                            // type, not against ParameterGroupMap, so a stored group without
                            // matching parameters still counts.
                            foreach (CustomLiveDataGroup groups in DiagnosticAPIs.Instance.UserMetadataService.GetAllLiveDataGroups(_connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString()))
                            {
                                if (groups.Description_Mnemonic == importGroupData.Description_Mnemonic)
                                {
                                    returnValue = true;
                                }
                            }
                            // Yes replaces the stored group; any other answer returns without a
                            // change.
                            if (returnValue == true)
                            {
                                string alert = string.Empty;
                                alert = System.Windows.Application.Current.Resources["NAMEALREADYINUSEANDOVRRIDE"].ToString();
                                ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(alert, MessageType.Error, ResultSelectionOptions.YesNo, DialogResult.No);
                                alertdialog.DialogTitle = System.Windows.Application.Current.Resources["GROUP_NAME_EXITS"].ToString();
                                alertdialog.ErrorCode = (int)DMLErrorCodes.GroupNameExists;

                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", alert, alertdialog.ErrorCode.ToString());

                                if (dialogService.CreateDialog(alertdialog).ShowDialog() == DialogResult.Yes)
                                {
                                    // Overwrite: drops the map entry and the stored group, then
                                    // stores the imported one and rebuilds.
                                    ParameterGroupMap.Remove(importGroupData.Description_Mnemonic);
                                    VelriVex.DiagnosticAPIs.Instance.UserMetadataService.DeleteCustomLiveDataGroup(importGroupData.Description_Mnemonic, _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString());
                                    VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(importGroupData);
                                    await RefreshData();
                                    InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                                    {
                                        DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                        Message = System.Windows.Application.Current.Resources["IMPORTOFGROUPSUCCESS"].ToString()
                                    };
                                    dialogService.CreateDialog(infoDialog).ShowDialog();
                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                                    return;
                                }
                                else
                                {
                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                                    return;
                                }
                            }
                            else
                            {
                                // For a new name the group is stored as is and the map rebuilt;
                                // RefreshData creates its entry once a member matches.
                                VelriVex.DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(importGroupData);
                                await RefreshData();
                                InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                                {
                                    DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                                    Message = System.Windows.Application.Current.Resources["IMPORTOFGROUPSUCCESS"].ToString()
                                };
                                dialogService.CreateDialog(infoDialog).ShowDialog();
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                                return;
                            }
                        }
                        else
                        {
                            string error = string.Empty;
                            error = System.Windows.Application.Current.Resources["GROUP_IMPORT_FAILED"].ToString();

                            ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(error, MessageType.Error, ResultSelectionOptions.OkCancel, DialogResult.Cancel);
                            alertdialog.DialogTitle = System.Windows.Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                            alertdialog.OverrideButtonDisplayText(DialogResult.Cancel, System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            alertdialog.ErrorCode = (int)DMLErrorCodes.GroupImportFailed;

                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", error, alertdialog.ErrorCode.ToString());

                            dialogService = new ZenvivanDialogService();
                            dialogService.CreateDialog(alertdialog).ShowDialog();
                        }
                    }
                    else
                    {
                        string error = string.Empty;
                        error = System.Windows.Application.Current.Resources["GROUP_IMPORT_FAILED"].ToString();

                        ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(error, MessageType.Error, ResultSelectionOptions.OkCancel, DialogResult.Cancel);
                        alertdialog.DialogTitle = System.Windows.Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                        alertdialog.OverrideButtonDisplayText(DialogResult.Cancel, System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        alertdialog.ErrorCode = (int)DMLErrorCodes.GroupImportFailed;

                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", error, alertdialog.ErrorCode.ToString());

                        dialogService = new ZenvivanDialogService();
                        dialogService.CreateDialog(alertdialog).ShowDialog();
                    }
                }
                else
                {
                    // Shown when the file dialog is closed without a choice.
                    InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                    {
                        DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                        Message = System.Windows.Application.Current.Resources["NOFILESEL"].ToString()
                    };
                    dialogService.CreateDialog(infoDialog).ShowDialog();
                }
                // Runs after every path that neither returned nor threw, so the map and the left
                // list reflect storage and the all-parameters group is selected through the
                // dispatcher.
                await RefreshData();

                TryInvokeActiveDispatcher(() => SelectedGroup = Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"]));
            }
            catch (Exception ex)
            {
                string error = string.Empty;
                error = System.Windows.Application.Current.Resources["GROUP_IMPORT_FAILED"].ToString();

                ZenvivanDialogContextViewModel alertdialog = new ZenvivanDialogContextViewModel(error, MessageType.Error, ResultSelectionOptions.OkCancel, DialogResult.Cancel);
                alertdialog.DialogTitle = System.Windows.Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                alertdialog.OverrideButtonDisplayText(DialogResult.Cancel, System.Windows.Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                alertdialog.ErrorCode = (int)DMLErrorCodes.GroupImportFailed;

                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("DML", error, alertdialog.ErrorCode.ToString());

                ZenvivanDialogService dg = new ZenvivanDialogService();
                dg.CreateDialog(alertdialog).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ",_className, functionName, null, null, ex));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// Parses an exported group file into liveDataGroup and returns true only when at least one
        /// ParameterCookie was read. It expects a root whose first child element carries a Name
        /// attribute and has children whose own children each have ParameterCookie as their first
        /// attribute. Parse errors and other exceptions are left to the caller's catch.
        /// </summary>
        private bool ImportGroup(string fileName, out CustomLiveDataGroup liveDataGroup)
        {
            string functionName = "ImportGroup";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>(){new Argument { Name = "fileName", Value = fileName, Type = "string" }};
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            liveDataGroup = new CustomLiveDataGroup();
            bool rtnvalue = false;
            // With DTD processing prohibited, the reader throws on a DOCTYPE; with no resolver,
            // nothing external is fetched.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            string groupXml;
            using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
            {
                // Only the first child element of the file's root element is kept and parsed
                // again below (the export's indentation before it is skipped). Its attributes and
                // children are read from that fragment alone.
                groupXml = XElement.Load(reader).Elements().First().ToString();
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(groupXml);
            // The fragment has a single top node, the group element, reached as xnl[0].
            XmlNodeList xnl = xmlDocument.ChildNodes;
            // Picks the Name attribute of the group element as the group name.
            for (int i = 0; i < xnl[0].Attributes.Count; i++)
            {
                if (xnl[0].Attributes.Item(i).Name == "Name")
                {
                    liveDataGroup.Description_Mnemonic = xnl[0].Attributes.Item(i).Value;
                }
            }

            //set servicetype as we are using metadatService for user saved customgroups
            liveDataGroup.SystemVariant = _connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString();


            // Walks two levels below the group element. A node there without attributes, or a
            // cookie with fewer than three fields, throws and aborts the import.
            foreach (XmlNode childrenNode in xnl[0])
            {
                for (int i = 0; i < childrenNode.ChildNodes.Count; i++)
                {
                    if (childrenNode.ChildNodes[i].Attributes.Item(0).Name == "ParameterCookie")
                    {
                        // Splitting on '|' gives the cookie's fields. The first two are ignored
                        // and the third, the PID, is added; one such cookie is enough for a true
                        // result.
                        string[] pid = childrenNode.ChildNodes[i].Attributes.Item(0).Value.Split('|');
                        {
                            liveDataGroup.PID.Add(pid[2]);
                            rtnvalue = true;
                        }
                    }
                }

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName,null, new ReturnValue{Type="bool",Value=rtnvalue}));
            return rtnvalue;
        }
        #endregion ImportGroup

        /// <summary>
        /// Filters by case-insensitive substring of Name for the left list. The right grid filters
        /// by its own text in FilterRightGridItems, so a left filter does not hide its items.
        /// </summary>
        private bool filterByName(object param)
        {
            // Null items and items that are not parameters never pass.
            if (param == null)
                return false;

            DMLParameterViewModel objParameterViewModel = param as DMLParameterViewModel;
            if (objParameterViewModel == null)
                return false;

            // The left filter text wins when set; otherwise the right-grid text applies; with both
            // empty, every item passes. Matching is a case-insensitive substring test, so the
            // filter "speed" keeps "Engine Speed".
            if (!string.IsNullOrEmpty(this.TextToFilter))
            { return (objParameterViewModel.Name != null) && (objParameterViewModel.Name.IndexOf(this.TextToFilter, StringComparison.OrdinalIgnoreCase) >= 0); }
            else if (!string.IsNullOrEmpty(this.TextToFilterRightGrid))
            { return (objParameterViewModel.Name != null) && (objParameterViewModel.Name.IndexOf(this.TextToFilterRightGrid, StringComparison.OrdinalIgnoreCase) >= 0); }
            else
                return true;
        }

        /// <summary>
        /// Acts only in edit mode. It rebuilds the right list from the stored group's members plus
        /// every AllParameters item that is not on the left, then narrows it by the right-grid
        /// text. For example, with group A, B, all parameters A to D and D on the left, the right
        /// list becomes A, B, C. The property is raised manually because SelectedGroupItems has a
        /// private setter without notification.
        /// </summary>
        private void FilterRightGridItems()
        {
            TryInvokeActiveDispatcher(() =>
            {
                if (_isEditGroup)
                {
                    SelectedGroupItems.Clear();
                    foreach (DMLParameterViewModel param in ParameterGroupMap[_selectedGroupForEdit])
                    {
                        SelectedGroupItems.Add(param);
                    }
                    // Parameters on neither side at this point are the ones moved right during
                    // this edit.
                    var newAllParameters = AllParameters.Except(_availableParameters).ToList();
                    foreach (DMLParameterViewModel param in newAllParameters)
                    {
                        if (!SelectedGroupItems.Contains(param))
                        {
                            SelectedGroupItems.Add(param);
                        }
                    }
                    // An empty right-grid text keeps the full rebuilt list.
                    if (!string.IsNullOrEmpty(_textToFilterRightGrid))
                    {
                        List<DMLParameterViewModel> tempparam = SelectedGroupItems.Where(item => item != null && item.Name != null && item.Name.IndexOf(_textToFilterRightGrid, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                        // Replaces the collection instance, so later Add and Remove calls in this
                        // view model act on the filtered copy.
                        SelectedGroupItems = new ObservableCollection<DMLParameterViewModel>(tempparam);
                    }
                }
            });
            NotifyPropertyChanged("SelectedGroupItems");
        }

        /// <summary>
        /// Rebuilds the left list on the dispatcher. In edit or create mode it is all parameters
        /// minus the right list; otherwise it is the selected group's members minus the monitoring
        /// list. A left filter text then replaces the collection with the matching items. For
        /// example, all parameters A, B, C with B monitored and no filter give A, C.
        /// </summary>
        private void FilterItems()
        {
            TryInvokeActiveDispatcher(() =>
            {
                if (_isEditGroup || _isCreateGroup)
                {
                    AvailableParameters.Clear();
                    foreach (DMLParameterViewModel param in ParameterGroupMap[Convert.ToString(System.Windows.Application.Current.Resources["ALLPARAMETER"])])
                    {
                        AvailableParameters.Add(param);
                    }

                    foreach (DMLParameterViewModel param in SelectedGroupItems)
                    {
                        AvailableParameters.Remove(param);
                    }

                    if (!string.IsNullOrEmpty(TextToFilter))
                    {
                        List<DMLParameterViewModel> tempparam = AvailableParameters.Where(item => item != null && filterByName(item)).ToList();

                        AvailableParameters = new ObservableCollection<DMLParameterViewModel>(tempparam);
                    }
                }
                else
                {
                    AvailableParameters.Clear();
                    if (!string.IsNullOrWhiteSpace(_selectedGroup))
                    {
                        if (ParameterGroupMap?.Count > 0)
                        {
                            ObservableCollection<DMLParameterViewModel> parametersGroup;
                            // TryGetValue lets an unknown group name leave the left list empty
                            // instead of throwing.
                            if (ParameterGroupMap.TryGetValue(_selectedGroup, out parametersGroup))
                            {
                                foreach (DMLParameterViewModel param in parametersGroup)
                                {
                                    AvailableParameters.Add(param);
                                }
                            }
                        }
                    }

                    // In normal mode, monitored parameters are kept off the left list.
                    foreach (DMLParameterViewModel param in MonitoringParameters)
                    {
                        AvailableParameters.Remove(param);
                    }

                    if (!string.IsNullOrEmpty(TextToFilter))
                    {
                        List<DMLParameterViewModel> tempparam = AvailableParameters.Where(item => item != null && filterByName(item)).ToList();

                        AvailableParameters = new ObservableCollection<DMLParameterViewModel>(tempparam);
                    }
                }
            });
        }

        #region MoveRight
        /// <summary>
        /// Moves parameters right. In edit or create mode, obj is the list of selected left items
        /// and they join SelectedGroupItems. Otherwise the IsSelected flags of the selected group's
        /// members are used, and those members join MonitoringParameters. Both loops run from the
        /// end, so items in list order A, B, C arrive as C, B, A.
        /// </summary>
        private void MoveRight(object obj)
        {
            if (_isEditGroup || _isCreateGroup)
            {
                IList items = obj as IList;
                // Walking backwards keeps the indices valid if removing an item from the left list
                // also drops it from the passed selection list.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    DMLParameterViewModel parameter = items[i] as DMLParameterViewModel;
                    parameter.IsSelected = false;
                    _availableParameters.Remove(parameter);
                    SelectedGroupItems.Add(parameter);
                }
            }
            else
            {
                // Monitor mode ignores obj and uses the checked members of the selected group.
                var selectedParameters = ParameterGroupMap[_selectedGroup].Where(p => p.IsSelected).ToList();
                for (int i = selectedParameters.Count - 1; i >= 0; i--)
                {
                    DMLParameterViewModel parameter = selectedParameters[i];

                    // Only while IsPlayStop is true is the PID handed to the DML service and the
                    // item marked as monitored; otherwise it is only listed.
                    if (IsPlayStop)
                    {
                        DmlService.AddParameter(parameter.PID);
                        parameter.IsMonitoring = true;
                    }
                    parameter.IsSelected = false;
                    MonitoringParameters.Add(parameter);
                    _availableParameters.Remove(parameter);
                }
                Pagination.AllMonitoringParameters = MonitoringParameters;
            }

            // Clears the select-all box; its setter also deselects every remaining left item.
            if (IsAllSelected)
            {
                IsAllSelected = false;
            }
        }
        #endregion MoveRight

        #region MoveRightCommmand

        /// <summary>
        /// Enabled while the left grid has a current item.
        /// </summary>
        private bool CanMoveRight(object obj)
        {
            return _selectedLeftItem != null;
        }
        #endregion MoveRightCommand

        #region RemoveFromGroup

        /// <summary>
        /// obj is an array of three selection lists: index 0 is used in edit mode, index 2 in
        /// create mode, and index 1 for the monitoring list. A parameter that leaves monitoring
        /// goes back to the left list only if it belongs to the selected group. One from another
        /// group disappears from view until that group is selected.
        /// </summary>
        private void RemoveFromGroup(object obj)
        {
            string functionName = "RemoveFromGroup";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            // The hard cast throws if the command parameter is not an object array.
            object[] items = (object[])obj;
            if (_isEditGroup)
            {
                IList item = items[0] as IList;
                for (int i = item.Count - 1; i >= 0; i--)
                {
                    DMLParameterViewModel parameter = item[i] as DMLParameterViewModel;
                    parameter.IsSelected = false;
                    AvailableParameters.Add(parameter);
                    SelectedGroupItems.Remove(parameter);
                }

            }
            else if (_isCreateGroup)
            {
                IList item = items[2] as IList;
                for (int i = item.Count - 1; i >= 0; i--)
                {
                    DMLParameterViewModel parameter = item[i] as DMLParameterViewModel;
                    parameter.IsSelected = false;
                    AvailableParameters.Add(parameter);
                    SelectedGroupItems.Remove(parameter);
                }
            }
            else
            {
                IList item = items[1] as IList;
                for (int i = item.Count - 1; i >= 0; i--)
                {
                    DMLParameterViewModel parameter = item[i] as DMLParameterViewModel;
                    if (ParameterGroupMap[_selectedGroup].Contains(parameter))
                    {
                        // The DML service is told to stop only while IsPlayStop is false, and the
                        // item is then marked as no longer monitored.
                        if (!IsPlayStop)
                        {
                            DmlService.RemoveParameter(parameter.PID);
                            parameter.IsMonitoring = false;
                        }
                        parameter.IsSelected = false;
                        AvailableParameters.Add(parameter);
                    }
                    // Every item leaves the monitoring list, whether or not it returned to the
                    // left list.
                    MonitoringParameters.Remove(parameter);
                }
                Pagination.AllMonitoringParameters = MonitoringParameters;
            }

            if (IsAllSelected)
            {
                IsAllSelected = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// In edit or create mode, any checked item on the right enables removal; otherwise the
        /// right grid's current item does.
        /// </summary>
        private bool CanRemove(object obj)
        {
            if (_isEditGroup || _isCreateGroup)
            {
                return SelectedGroupItems.Any(x => x.IsSelected);
            }
            else
            {
                return _selectedRightItem != null;
            }
        }
        #endregion RemoveFromGroup

        #region FetchParameters

        /// <summary>
        /// Syncs view models with the latest parameter snapshot. The set of parameters no longer
        /// offered is computed on the thread pool, and the collection changes run through the
        /// dispatcher. New Parameters get one view model each, added to the map and to
        /// AllParameters. Dropped ones are removed from the map, from every group in
        /// ParameterGroupMap (AllParameters included, as the all-parameters entry) and from the
        /// monitoring list. Existing view models keep their selection and monitoring state.
        /// </summary>
        private Task FetchParameters()
        {
            return Task.Run(() =>
            {
                var parametersGroup = _parameterGroup;
                // Map keys that are missing from the new snapshot, compared with Parameter
                // equality.
                var unavailableParameters = _parameterViewModelsMap.Keys.Except(parametersGroup.Cast<Parameter>()).ToList();

                TryInvokeActiveDispatcher(() =>
                {
                    foreach (var parameter in parametersGroup)
                    {
                        Parameter objparameter = parameter as Parameter;
                        // Items that are not Parameter are skipped.
                        if (objparameter == null)
                            continue;
                        if (!_parameterViewModelsMap.ContainsKey(objparameter))
                        {
                            DMLParameterViewModel parameterViewModel = new DMLParameterViewModel(objparameter);
                            _parameterViewModelsMap.Add(objparameter, parameterViewModel);
                            AllParameters.Add(parameterViewModel);
                        }
                    }

                    foreach (var unavailableParameter in unavailableParameters)
                    {
                        DMLParameterViewModel removeParameter;
                        if (_parameterViewModelsMap.TryGetValue(unavailableParameter, out removeParameter))
                        {
                            _parameterViewModelsMap.Remove(unavailableParameter);
                            foreach (var groupMap in ParameterGroupMap.Values)
                            {
                                groupMap.Remove(removeParameter);
                            }
                            MonitoringParameters.Remove(removeParameter);
                        }

                    }
                });
            });
        }

        /// <summary>
        /// Builds a separate list of new view models from the snapshot. They are not the shared
        /// instances in _parameterViewModelsMap, so they belong to no group or list here. The hard
        /// cast throws if an item is not a Parameter.
        /// </summary>
        private ObservableCollection<DMLParameterViewModel> ConvertParameter()
        {
            ObservableCollection<DMLParameterViewModel> param = new ObservableCollection<DMLParameterViewModel>();

            foreach (IParameter objParameter in _parameterGroup)
            {
                DMLParameterViewModel dataViewModel = new DMLParameterViewModel((Parameter)objParameter);
                param.Add(dataViewModel);
            }
            return param;
        }

        /// <summary>
        /// The left list. Its private setter raises the change when FilterItems swaps in a filtered
        /// collection.
        /// </summary>
        public ObservableCollection<DMLParameterViewModel> AvailableParameters
        {
            get => _availableParameters;
            private set
            {
                SetPropertyValue(ref _availableParameters, value, true);
            }
        }

        public DMLParameterViewModel SelectedLeftItem
        {
            get { return _selectedLeftItem; }
            set
            {
                SetPropertyValue(ref _selectedLeftItem, value, true);
            }
        }

        public DMLParameterViewModel SelectedRightItem
        {
            get { return _selectedRightItem; }
            set
            {
                SetPropertyValue(ref _selectedRightItem, value, true);
            }
        }
        #endregion FetchParameters

        #region RefreshData
        /// <summary>
        /// Rebuilds custom groups from storage. It fetches the stored groups of the connected
        /// system type on the thread pool and makes sure the all-parameters entry exists. Then, for
        /// each view model and each stored group, it adds the view model when any stored PID
        /// contains its PID, ignoring case. For example, stored PID ab12 and view-model PID AB1
        /// give ab12, which contains ab1, so the view model joins. Groups matching no view model
        /// get no entry, and members are only added, never removed.
        /// </summary>
        private async Task RefreshData()
        {
            string functionName = "RefreshData";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName));

            // Resets IsPlayStop, so later monitor moves stay local until it is set true again.
            IsPlayStop = false;

            List<CustomLiveDataGroup> customServiceGroups = new List<CustomLiveDataGroup>();
            HashSet<Parameter> monitoringParameters = new HashSet<Parameter>();
            HashSet<Parameter> selectedGroupItems = new HashSet<Parameter>();
            bool selectedGroupItemsToBeRefreshed = (_isEditGroup || _isCreateGroup) && SelectedGroupItems.Count() > 0;
            await Task.Run(() =>
            {
                // Storage is read off the UI thread; only the group list is used afterwards.
                customServiceGroups = VelriVex.DiagnosticAPIs.Instance.UserMetadataService.GetAllLiveDataGroups(_connectionViewModel.ConnectedItem.System.Controller.SystemType.ToString());

                foreach (DMLParameterViewModel tempParameter in MonitoringParameters)
                {
                    if (!monitoringParameters.Contains(tempParameter.ReferredParameter))
                    {
                        monitoringParameters.Add(tempParameter.ReferredParameter);
                    }
                }

                if (selectedGroupItemsToBeRefreshed)
                {
                    foreach (DMLParameterViewModel tempParameter in SelectedGroupItems)
                    {
                        if (!selectedGroupItems.Contains(tempParameter.ReferredParameter))
                        {
                            selectedGroupItems.Add(tempParameter.ReferredParameter);
                        }
                    }
                }
            });

            var allParameters = System.Windows.Application.Current.Resources["ALLPARAMETER"].ToString();
            ObservableCollection<DMLParameterViewModel> parametersGroup = null;

            // Re-adds the entry if no key with the current all-parameters text exists.
            if (!ParameterGroupMap.TryGetValue(allParameters, out parametersGroup))
            {
                ParameterGroupMap.Add(allParameters, AllParameters);
            }

            foreach (var parameterViewModel in _parameterViewModelsMap.Values)
            {
                foreach (var group in customServiceGroups)
                {
                    if (group.PID.Any(pid => pid.ToLower().Contains(parameterViewModel.PID.ToLower())))//validation added for Site DID 
                    {
                        // A stored group gets its map entry on the first matching view model.
                        if (!ParameterGroupMap.TryGetValue(group.Description_Mnemonic, out parametersGroup))
                        {
                            parametersGroup = new ObservableCollection<DMLParameterViewModel>();
                            ParameterGroupMap.Add(group.Description_Mnemonic, parametersGroup);
                        }
                        // Collection changes go through the dispatcher. The Contains check keeps a
                        // member from being added twice across refreshes.
                        TryInvokeActiveDispatcher(() =>
                            {
                                if (!parametersGroup.Contains(parameterViewModel))
                                {
                                    parametersGroup.Add(parameterViewModel);
                                }
                            });

                    }
                }
            }
            // Refills the left list and raises the group names, which are computed from the keys.
            FilterItems();
            NotifyPropertyChanged("ParameterGroupNames");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion RefreshData 

        #region Properties and delegate
        /// <summary>
        /// Elapsed time as hh:mm:ss. The setter accepts any TimeSpan text, such as "00:05:00", and
        /// ignores text that does not parse.
        /// </summary>
        public string Time
        {
            get
            {
                return TimeInterval.ToString(@"hh\:mm\:ss");
            }
            set
            {
                if (TimeSpan.TryParse(value, out TimeSpan result))
                {
                    TimeInterval = result;
                    NotifyPropertyChanged("Time");
                }
            }
        }
        /// <summary>
        /// Built fresh from the map keys on each read, so it has no change events of its own; code
        /// that adds or removes keys raises it by name.
        /// </summary>
        public ObservableCollection<string> ParameterGroupNames
        {
            get
            {
                if (ParameterGroupMap == null || ParameterGroupMap.Count == 0)
                { return new ObservableCollection<string>(); }
                else
                    return new ObservableCollection<string>(this.ParameterGroupMap.Select(x => x.Key));
            }
        }

        /// <summary>
        /// Plain text with no validation on set. Execute_ApplySampleRateCommand checks it against
        /// the range before storing it.
        /// </summary>
        public string SelectedSampleRate
        {
            get { return _selectedSampleRate; }
            set
            {
                _selectedSampleRate = value;
                NotifyPropertyChanged("SelectedSampleRate");
            }
        }

        public string TextValidationValue
        {
            get { return _textValidationValue; }
            set
            {
                SetPropertyValue(ref _textValidationValue, value, true);
            }
        }

        public bool IsRecordFilePlay
        {
            get => _isRecordFilePlay;
            set
            {
                SetPropertyValue(ref _isRecordFilePlay, value, true);
            }
        }

        public string NameTextValidationValue
        {
            get { return _nameTextValidationValue; }
            set
            {
                SetPropertyValue(ref _nameTextValidationValue, value, true);
            }
        }

        public string GroupNameTextValidationValue
        {
            get { return _groupNameTextValidationValue; }
            set
            {
                SetPropertyValue(ref _groupNameTextValidationValue, value, true);
            }
        }
        public MonitoringSettings MonitoringSettings
        {
            get => _monitoringSettings;
            set
            {
                SetPropertyValue(ref _monitoringSettings, value, true);
            }
        }
        /// <summary>
        /// Choosing a unit sets the range and a rate. Milliseconds allow 20 to 999 with default 20;
        /// seconds and minutes allow 1 to 59 with default 1; real time allows 0 to 0 with rate "0";
        /// any other text, hours included, allows 1 to 1 with default 1. If the unit equals the
        /// applied one, the applied rate is restored instead of the default. For example, with 500
        /// ms applied, picking seconds gives 1 and shows apply, and picking milliseconds again
        /// restores 500 and hides it.
        /// </summary>
        public string SelectedSampleRateTimeFrame
        {
            get => _selectedSampleRateTimeFrame;
            set
            {
                SetPropertyValue(ref _selectedSampleRateTimeFrame, value, true);
                if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]))
                {
                    MinimumSampleRate = 20;
                    MaximumSampleRate = 999;
                    _minMax = string.Format(System.Windows.Application.Current.Resources["MILISECMINMAX"].ToString(), MinimumSampleRate, MaximumSampleRate);
                    if (_monitoringSettings.SampleRateTimeFrame == _selectedSampleRateTimeFrame)
                    {
                        SelectedSampleRate = _monitoringSettings.SampleRate;
                    }
                    else
                    {
                        SelectedSampleRate = "20";
                    }

                }
                else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]))
                {
                    MinimumSampleRate = 1;
                    MaximumSampleRate = 59;
                    _minMax = string.Format(System.Windows.Application.Current.Resources["SECMINMAX"].ToString(), MinimumSampleRate, MaximumSampleRate);
                    if (_monitoringSettings.SampleRateTimeFrame == _selectedSampleRateTimeFrame)
                    {
                        SelectedSampleRate = _monitoringSettings.SampleRate;
                    }
                    else
                    {
                        SelectedSampleRate = "1";
                    }
                }
                else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]))
                {
                    MinimumSampleRate = 1;
                    MaximumSampleRate = 59;
                    _minMax = string.Format(System.Windows.Application.Current.Resources["MINUMINMAX"].ToString(), MinimumSampleRate, MaximumSampleRate);
                    if (_monitoringSettings.SampleRateTimeFrame == _selectedSampleRateTimeFrame)
                    {
                        SelectedSampleRate = _monitoringSettings.SampleRate;
                    }
                    else
                    {
                        SelectedSampleRate = "1";
                    }
                }
                else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]))
                {
                    MinimumSampleRate = 0;
                    MaximumSampleRate = 0;
                    _minMax = "";
                    SelectedSampleRate = "0";
                }
                else
                {
                    // Hours and any unrecognized text, including null, land here.
                    MinimumSampleRate = 1;
                    MaximumSampleRate = 1;
                    _minMax = string.Format(System.Windows.Application.Current.Resources["HRSMINMAX"].ToString(), MinimumSampleRate, MaximumSampleRate);
                    if (_monitoringSettings.SampleRateTimeFrame == _selectedSampleRateTimeFrame)
                    {
                        SelectedSampleRate = _monitoringSettings.SampleRate;
                    }
                    else
                    {
                        SelectedSampleRate = "1";
                    }
                }
                // The apply and cancel controls appear only while the selected unit differs from
                // the applied one; a null unit keeps them hidden.
                if (_selectedSampleRateTimeFrame != null && _monitoringSettings.SampleRateTimeFrame != _selectedSampleRateTimeFrame)
                {
                    SampleRateApplyGridVisibility = Visibility.Visible;
                }
                else
                {
                    SampleRateApplyGridVisibility = Visibility.Collapsed;
                }
                // _minMax was written directly above, so MinMax is raised here.
                NotifyPropertyChanged("MinMax");
            }
        }


        public string MinMax
        {
            get { return _minMax; }
            set
            {
                SetPropertyValue(ref _minMax, value, true);
            }
        }
        public int SampleRate
        {
            get => _sampleRate;
            set
            {
                SetPropertyValue(ref _sampleRate, value, true);
            }
        }

        public bool ComboBoxEnabled
        {
            get => _comboBoxEnabled;
            set
            {
                SetPropertyValue(ref _comboBoxEnabled, value, true);
            }
        }

        public bool IsEditGroup
        {
            get => _isEditGroup;
            set
            {
                SetPropertyValue(ref _isEditGroup, value, true);
            }
        }

        public int MaximumSampleRate
        {
            get => _maximumSampleRate;
            set
            {
                SetPropertyValue(ref _maximumSampleRate, value, true);
            }
        }

        public int MinimumSampleRate
        {
            get => _minimumSampleRate;
            set
            {
                SetPropertyValue(ref _minimumSampleRate, value, true);
            }
        }

        public bool IsSamplingRateEnabled
        {
            get => _isSamplingRateEnabled;
            set
            {
                SetPropertyValue(ref _isSamplingRateEnabled, value, true);
            }
        }

        public bool IsImageConnected
        {
            get => _isImageConnected;
            set
            {
                SetPropertyValue(ref _isImageConnected, value, true);
            }
        }

        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                SetPropertyValue(ref _isRecording, value, true);
            }
        }

        public bool IsCreateGroup
        {
            get => _isCreateGroup;
            set
            {
                SetPropertyValue(ref _isCreateGroup, value, true);
            }
        }
        /// <summary>
        /// Each change of the left filter rebuilds the left list.
        /// </summary>
        public string TextToFilter
        {
            get => _textToFilter;
            set
            {
                SetPropertyValue(ref _textToFilter, value, true);
                FilterItems();
            }
        }
        /// <summary>
        /// Each change of the right filter rebuilds the right list, which happens only in edit
        /// mode.
        /// </summary>
        public string TextToFilterRightGrid
        {
            get => _textToFilterRightGrid;
            set
            {
                SetPropertyValue(ref _textToFilterRightGrid, value, true);
                FilterRightGridItems();
            }
        }
        /// <summary>
        /// Selecting a group rebuilds the left list from that group. The monitoring list is
        /// subtracted in normal mode and the right list in edit or create mode. The setter then
        /// clears the select-all state and runs FilterItems for the text filter. The name must be a
        /// key of ParameterGroupMap whenever the map is not empty; a null name changes nothing
        /// else.
        /// </summary>
        public string SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                SetPropertyValue(ref _selectedGroup, value, true);

                if (_selectedGroup != null)
                {
                    TryInvokeActiveDispatcher(() =>
                    {
                        // The indexer throws if _selectedGroup is not a key while the map has
                        // entries.
                        AvailableParameters.Clear();
                        if (ParameterGroupMap.Count() > 0)
                            foreach (DMLParameterViewModel param in ParameterGroupMap[_selectedGroup])
                            {
                                _availableParameters.Add(param);
                            }
                        // In normal mode, monitored parameters stay off the left list.
                        if (MonitoringParameters.Count > 0 && _isCreateGroup != true && _isEditGroup != true)
                        {
                            foreach (DMLParameterViewModel param in MonitoringParameters)
                            {
                                AvailableParameters.Remove(param);
                            }
                        }

                        if (_isEditGroup == true || _isCreateGroup)
                        {
                            foreach (DMLParameterViewModel param in SelectedGroupItems)
                            {
                                _availableParameters.Remove(param);
                            }
                        }

                    });
                    // Deselects every left item, so a selection from the previous group does not
                    // carry over.
                    IsAllSelected = false;
                    FilterItems();

                    NotifyPropertyChanged("AvailableParameters");
                }
            }
        }

        /// <summary>
        /// TextLimit turns true at 50 characters: a 49-character name leaves it false, and a
        /// 50-character one sets it.
        /// </summary>
        public string NewGroupName
        {
            get => _newGroupName;
            set
            {
                SetPropertyValue(ref _newGroupName, value, true);
                if (!string.IsNullOrEmpty(NewGroupName) && NewGroupName.Length >= 50)
                {
                    TextLimit = true;
                }
                else
                {
                    TextLimit = false;
                }
                NotifyPropertyChanged(nameof(TextLimit));
            }
        }
        public bool _textLimit;

        public bool TextLimit
        {
            get => _textLimit;
            set
            {
                SetPropertyValue(ref _textLimit, value, true);
            }
        }

        private bool _isAllSelected;
        /// <summary>
        /// Checking or unchecking the header box sets IsSelected on every left item. The handler is
        /// detached around each change, so these bulk updates do not run Parameter_PropertyChanged.
        /// Detaching before attaching leaves each item subscribed once, however often the box is
        /// toggled.
        /// </summary>
        public bool IsAllSelected
        {
            get
            {
                return _isAllSelected;
            }
            set
            {
                _isAllSelected = value;
                if (_isAllSelected)
                {
                    foreach (DMLParameterViewModel parameter in AvailableParameters)
                    {
                        parameter.PropertyChanged -= Parameter_PropertyChanged;
                        parameter.IsSelected = true;
                        parameter.PropertyChanged += Parameter_PropertyChanged;
                    }
                }
                else
                {
                    foreach (DMLParameterViewModel parameter in AvailableParameters)
                    {
                        parameter.PropertyChanged -= Parameter_PropertyChanged;
                        parameter.IsSelected = false;
                        parameter.PropertyChanged += Parameter_PropertyChanged;
                    }
                }
                NotifyPropertyChanged("IsAllSelected");
            }
        }

        /// <summary>
        /// Together with MoveRight and RemoveFromGroup, this flag decides whether monitor moves
        /// reach the DML service; RefreshData resets it.
        /// </summary>
        public bool IsPlayStop
        {
            get => _isPlayStop;
            set
            {
                SetPropertyValue(ref _isPlayStop, value, true);
            }
        }

        #endregion

        #region Visibility
        /// <summary>
        /// Pane layout: normal mode shows the data grid; edit mode shows the edit pane and the
        /// add-to-group button and hides the monitor button; create mode shows the create pane.
        /// CreateGroup, Execute_EditGroup, CancelGroup and Execute_DeleteGroup switch between these
        /// layouts.
        /// </summary>
        public Visibility DMLDataGridVisibility
        {
            get => dmlDataGridVisibility;
            set
            {
                SetPropertyValue(ref dmlDataGridVisibility, value, true);
            }
        }
        public Visibility EditGroupVisibility
        {
            get => editGroupVisibility;
            set
            {
                SetPropertyValue(ref editGroupVisibility, value, true);
            }
        }
        public Visibility CreateGroupVisibility
        {
            get => createGroupVisibility;
            set
            {
                SetPropertyValue(ref createGroupVisibility, value, true);
            }
        }

        public Visibility MonitorBtnVisibility
        {
            get => monitorBtnVisibility;
            set
            {
                SetPropertyValue(ref monitorBtnVisibility, value, true);
            }
        }

        public Visibility AddToGroupBtnVisibility
        {
            get => addToGroupBtnVisibility;
            set
            {
                SetPropertyValue(ref addToGroupBtnVisibility, value, true);
            }
        }

        public Visibility GroupBtnGridVisibility
        {
            get => groupBtnGridVisibility;
            set
            {
                SetPropertyValue(ref groupBtnGridVisibility, value, true);
            }
        }

        public Visibility EditGroupBtnVisibility
        {
            get => editGroupBtnVisibility;
            set
            {
                SetPropertyValue(ref editGroupBtnVisibility, value, true);
            }
        }


        /// <summary>
        /// Shown while the selected rate or unit differs from the applied one. The step buttons
        /// show it, and apply or cancel hide it.
        /// </summary>
        public Visibility SampleRateApplyGridVisibility
        {
            get => sampleRateApplyGridVisibility;
            set
            {
                SetPropertyValue(ref sampleRateApplyGridVisibility, value, true);
            }
        }
        #endregion

        #region NumericButtonValidation
        /// <summary>
        /// Lowers the rate by one and shows the apply controls; text that is not a 16-bit integer
        /// is left alone. The lower bound is enforced by the CanExecute method.
        /// </summary>
        private void Execute_NumericDecreaseButtonCommand(object obj)
        {
            string functionName = "Execute_NumericDecreaseButtonCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            // Parsing uses Int16, so "40000" does not parse and nothing changes.
            if (Int16.TryParse(SelectedSampleRate, out Int16 sampleRate))
            {
                SelectedSampleRate = (sampleRate - 1).ToString();

                SampleRateApplyGridVisibility = Visibility.Visible;

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// Besides enabling the button, this clamps the text: at or below the unit's minimum, the
        /// rate is set to that minimum and the button is disabled. For example, milliseconds with
        /// "15" becomes "20". Real time disables the button whenever the text parses. Text that
        /// does not parse enables it, and an exception is logged and enables it too.
        /// </summary>
        private bool CanExecute_NumericDecreaseButtonCommand(object obj)
        {
            try
            {
                if (Int16.TryParse(SelectedSampleRate, out Int16 sampleRate))
                {
                    if (sampleRate <= MinimumSampleRate)
                    {
                        SelectedSampleRate = MinimumSampleRate.ToString();
                        return false;
                    }

                    // These per-unit floors repeat the MinimumSampleRate values as fixed numbers.
                    if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]))
                    {
                        if (sampleRate <= 20)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]))
                    {
                        if (sampleRate <= 1)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]))
                    {
                        if (sampleRate <= 1)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_HOURS"]))
                    {
                        if (sampleRate <= 1)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ",_className, "CanExecute_NumericDecreaseButtonCommand", null, null, ex));
            }
            return true;
        }

        /// <summary>
        /// Mirror of the decrease check: at or above the maximum, the rate is clamped to it and the
        /// button is disabled. For example, seconds with "75" becomes "59", and hours cannot go
        /// above 1.
        /// </summary>
        private bool CanExecute_NumericIncreaseButtonCommand(object obj)
        {
            try
            {
                if (Int16.TryParse(SelectedSampleRate, out Int16 sampleRate))
                {
                    if (sampleRate >= MaximumSampleRate)
                    {
                        SelectedSampleRate = MaximumSampleRate.ToString();
                        return false;
                    }

                    if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]))
                    {
                        if (sampleRate >= 999)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]))
                    {
                        if (sampleRate >= 59)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]))
                    {
                        if (sampleRate >= 59)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_HOURS"]))
                    {
                        if (sampleRate >= 1)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ",_className, "CanExecute_NumericIncreaseButtonCommand", null, null, ex));
            }
            return true;
        }

        /// <summary>
        /// Raises the rate by one and shows the apply controls; the upper bound is enforced by the
        /// CanExecute method.
        /// </summary>
        private void Execute_NumericIncreaseButtonCommand(object obj)
        {
            string functionName = "Execute_NumericIncreaseButtonCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }
            if (Int16.TryParse(SelectedSampleRate, out Int16 sampleRate))
            {
                SelectedSampleRate = (sampleRate + 1).ToString();

                SampleRateApplyGridVisibility = Visibility.Visible;

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }
        #endregion

        #region CancelSampleRateCommand

        private bool CanExecute_CancelSampleRateCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Restores the applied unit. The unit setter then restores the applied rate and, since the
        /// selected and applied units match, hides the apply controls.
        /// </summary>
        private void Execute_CancelSampleRateCommand(object obj)
        {
            string functionName = "Execute_CancelSampleRateCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            SelectedSampleRateTimeFrame = _monitoringSettings.SampleRateTimeFrame;
            SampleRateApplyGridVisibility = Visibility.Collapsed;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));

        }
        #endregion

        #region ApplySampleRateCommand


        /// <summary>
        /// Apply needs text that parses as a non-negative integer: "-5" and "abc" are rejected, and
        /// "0" is allowed.
        /// </summary>
        private bool CanExecute_ApplySampleRateCommand(object obj)
        {
            if (string.IsNullOrEmpty(SelectedSampleRate) || !int.TryParse(SelectedSampleRate, out int sampleRate) || (sampleRate < 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the rate and unit after a range check. For example, milliseconds with "10" is
        /// below 20, so only a SAMPLENOTINLIMIT message appears and nothing is stored.
        /// </summary>
        private void Execute_ApplySampleRateCommand(object obj)
        {
            string functionName = "Execute_ApplySampleRateCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            ZenvivanDialogService dialogService = new ZenvivanDialogService();

            // int.Parse relies on CanExecute having accepted the text as an integer.
            if (int.Parse(SelectedSampleRate) < MinimumSampleRate || int.Parse(SelectedSampleRate) > MaximumSampleRate)
            {
                InformationDialogViewModel infoDialog = new InformationDialogViewModel("")
                {
                    DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString(),
                    Message = System.Windows.Application.Current.Resources["SAMPLENOTINLIMIT"].ToString()
                };
                dialogService.CreateDialog(infoDialog).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
                return;
            }

            // Both values are stored as text, and the rate is read back so the box shows exactly
            // what was stored.
            _monitoringSettings.SampleRate = SelectedSampleRate;
            _monitoringSettings.SampleRateTimeFrame = _selectedSampleRateTimeFrame;
            SelectedSampleRate = _monitoringSettings.SampleRate;
            SampleRateApplyGridVisibility = Visibility.Collapsed;

            InformationDialogViewModel infoDialog1 = new InformationDialogViewModel("")
            {
                DialogTitle = System.Windows.Application.Current.Resources["SYSTEMMESSAGE"].ToString()
            };
            // For real time the message names the unit; otherwise it shows the stored number.
            if (_selectedSampleRateTimeFrame == System.Convert.ToString(System.Windows.Application.Current.Resources["REAL_TIME"]))
            {
                infoDialog1.Message = System.Windows.Application.Current.Resources["SAMPLERATEAPPLIED"].ToString() + " " + _selectedSampleRateTimeFrame;
            }
            else
            {
                infoDialog1.Message = System.Windows.Application.Current.Resources["SAMPLERATEAPPLIED"].ToString() + " " + _monitoringSettings.SampleRate;
            }

            dialogService.CreateDialog(infoDialog1).ShowDialog();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        #endregion

        /// <summary>
        /// When a left item is unchecked while select-all is on, select-all is turned off, which
        /// unchecks every left item. UpdateIsAllSelected then rechecks all but that one. For
        /// example, with A, B, C checked, unchecking B leaves A and C checked.
        /// </summary>
        private void Parameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string functionName = "Parameter_PropertyChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = "sender", Value=sender,Type="object" },
                                                                   {new Argument { Name="e",Value=e,Type="PropertyChangedEventArgs"} } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ",_className, functionName, arguments));
            }

            if (e.PropertyName == "IsSelected")
            {
                DMLParameterViewModel objDMLParameterViewModel = sender as DMLParameterViewModel;
                // Only unchecking matters; checking items never turns select-all on.
                if (!objDMLParameterViewModel.IsSelected)
                {
                    if (IsAllSelected == true)
                    {
                        IsAllSelected = false;
                        UpdateIsAllSelected(objDMLParameterViewModel);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ",_className, functionName));
        }

        /// <summary>
        /// Rechecks every left item except the given one. Setting items true does not re-enter the
        /// unchecking branch above, and setting the given item false finds select-all already off,
        /// so the calls do not recurse.
        /// </summary>
        private void UpdateIsAllSelected(DMLParameterViewModel parameter)
        {
            foreach (DMLParameterViewModel item in AvailableParameters)
            {
                if (item != parameter)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }
    }
}
