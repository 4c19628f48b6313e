/*
 * Drives a data-monitor screen: grid, tile and graph views, live monitoring through the grid view
 * model's DML service, recording, and playback of recorded files. To record, RecordData opens two
 * temporary writers with placeholder headers, DMLService_ReadCompleted enqueues one sample per
 * parameter into _recordedValues, and WriteRecordedValuesAsync drains the queues on a background
 * task. WriteValuesToFile waits for that writer before it prepends the finished headers. For
 * playback, a .rec file, or a .csv first converted to one, is loaded into recordedItems, and
 * PlaybackLoop turns the elapsed time into a row index. Most members need _dMLGridViewVM, which
 * OnIsSelectedChanged sets.
 */
using Applications.Core;
using EvsaNia.Common;
using Applications.Core.Presentation.Behaviors;
using EvsaNia.Views.Torlalor.DML;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNia.Views;
using Common;
using Common.Models;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.IO;
using ConnectionStatus = EvsaNia.ViewModels.ConnectionStatus;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Microsoft.Win32;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Relies on SystemFeatureViewModel for SetPropertyValue, TryInvokeActiveDispatcher and the
    /// OnIsSelectedChanged hook. That hook is where the shared DMLGridViewModel is first captured,
    /// and nearly every command below dereferences it.
    /// </summary>
    public class DataMonitorLoggingViewModel : SystemFeatureViewModel
    {
        private const string _className = nameof(DataMonitorLoggingViewModel);
        /// <summary>
        /// Cap on the points kept in each graph series. AddObservableValue adds one point per timer
        /// tick, and when the count passes 1000 it drops the oldest point, so a series holds at
        /// most 1000 values.
        /// </summary>
        private const int maxDataPoints = 1000;
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Starts unsignaled. Execute_Record resets it before each recording's writer starts, and
        /// the writer's finally block sets it. WriteValuesToFile waits on it, so the temporary
        /// files are read only after the writer has released them.
        /// </summary>
        private readonly ManualResetEvent _recordEmptyManualResetEvent = new ManualResetEvent(false);
        private readonly DMLGridView _dmlGridView;
        private readonly DMLTileView _dmlTileView;
        /// <summary>
        /// Not readonly because Execute_TiledView replaces it with a new dashboard each time.
        /// Execute_Stop and MonitorParameterUpdate compare ContentToDisplay against this reference,
        /// so they always see the current instance.
        /// </summary>
        private DMLGraphDashboard _dMLGraphDashboard;
        /// <summary>
        /// Null until OnIsSelectedChanged first gets a DMLGridViewModel from the service locator.
        /// Commands, timer ticks and the IsPauseRecordData setter all dereference it without a null
        /// check.
        /// </summary>
        private DMLGridViewModel _dMLGridViewVM;
        private object _contentToDisplay;
        private bool _isRecording;
        private bool _isExpanded = true;
        /// <summary>
        /// Both placeholders are written as whole header lines by RecordData.
        /// UpdateTotalLogTimeAndDestinationPathInHeader swaps them for real values at save time,
        /// once the log duration and the user's folder are known.
        /// </summary>
        private string _defaultDestinationFilePathPlaceHolder = "DESTINATION_FILE_PATH";
        private string _defaultTotalTimeLinePlaceHolder = "TOTAL_LOG_TIME";
        /// <summary>
        /// One queue per monitored parameter, keyed by parameter Name. Each tuple holds the display
        /// value, the numerical value, DateTime ticks, a dd-MMM-yy date and an HH:mm:ss.fff time.
        /// DMLService_ReadCompleted fills the queues and WriteRecordedValuesAsync empties them on
        /// another thread. LogActiveParametersForRecording creates the keys before the writer
        /// starts.
        /// </summary>
        private Dictionary<string, ConcurrentQueue<(string Value, string NumericalValue, string EpochTime, string Date, string Time)>> _recordedValues
            = new Dictionary<string, ConcurrentQueue<(string Value, string NumericalValue, string EpochTime, string Date, string Time)>>();

        // Exposing paginationviewmodel as Readonly Variable for Dependancy Injection (for using same instance of Page Viewmodel Object)
        public PaginationViewModel Pagination { get; } = PaginationViewModel.Instance;

        /// <summary>
        /// Playback data keyed by the parameter description cut from a file's column header. Each
        /// entry collects, in row order, the display values, raw values and timestamp ticks.
        /// UpdateMonitoringParametersUI reads the display value at the current seek index.
        /// </summary>
        private Dictionary<string, LiveDataReading> recordedItems = new Dictionary<string, LiveDataReading>();

        // Re-used commonly used variables
        public StreamWriter _streamWriterRecFile;
        /// <summary>
        /// Together with the rec writer above it, these are the two temporary .txt files of a
        /// recording. RecordData creates them, WriteRecordedValuesAsync writes and closes them, and
        /// WriteValuesToFile copies them into the user's files and deletes them.
        /// </summary>
        public StreamWriter _streamWriterExternalCSVFile;

        // Recording Variables:
        private StringBuilder _stringBuilderRecFileHeader;
        /// <summary>
        /// Both headers stay in memory during recording instead of going into the temporary files.
        /// The total log time and destination folder are only known after Stop, and
        /// WriteValuesToFile writes the patched header ahead of the copied data.
        /// </summary>
        private StringBuilder _stringBuilderExternalCSVHeader;
        private bool _isFileFlushCompleted;
        /// <summary>
        /// Set true just before the writer task starts, and the writer loop runs while it stays
        /// true. The loop clears it itself once a queue is empty and the grid view model no longer
        /// reports recording.
        /// </summary>
        private bool _keepWriterThreadAlive;
        /// <summary>
        /// Full path of the temporary .rec data file inside _saveFolder. WriteValuesToFile copies
        /// it into a .rec of the name the user chooses, in this same folder, then deletes it.
        /// </summary>
        private string _pathToRecordedFileIncludingName;
        /// <summary>
        /// Taken from GlobalData.SaveFolder in RecordData. CreateRecFromCsv also writes it as the
        /// destination path of a converted file, so before any recording in this session that line
        /// has an empty value.
        /// </summary>
        private string _saveFolder;
        /// <summary>
        /// Has the form "DML &lt;year&gt;-&lt;month&gt;-&lt;day&gt;
        /// &lt;hour&gt;-&lt;minute&gt;-&lt;second&gt;.txt". The save dialog in WriteValuesToFile
        /// proposes the same name with .csv.
        /// </summary>
        private string _newFileName;

        // ExternalCSV Recording Variables:
        private string _pathToRecordedEngineeringFileIncludingName;
        /// <summary>
        /// The engineering copy uses the same file name as the rec copy, but in
        /// GlobalData.SaveFolderEngineering. Its data rows hold date, time and numerical values
        /// only.
        /// </summary>
        private string _saveFolderEngineering;
        private string _newEngineeringFileName;

        // Playback Variables:
        public IDMLService _dMLService;
        /// <summary>
        /// Its ticks run MonitorParameterUpdate, which feeds the graph series. The interval is the
        /// sample rate during live monitoring and the per-row delay during playback.
        /// </summary>
        public DispatcherTimer _timer;
        private DispatcherTimer _timerUpdateRecordedValues;
        /// <summary>
        /// Created signaled, so playback runs freely. Execute_Pause resets it and PlaybackLoop then
        /// blocks in Wait. Resume, stop and a new playback set it again.
        /// </summary>
        private ManualResetEventSlim _playbackManualResetEvent = new ManualResetEventSlim(true);
        /// <summary>
        /// True while a file is playing. It disables Play, Pause and Open through their CanExecute
        /// checks, and it keeps PlaybackLoop running even after its token is cancelled, so stopping
        /// code clears it before cancelling.
        /// </summary>
        private bool playingRecording = false;
        private bool _isPauseRecordData = false;
        private int resumeLoopCount = 0;
        /// <summary>
        /// Filled on a background task in Execute_Open from DmlService.GetAvailableParameters.
        /// ReadCoreIIRecordedValues matches every column of a played file against these parameters.
        /// </summary>
        public IParameterGroup _parameterGroup;
        /// <summary>
        /// The progress dialog context of the latest Execute_PlayStop. Setting its Result to OK
        /// closes the dialog. During recording the first completed read closes it, and otherwise
        /// the task's finally block or Execute_Stop does.
        /// </summary>
        ZenvivanDialogContextViewModel _RecordCycleDialogContxt;
        public string _selectedSyStem;

        /// <summary>
        /// The getter declares a local of the same name and never reads the backing field. Reads
        /// always return the connected system's title, or empty when nothing is connected. A value
        /// set from a file's SMN line only raises the change notification.
        /// </summary>
        public string SelectedSyStem
        {
            get
            {
                string _selectedSyStem = string.Empty;
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    _selectedSyStem = _connectionViewModel.ConnectedItem.System.Title;
                }
                return _selectedSyStem;
            }
            set { SetPropertyValue(ref _selectedSyStem , value, true, nameof(SelectedSyStem)); }
        }

        private EventHandler _timerUpdateRecordedValues_Tick;
        /// <summary>
        /// -1 means no recorded row is shown yet. Playback resets it so that index 0 differs from
        /// it and is drawn on the first pass of PlaybackLoop.
        /// </summary>
        private int _currentSeekIndex = -1;
        /// <summary>
        /// The largest value count of any recorded parameter. PlaybackLoop stops drawing once the
        /// elapsed-time index reaches it.
        /// </summary>
        private int maxDataCount;
        /// <summary>
        /// Milliseconds between recorded rows, computed in UpdateMonitoringParameterValues. It
        /// converts elapsed play time into a row index.
        /// </summary>
        private uint timeDelay;

        /// <summary>
        /// Ticks once per second during playback to advance the elapsed time and the progress bar.
        /// It stops itself when the target duration is reached.
        /// </summary>
        public DispatcherTimer _recordingTimer;

        private bool _isSerialNumberApplicable;
        /// <summary>
        /// Set in OnIsSelectedChanged from whether the connected controller's identifiers contain a
        /// "SerialNumber" key, and cleared on disconnect.
        /// </summary>
        public bool IsSerialNumberApplicable
        {
            get { return _isSerialNumberApplicable; }
            set { SetPropertyValue(ref _isSerialNumberApplicable, value, true, nameof(IsSerialNumberApplicable)); }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            private set { SetPropertyValue(ref _serialNumber, value, true, nameof(SerialNumber)); }
        }
        /// <summary>
        /// Replaced each time playback starts, after the previous source has been cancelled, so
        /// only one PlaybackLoop keeps running.
        /// </summary>
        private CancellationTokenSource _playbackCancellationToken;

        private Visibility gridViewButtonVisibility;
        private Visibility recordButtonVisibility;
        private Visibility tileButtonVisibility;
        private Visibility graphButtonVisibility;
        private Visibility playstopButtonVisibility;
        private Visibility openButtonVisibility;
        private Visibility stopButtonVisibility;
        private Visibility pauseButtonVisibility;
        private bool _isGridViewSelected;
        private bool isTileViewSelected;
        private bool isGraphViewSelected;
        private bool isPlayStop;
        /// <summary>
        /// The setter copies the value to the grid view model, so assigning it before
        /// _dMLGridViewVM exists throws. The one-second tick stops advancing while it is true.
        /// </summary>
        public bool IsPauseRecordData
        {
            get { return _isPauseRecordData; }
            set { SetPropertyValue(ref _isPauseRecordData, value, true, nameof(IsPauseRecordData));
                _dMLGridViewVM.IsPauseRecordData = _isPauseRecordData;
            }
        }

        /// <summary>
        /// Wired in the constructor. GraphViewClicked is bound to Execute_TiledView, which shows
        /// the graph dashboard, not the tile view.
        /// </summary>
        public ICommand TileViewClicked { get; private set; }
        public ICommand GridViewClicked { get; private set; }
        public ICommand RecordClicked { get; private set; }
        public ICommand GraphViewClicked { get; private set; }
        public ICommand PlayStopClicked { get; private set; }
        public ICommand OpenClicked { get; private set; }
        public ICommand StopClicked { get; private set; }
        public ICommand PauseClicked { get; private set; }
        /// <summary>
        /// The three view methods set all three selection flags together, so exactly one view reads
        /// as selected after any of them runs.
        /// </summary>
        public bool IsGridViewSelected
        {
            get { return _isGridViewSelected; }
            set { SetPropertyValue(ref _isGridViewSelected, value, true, nameof(IsGridViewSelected)); }
        }
        public bool IsTileViewSelected
        {
            get { return isTileViewSelected; }
            set { SetPropertyValue(ref isTileViewSelected, value, true, nameof(IsTileViewSelected)); }
        }
        public bool IsGraphViewSelected
        {
            get { return isGraphViewSelected; }
            set { SetPropertyValue(ref isGraphViewSelected, value, true, nameof(IsGraphViewSelected)); }
        }
        public bool IsPlayStop
        {
            get { return isPlayStop; }
            set { SetPropertyValue(ref isPlayStop, value, true, nameof(IsPlayStop)); }
        }
        public Visibility GridViewButtonVisibility
        {
            get { return gridViewButtonVisibility; }
            set { SetPropertyValue(ref gridViewButtonVisibility, value, true, nameof(GridViewButtonVisibility)); }
        }

        public Visibility RecordButtonVisibility
        {
            get { return recordButtonVisibility; }
            set { SetPropertyValue(ref recordButtonVisibility, value, true, nameof(RecordButtonVisibility)); }
        }
        public Visibility PauseButtonVisibility
        {
            get { return pauseButtonVisibility; }
            set { SetPropertyValue(ref pauseButtonVisibility, value, true, nameof(PauseButtonVisibility)); }
        }

        public Visibility TileButtonVisibility
        {
            get { return tileButtonVisibility; }
            set { SetPropertyValue(ref tileButtonVisibility, value, true, nameof(TileButtonVisibility)); }
        }

        public Visibility GraphButtonVisibility
        {
            get { return graphButtonVisibility; }
            set { SetPropertyValue(ref graphButtonVisibility, value, true, nameof(GraphButtonVisibility)); }
        }
        public Visibility PlaystopButtonVisibility
        {
            get { return playstopButtonVisibility; }
            set { SetPropertyValue(ref playstopButtonVisibility, value, true, nameof(PlaystopButtonVisibility)); }
        }
        public Visibility OpenButtonVisibility
        {
            get { return openButtonVisibility; }
            set { SetPropertyValue(ref openButtonVisibility, value, true, nameof(OpenButtonVisibility)); }
        }
        public Visibility StopButtonVisibility
        {
            get { return stopButtonVisibility; }
            set { SetPropertyValue(ref stopButtonVisibility, value, true, nameof(StopButtonVisibility)); }
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetPropertyValue(ref _isExpanded, value, true, nameof(IsExpanded)); }
        }

        /// <summary>
        /// Holds one of the three view instances. Stop and graph updates test it by reference
        /// against _dMLGraphDashboard to tell whether the graph view is showing.
        /// </summary>
        public object ContentToDisplay
        {
            get { return _contentToDisplay; }
            set 
            {
                SetPropertyValue(ref _contentToDisplay, value, true, nameof(ContentToDisplay));
                
            }
        }

        public bool IsRecording
        {
            get { return _isRecording; }
            set { SetPropertyValue(ref _isRecording, value, true, nameof(IsRecording)); }
        }

        // Constructor
        public DataMonitorLoggingViewModel()
        {
            const string _functionName = nameof(DataMonitorLoggingViewModel);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);

            // When no IConnectionViewModel is registered, _connectionViewModel stays null, no
            // connection changes are seen, and the Open and Record commands stay disabled.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
            }

            // Setup Commands
            TileViewClicked = new RelayCommand(Execute_TileView, CanExecute_TileView);
            GridViewClicked = new RelayCommand(Execute_GridView, CanExecute_GridView);
            RecordClicked = new RelayCommand(Execute_Record, CanExecute_Record);
            // The graph button is bound to the TiledView pair of methods, which show the graph
            // dashboard.
            GraphViewClicked = new RelayCommand(Execute_TiledView, CanExecute_TiledView);
            PlayStopClicked = new RelayCommand(Execute_PlayStop, CanExecute_PlayStop);
            OpenClicked = new RelayCommand(Execute_Open, CanExecute_Open);
            StopClicked = new RelayCommand(Execute_Stop, CanExecute_Stop);
            PauseClicked = new RelayCommand(Execute_Pause, CanExecute_Pause);
            // The grid and tile views are built once and reused. The graph dashboard built here is
            // replaced whenever the graph view is chosen.
            _dmlGridView = new DMLGridView();
            _dmlTileView = new DMLTileView();
            _dMLGraphDashboard = new DMLGraphDashboard();
            // Initialize ContentToDisplay
            ContentToDisplay = _dmlGridView;
            // Sets the field directly, so no change notification is raised for the initial
            // selection.
            _isGridViewSelected = true;
            // Stop and Pause stay hidden until monitoring, recording or playback starts.
            StopButtonVisibility = Visibility.Collapsed;
            PauseButtonVisibility = Visibility.Collapsed;

            _stringBuilderRecFileHeader = new StringBuilder();
            _stringBuilderExternalCSVHeader = new StringBuilder();

            // Created without an interval. Monitoring or playback sets one before starting it.
            _timer = new DispatcherTimer();
            _timer.Tick += MonitorParameterUpdate;

            _timerUpdateRecordedValues = new DispatcherTimer();
            // Initialize Timer
            _recordingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // With a one-second interval, each tick adds exactly one second of play time.
            _recordingTimer.Tick += OnRecordingPlayTimerTick;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Advances playback time by one second per tick and mirrors it into the progress bar in
        /// whole seconds. With a 00:00:05 target, ticks one to five raise progress to 5 and the
        /// sixth tick stops playback. A zero target, from a missing or unreadable "Total Log Time"
        /// line, stops playback on the first tick.
        /// </summary>
        private void OnRecordingPlayTimerTick(object sender, EventArgs e)
        {
            if (_dMLGridViewVM.CurrentTimeSpan >= _dMLGridViewVM.TargetTimeSpan)
            {
                _recordingTimer.Stop();
                Application.Current.Dispatcher.Invoke(StopPlayback);
                return;
            }
            if (!IsPauseRecordData)
            {
                _dMLGridViewVM.CurrentTimeSpan += TimeSpan.FromSeconds(1);
                _dMLGridViewVM.ProgressValue = (int)_dMLGridViewVM.CurrentTimeSpan.TotalSeconds;
            }
        }

        /// <summary>
        /// Pause is offered only while a file is playing.
        /// </summary>
        private bool CanExecute_Pause(object obj)
        {
            return playingRecording;
        }

        /// <summary>
        /// Pauses playback: the elapsed time stops, the loop blocks, and Play and Open become
        /// enabled again because playingRecording is cleared. Resuming is handled by
        /// Execute_PlayStop's IsPauseRecordData branch, which restarts the timers and sets the
        /// event.
        /// </summary>
        private void Execute_Pause(object obj)
        {
            const string _functionName = nameof(Execute_Pause);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(obj), Value = obj, Type = "object" } }), LogLevel.Verbose);

            // Assumes a connected system. It reads ConnectedItem without a null check.
            SelectedSyStem = _connectionViewModel.ConnectedItem.System.Title;
            
            PlaystopButtonVisibility = Visibility.Visible;
            TileButtonVisibility = Visibility.Visible;
            GraphButtonVisibility = Visibility.Visible;
            RecordButtonVisibility = Visibility.Collapsed;
            IsPauseRecordData = true;
            resumeLoopCount = 0;
            playingRecording = false;

            foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
            {
                if (!parameter.IsMonitoring)
                {
                    parameter.IsMonitoring = false;
                }
            }

            _timer.Stop();
            _recordingTimer.Stop();
            // PlaybackLoop blocks at its next Wait until this event is set again by resume, stop
            // or a new playback.
            _playbackManualResetEvent.Reset();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Subscribed by Execute_PlayStop for live monitoring. It keeps the service's read list in
        /// step with parameters added to or removed from the monitoring list while monitoring runs.
        /// Only Add and Remove are handled, so a Clear, which raises Reset, sends nothing to the
        /// service.
        /// </summary>
        private void MonitoringParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            const string _functionName = nameof(MonitoringParameters_CollectionChanged);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>()
            {
                new Argument { Name = nameof(sender), Value = sender, Type = "object" },
                new Argument { Name = nameof(e), Value = e, Type = nameof(NotifyCollectionChangedEventArgs) }
            }), LogLevel.Verbose);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The visible Stop button serves as the sign that monitoring is running. Edits
                    // made while idle are left for the next StartMonitoring call.
                    if (StopButtonVisibility == Visibility.Visible)// if the timer is running
                    {
                        foreach (var item in e.NewItems)
                        {
                            // Items that are not DMLParameterViewModel instances are skipped.
                            DMLParameterViewModel parameter = item as DMLParameterViewModel;
                            if (parameter != null)
                            {
                                _dMLGridViewVM.DmlService.AddParameter(parameter.PID);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (StopButtonVisibility == Visibility.Visible)// if the timer is running
                    {
                        foreach (var item in e.OldItems)
                        {
                            // Removal events carry the parameters in OldItems, so the PID comes
                            // from there.
                            DMLParameterViewModel parameter = item as DMLParameterViewModel;//since we are removing we need the older item name 
                            if (parameter != null) 
                            {
                                _dMLGridViewVM.DmlService.RemoveParameter(parameter.PID);
                            }
                        }
                    }
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Calls the base first. It then works out serial-number support on the active dispatcher
        /// and obtains the DMLGridViewModel. Any exception is logged and not rethrown, so a
        /// selection change never fails outward.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            const string _functionName = nameof(OnIsSelectedChanged);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>{new Argument { Name = nameof(currentIsSelectedValue), Value = currentIsSelectedValue, Type = "bool" } }), LogLevel.Verbose);

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                base.TryInvokeActiveDispatcher(() =>
                {

                    // Every link of the chain is checked, because any of them may be absent when
                    // nothing is connected.
                    if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null &&
                        _connectionViewModel.ConnectedItem.System != null && _connectionViewModel.ConnectedItem.System.Controller != null &&
                        _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null)
                    {
                        IsSerialNumberApplicable = _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber");
                    }
                    else
                    {
                        IsSerialNumberApplicable = false;
                    }

                    if (IsSerialNumberApplicable)
                    {
                        _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out var value);
                        // When the stored value is not a ParameterValue, the as-cast yields null
                        // and SerialNumber becomes null.
                        SerialNumber = (value as ParameterValue)?.Value?.ToString();
                    }
                    else
                    {
                        SerialNumber = null;
                    }
                });

                // Only the first instance returned is kept as _dMLGridViewVM, with its DML
                // service. The selection state is still passed to whatever instance is returned on
                // each call.
                DMLGridViewModel newEntity = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);

                if (newEntity != null)
                {
                    if (_dMLGridViewVM == null)
                    {
                        _dMLGridViewVM = newEntity;
                        _dMLService = newEntity.DmlService;
                    }
                    newEntity.IsSelected = currentIsSelectedValue;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: e), LogLevel.Warning);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// On any status other than Connected, it stops all activity, resets the grid view model's
        /// lists and settings to defaults, and shuts the DML service down. On Connected, it
        /// restores the idle button layout with Stop and Pause hidden.
        /// </summary>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            const string _functionName = nameof(ConnectionViewModel_ConnectedItemChanged);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>{ new Argument { Name = nameof(sender), Value = sender, Type = "object" },
                                                    new Argument { Name = nameof(e), Value = e, Type = "ConnectionStatusChangedEventArgs" }}), LogLevel.Verbose);

            if (e.CurrentStatus != ConnectionStatus.Connected)
            {
                DMLGridViewModel gridViewModel = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);
                if (gridViewModel != null)
                {
                    // Stop runs before the lists are cleared. A recording in progress is therefore
                    // finished and offered for saving while its parameters still exist.
                    Execute_Stop(null);

                    TryInvokeActiveDispatcher(() =>
                    {
                        GridViewClicked.Execute(null);
                        gridViewModel.TextToFilter = string.Empty;
                        gridViewModel.AvailableParameters.Clear();
                        gridViewModel.MonitoringParameters.Clear();
                        gridViewModel.MonitoringSettings.Reset();
                        // After the settings reset, the selected rate and time frame are copied
                        // back from the defaults, so the selectors match the reset settings.
                        gridViewModel.SelectedSampleRate = gridViewModel.MonitoringSettings.SampleRate;
                        gridViewModel.SelectedSampleRateTimeFrame = gridViewModel.MonitoringSettings.SampleRateTimeFrame;
                        gridViewModel.SampleRateApplyGridVisibility = Visibility.Collapsed;
                        gridViewModel.SelectedGroup = Convert.ToString(Application.Current.Resources["ALLPARAMETER"]);
                        gridViewModel.ParameterGroupMap.Clear();
                        IsSerialNumberApplicable = false;
                    });
                    // Shutdown comes after the UI reset, and the null-conditional skips it when no
                    // service exists.
                    gridViewModel.DmlService?.Shutdown();
                }
            }
            else if (e.CurrentStatus == ConnectionStatus.Connected)
            {
                GridViewButtonVisibility = Visibility.Visible;
                RecordButtonVisibility = Visibility.Visible;
                TileButtonVisibility = Visibility.Visible;
                GraphButtonVisibility = Visibility.Visible;
                OpenButtonVisibility = Visibility.Visible;
                StopButtonVisibility = Visibility.Collapsed;
                PlaystopButtonVisibility = Visibility.Visible;
                PauseButtonVisibility = Visibility.Collapsed;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        private bool CanExecute_Stop(object obj)
        {
            return true;
        }

        /// <summary>
        /// Branch order matters: a recording is checked first, then file playback, then live
        /// monitoring in the graph view, then other live monitoring. Every path stops the
        /// monitoring service, unsubscribes the list handler and clears IsPlayStop.
        /// </summary>
        private void Execute_Stop(object obj)
        {
            const string _functionName = nameof(Execute_Stop);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(obj), Value = obj, Type = "object" } }), LogLevel.Verbose);

            if (_dMLGridViewVM.DmlService != null)
            {
                _dMLGridViewVM.DmlService.StopMonitoring();
            }

            // The grid view model's IsRecording is cleared before WriteValuesToFile. The writer
            // loop ends only when it finds an empty queue after that flag is false, and
            // WriteValuesToFile waits for the writer to end. The queues are cleared only after the
            // files are saved.
            if (_isRecording)
            {
                GridViewButtonVisibility = Visibility.Visible;
                RecordButtonVisibility = Visibility.Visible;
                TileButtonVisibility = Visibility.Visible;
                GraphButtonVisibility = Visibility.Visible;
                OpenButtonVisibility = Visibility.Visible;
                StopButtonVisibility = Visibility.Collapsed;
                PlaystopButtonVisibility = Visibility.Visible;
                IsRecording = false;
                _dMLGridViewVM.Timer.Stop();
                _timer.Stop();
                _recordingTimer.Stop();
                _dMLGridViewVM.IsRecording = false;
                if(_RecordCycleDialogContxt != null)
                {
                    _RecordCycleDialogContxt.Result = DialogResult.OK;
                }
                WriteValuesToFile();
                _recordedValues.Clear();
                ((_dMLGridViewVM.DmlService.MonitoringService) as IDMLMonitorService).ReadParametersCompleted -= DMLService_ReadCompleted; //unsubscribe event
            }
            else if(_dMLGridViewVM.IsRecordFilePlay)
            {
                try
                {
                    // Stops file playback. playingRecording is cleared before the token is
                    // cancelled, because PlaybackLoop keeps looping while it is true. Setting the
                    // event releases a paused loop so it can see the cancellation.
                    _timerUpdateRecordedValues.Stop();

                    foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
                    {
                        if (parameter.IsMonitoring)
                        {
                            parameter.IsMonitoring = false;
                        }
                    }
                    // Clearing the list empties the view, and the recorded rows stay in
                    // recordedItems until the next Open.
                    _dMLGridViewVM.MonitoringParameters.Clear();
                    GridViewClicked.Execute(null);
                    playingRecording = false;
                    PauseButtonVisibility = Visibility.Collapsed;
                    OpenButtonVisibility = Visibility.Visible;
                    _dMLGridViewVM.IsRecordFilePlay = false;
                    PlaystopButtonVisibility = Visibility.Visible;
                    StopButtonVisibility = Visibility.Collapsed;
                    RecordButtonVisibility = Visibility.Visible;
                    IsPauseRecordData = false;
                    _timer.Stop();
                    _playbackManualResetEvent.Set();
                    _playbackCancellationToken?.Cancel();
                    _recordingTimer.Stop();
                }
                catch (Exception exception)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: exception), LogLevel.Warning);
                }
            }
            else if (_contentToDisplay == _dMLGraphDashboard)
            {
                // Live monitoring shown in the graph dashboard: the timers stop and the idle
                // buttons come back. Tile and Graph visibility are left as they are.
                _timer.Stop();
                _dMLGridViewVM.Timer.Stop();
                _recordingTimer.Stop();
                OpenButtonVisibility = Visibility.Visible;
                StopButtonVisibility = Visibility.Collapsed;
                GridViewButtonVisibility = Visibility.Visible;
                PlaystopButtonVisibility = Visibility.Visible;
                RecordButtonVisibility = Visibility.Visible;
            }
            else
            {
                // Live monitoring in the grid or tile view returns to the idle layout.
                _timer.Stop();
                _dMLGridViewVM.Timer.Stop();
                _recordingTimer.Stop();
                StopButtonVisibility = Visibility.Collapsed;
                PlaystopButtonVisibility = Visibility.Visible;
                TileButtonVisibility = Visibility.Visible;
                GraphButtonVisibility = Visibility.Visible;
                OpenButtonVisibility = Visibility.Visible;
                RecordButtonVisibility = Visibility.Visible;
            }
            // Removing a handler that was never added has no effect, so this is safe to reach from
            // any branch.
            _dMLGridViewVM.MonitoringParameters.CollectionChanged -= MonitoringParameters_CollectionChanged;
            _dMLGridViewVM.IsPlayStop = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }
       
        /// <summary>
        /// Lets the user pick a .rec or .csv file. The available parameters are fetched behind a
        /// progress dialog, and a .csv is converted to a .rec. The lines are then parsed into
        /// recordedItems, parameters the connected system lacks are dropped with a warning, and
        /// playback starts when anything is left.
        /// </summary>
        private void Execute_Open(object obj)
        {
            const string _functionName = nameof(Execute_Open);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(obj), Value = obj, Type = "object" } }), LogLevel.Verbose);
            // True until the column header row has been read. Any line before it that is neither a
            // two-cell metadata line nor a row containing "TimeStamp" rejects the file.
            bool isTagLine = true;
            string InitialDirectory = EvsaNia.Common.GlobalData.SaveFolder;
            FileDialogContext fIleDialogContext = new FileDialogContext
            {
                CheckFileExists = true,
                FileDialogType = FileDialogType.OpenFile,
                FileMode = DialogFileMode.Open,
                Filter = "REC files (*.rec)|*.rec|CSV files (*.csv)|*.csv",
				InitialDirectory = InitialDirectory,
                Message = Application.Current.Resources["OPENFILE"].ToString()
            };

            IDialogService _dialogService = new ZenvivanDialogService();
            // Show FileDialog
            var result = _dialogService.CreateDialog(fIleDialogContext).ShowDialog();
            ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(
            Application.Current.Resources["READDMLDATA"].ToString(),
            MessageType.None,
            ResultSelectionOptions.None,
            DialogResult.None)
            {
                DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(),
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            IDialog progressDialog = _dialogService.CreateDialog(dialogContext);

            // The finally block closes the modal progress dialog whether or not the fetch
            // succeeds. If the fetch throws, _parameterGroup keeps its earlier contents.
            Task.Run(() =>
            {
                try
                {
                    _parameterGroup = _dMLGridViewVM.DmlService.GetAvailableParameters();
                }
                finally
                {
                    dialogContext.Result = DialogResult.OK; ;
                }
            });

            progressDialog.ShowDialog();
            IDialog waitDialog = null;
            if (result == DialogResult.OK)
            {
                StreamReader CSVreader = null;
                string FileSelectedWithFileDialoagBox = fIleDialogContext.FileName;
                string convertedRecordedFile = string.Empty;
                //Get all the lines from the text file
                try
                {
                    // The extension is compared in lower case, so ".REC" and ".rec" are handled
                    // alike.
                    string extension = Path.GetExtension(FileSelectedWithFileDialoagBox)?.ToLowerInvariant() ?? string.Empty;
                    if (extension == ".rec")
                    {
                        CSVreader = new StreamReader(fIleDialogContext.FileName);
                        _dMLGridViewVM._recordedFileName = Path.GetFileName(fIleDialogContext.FileName);
                        IsPauseRecordData = false;
                    }
                    else if (extension == ".csv")
                    {
                        // The converted file sits beside the selected one, with the same base name
                        // and a .rec extension; for example run1.csv becomes run1.rec in the same
                        // folder.
                        convertedRecordedFile = Path.Combine(Path.GetDirectoryName(FileSelectedWithFileDialoagBox), Path.GetFileNameWithoutExtension(FileSelectedWithFileDialoagBox) + ".rec");

                        string selectedSystem;
                        string startTime;
                        ExtractMetadataFromCsv(FileSelectedWithFileDialoagBox, out startTime, out selectedSystem);
                        string safeStartTime = !string.IsNullOrEmpty(startTime) ? startTime : "";
                        string safeSelectedSystem = !string.IsNullOrEmpty(selectedSystem) ? selectedSystem : "";
                        // With skipCsvHeaderRow false, every CSV line after the first two goes
                        // through the conversion, including the Date column row.
                        CreateRecFromCsv(FileSelectedWithFileDialoagBox, convertedRecordedFile, safeStartTime, safeSelectedSystem, _saveFolder, skipCsvHeaderRow: false);

                        // The converted file is opened with FileShare.ReadWrite, so another
                        // process already holding it does not stop the read.
                        CSVreader = new StreamReader(new FileStream(convertedRecordedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                        _dMLGridViewVM._recordedFileName = Path.GetFileName(convertedRecordedFile);
                        IsPauseRecordData = false;
                    }
                }
                // sharing violation (32) or lock violation (33)
                catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32 || (ex.HResult & 0xFFFF) == 33)
                {
                    // On a sharing or lock violation, the user is warned and the error code goes
                    // to the activity log. Any converted .rec is then deleted so no partial copy
                    // is left behind.
                    string headerMsg = Application.Current.Resources["File_Blocked"].ToString() + Environment.NewLine + Application.Current.Resources["File_Blocked_Check"].ToString();
                    var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                    contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                    contxt.ErrorCode = (int)DMLErrorCodes.FileBlocked;
                    // Add file-blocked log to Activity log
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                    _dialogService.CreateDialog(contxt).ShowDialog();
                    if (CSVreader != null) CSVreader.Close();
                    if (!string.IsNullOrWhiteSpace(convertedRecordedFile)) File.Delete(convertedRecordedFile);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
                    return;                }
                catch (Exception)
                {
                    // Any other failure, including a timestamp that CreateRecFromCsv cannot parse,
                    // is reported as an invalid file, with the same cleanup.
                    string headerMsg = Application.Current.Resources["Invalid_File"].ToString() + Environment.NewLine + Application.Current.Resources["File_Check"].ToString();
                    var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                    contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                    contxt.ErrorCode = (int)DMLErrorCodes.InvalidFile;
                    //Add error +ve log to Activity log
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                    _dialogService.CreateDialog(contxt).ShowDialog();
                    if (CSVreader != null) CSVreader.Close();
                    if (!string.IsNullOrWhiteSpace(convertedRecordedFile)) File.Delete(convertedRecordedFile);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
                    return;
                }
                // Collects descriptions that no parameter of the connected system matched. Each is
                // added once even though it fails on every data row.
                List<string> mismatchedParam = new List<string>();

                // Data from any previously opened file is discarded before parsing.
                recordedItems.Clear();
                // Parameters being monitored now are switched off and returned to the available
                // list. ReadCoreIIRecordedValues then adds back only those present in the file.
                foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
                {
                    parameter.IsMonitoring = false;
                    _dMLGridViewVM.AvailableParameters.Add(parameter);
                }

                _dMLGridViewVM.MonitoringParameters.Clear();

                WaitDialogViewModel waitContxt = new WaitDialogViewModel("");
                ZenvivanDialogService dialogSerivce = new ZenvivanDialogService();
                waitContxt.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                waitContxt.Message = Application.Current.Resources["EXTRACTINGDATAFROMFILE"].ToString();
                waitDialog = dialogSerivce.CreateDialog(waitContxt);
                // Shown without blocking, so parsing continues on this thread while the message is
                // visible.
                waitDialog.Show();
                
                string lineToRead;
                while ((lineToRead = CSVreader.ReadLine()) != null)
                {
                    // if file content is empty
                    if (lineToRead.Length == 0)
                    {
                        // An empty line anywhere in the file rejects the whole file.
                        string headerMsg = Application.Current.Resources["Invalid_File"].ToString() + Environment.NewLine + Application.Current.Resources["File_Check"].ToString();
                        var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                        contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                        contxt.ErrorCode = (int)DMLErrorCodes.InvalidFile;
                        //Add error +ve log to Activity log
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                        _dialogService.CreateDialog(contxt).ShowDialog();
                        waitDialog.Close();
                        if (CSVreader != null) CSVreader.Close();
                        if (!string.IsNullOrWhiteSpace(convertedRecordedFile)) File.Delete(convertedRecordedFile);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
                        return;
                    }
                    // Cells are split on every comma, so a value that itself contains a comma
                    // shifts all later cells of the row.
                    string[] lineArray = lineToRead.Split(',');
                    // Lines of exactly two cells are metadata. Only the "SMN" and "Total Log Time"
                    // lines change state, and the others are skipped.
                    if (lineArray.Length == 2)
                    {
                        if (lineArray[0].StartsWith("SMN"))
                        {
                            // The stored name is upper-cased, and the comparison is made before
                            // that.
                            if (lineArray[1] != SelectedSyStem) // Don't change if unnecessary
                            {
                                SelectedSyStem = lineArray[1].ToUpper();
                            }
                        }
                        else if (lineArray[0].StartsWith("Total Log Time"))
                        {
                            // For example, "Total Log Time,00:02:30" gives a target of 150
                            // seconds. Any other format gives zero, which ends playback on its
                            // first one-second tick.
                            if (TimeSpan.TryParseExact(lineArray[1], @"hh\:mm\:ss", CultureInfo.InvariantCulture, out TimeSpan parsedTimeSpan))
                            {
                                _dMLGridViewVM.TargetTimeSpan = parsedTimeSpan;
                            }
                            else
                            {
                                _dMLGridViewVM.TargetTimeSpan = TimeSpan.Zero;
                            }
                            _dMLGridViewVM.CurrentTimeSpan = TimeSpan.Zero;
                        }
                    }
                    else if (isTagLine)
                    {
                        // The first row that is not metadata must be the column row. Its cells
                        // come in triples per parameter: display value, numerical value and
                        // timestamp.
                        if (lineToRead.Contains("TimeStamp"))
                        {
                            isTagLine = false;
                            // Stepping by three takes the first cell of each triple. "Length - 1"
                            // leaves out the empty cell after the trailing comma. With two
                            // parameters the row splits into 7 cells, and i takes the values 0 and
                            // 3.
                            for (int i = 0; i < lineArray.Length - 1; i += 3)
                            {
                                try
                                {
                                    // Keeps the text before the space that precedes the first '(',
                                    // so "Speed (DisplayValue)" gives "Speed". A header with no
                                    // '(' or a repeated description throws, and the catch rejects
                                    // the file.
                                    string description = lineArray[i].Substring(0, lineArray[i].IndexOf('(') - 1);
                                    recordedItems.Add(description, new LiveDataReading("", new List<string>(), new List<string>(), "", "", "", new List<string>()));
                                    // If we don't match in the ReadCoreIIRecordValues function, we will need to remove the tag from the recordedValues dictionary
                                }
                                catch (Exception ex)
                                {
                                    // if exception occurs while trying to add PID details to dictionary
                                    string headerMsg = Application.Current.Resources["Invalid_File"].ToString() + Environment.NewLine + Application.Current.Resources["File_Check"].ToString();
                                    var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                                    contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                    contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                                    contxt.ErrorCode = (int)DMLErrorCodes.InvalidFile;
                                    //Add error +ve log to Activity log
                                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                                    _dialogService.CreateDialog(contxt).ShowDialog();
                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ex), LogLevel.Warning);
                                    waitDialog.Close();
                                    if (CSVreader != null) CSVreader.Close();
                                    if (!string.IsNullOrWhiteSpace(convertedRecordedFile)) File.Delete(convertedRecordedFile);
                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
                                    return;
                                }
					        }
                        }
                        else
                        {
                            string headerMsg = Application.Current.Resources["Invalid_File"].ToString() + Environment.NewLine + Application.Current.Resources["File_Check"].ToString();
                            var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                            contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                            contxt.ErrorCode = (int)DMLErrorCodes.InvalidFile;
                            //Add error +ve log to Activity log
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                            _dialogService.CreateDialog(contxt).ShowDialog();

                            waitDialog.Close();
                            if (CSVreader != null) CSVreader.Close();
                            if (!string.IsNullOrWhiteSpace(convertedRecordedFile)) File.Delete(convertedRecordedFile);
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);

                            return;
                        }
                    }
                    else
                    {
                        // A data row: count moves through columns 0, 3, 6 while the keys are
                        // walked in order, pairing each description with its triple.
                        int count = 0;
                        foreach (string tag in recordedItems.Keys)
                        {
                            if (!ReadCoreIIRecordedValues(_parameterGroup, tag, lineArray, count))
                            {
                                if (!mismatchedParam.Contains(tag))
                                    mismatchedParam.Add(tag);
                            }
                            count += 3;
                        }
                    }
                }
                // The reader closes after the last line, and the wait dialog closes with it.
                CSVreader.Close();
                waitDialog.Close();

                // If any parameter from the dml file can not be found in the
                // selected controller in the Diagnostic, then we can NOT allow to play back this record file.
                if(mismatchedParam.Count > 0)
                {
                    // Parameters without a match are dropped and the user is warned. Playback goes
                    // on with the parameters that did match.
                    foreach (var item in mismatchedParam)
                    {
                        recordedItems.Remove(item);
                    }

                    var headerMsg = string.Empty;
                    headerMsg = Application.Current.Resources["RECORD_FILE_NOT_BELONG_TO_CONNECTED_SYSTEM"].ToString();
                    var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                    contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                    contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    contxt.ErrorCode = (int)DMLErrorCodes.FileFromDifferentController;
                    //Add error +ve log to Activity log
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                    _dialogService = new ZenvivanDialogService();
                    _dialogService.CreateDialog(contxt).ShowDialog();
                }

                // Puts the screen into playback mode: Pause and Stop appear, Open and Record are
                // hidden.
                _dMLGridViewVM.IsRecordFilePlay = true;

                PauseButtonVisibility = Visibility.Visible;
                StopButtonVisibility = Visibility.Visible;
                OpenButtonVisibility = Visibility.Collapsed;
                RecordButtonVisibility = Visibility.Collapsed;

                _dMLGridViewVM.Pagination.AllMonitoringParameters = _dMLGridViewVM.MonitoringParameters;

                // The maximum of 100 is temporary. UpdateMonitoringParameterValues sets it to the
                // target duration in seconds.
                _dMLGridViewVM.ProgressValue = 0;
                _dMLGridViewVM.MaxProgressValue = 100;

                resumeLoopCount = 0;
                // Playback starts only when at least one parameter matched. Otherwise the grid
                // view is shown with nothing to play.
                if (recordedItems?.Count > 0)
                {
                    PlayStopClicked.Execute(null);
                }
                else
                {
                    GridViewClicked.Execute(null);
                }

                // After a conversion, the CSV the user chose is deleted and only the converted
                // .rec remains.
                if (Path.GetExtension(FileSelectedWithFileDialoagBox)?.ToLowerInvariant() == ".csv")
                    File.Delete(FileSelectedWithFileDialoagBox);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);

            }
        }

        /// <summary>
        /// Writes an eight-line .rec metadata header, then the spreadsheet body. Its first two lines
        /// are skipped because ExtractMetadataFromCsv already read them; its other metadata lines
        /// are copied, the "Total Log Time" with its hh:mm:ss alone. The Date/Time column row and
        /// each value row become the .rec's three columns per parameter (display value, numerical
        /// value, timestamp ticks of the row's date and time).
        /// </summary>
        private void CreateRecFromCsv(string csvPath, string recPath, string startTime, string selectedSystem, string destinationFolder, bool skipCsvHeaderRow)
        {
            const string _functionName = nameof(CreateRecFromCsv);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>()
            {
                new Argument { Name = nameof(csvPath), Value = csvPath, Type = "string" },
                new Argument { Name = nameof(recPath), Value = recPath, Type = "string" },
                new Argument { Name = nameof(selectedSystem), Value = selectedSystem, Type = "string" },
                new Argument { Name = nameof(destinationFolder), Value = destinationFolder, Type = "string" }
            }), LogLevel.Verbose);

            // File.CreateText is not used here. The StreamWriter constructor overwrites any
            // existing .rec and writes UTF-8.
            using (var writer = new StreamWriter(recPath, false, Encoding.UTF8))
            {
                using (var reader = new StreamReader(csvPath))
                {
                    writer.WriteLine("Logging Start Date & Time," + startTime);
                    writer.WriteLine("SMN," + selectedSystem);
                    writer.WriteLine("Destination File Path," + _saveFolder);
                    writer.WriteLine("Sampling Rate,");
                    writer.WriteLine("User Timezone,");
                    writer.WriteLine("Feature Type,DML");
                    writer.WriteLine("File Type,.Rec");
                    writer.WriteLine("Tool Version,");
                    if (!reader.EndOfStream) reader.ReadLine();
                    if (!reader.EndOfStream) reader.ReadLine();
                    // Only the first two lines are skipped unless the caller also asks to skip the
                    // next row.
                    if (skipCsvHeaderRow && !reader.EndOfStream) reader.ReadLine();

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] cells = line.Split(',');
                        // The column row: Skip(2) drops the Date and Time cells, and Take(Length -
                        // 3) drops the empty cell after the trailing comma. "Date,Time,Speed
                        // (rpm),Temp," becomes "Speed (rpm) (DisplayValue),Speed (rpm)
                        // (NumericalValue),Speed (rpm) (TimeStamp),Temp (DisplayValue),…" with the
                        // same three-column scheme that Execute_Open expects.
                        if (cells[0] == "Date")
                        {
                            writer.WriteLine(string.Concat(cells.Skip(2).Take(cells.Length - 3).Select(c => c + " (DisplayValue)," + c + " (NumericalValue)," + c + " (TimeStamp),")));
                        }
                        else if (cells.Length > 2)
                        {
                            // Date and time are parsed with the same dd-MMM-yy and HH:mm:ss.fff
                            // formats the recorder writes. Each value is repeated as both display
                            // and numerical value, followed by the row's ticks.
                            string ticks = DateTime.ParseExact(cells[0] + " " + cells[1], "dd-MMM-yy HH:mm:ss.fff", CultureInfo.InvariantCulture).Ticks.ToString();
                            writer.WriteLine(string.Concat(cells.Skip(2).Take(cells.Length - 3).Select(c => c + "," + c + "," + ticks + ",")));
                        }
                        else
                        {
                            // Rows of two cells or fewer are copied unchanged. The Total Log Time
                            // value keeps only its first space-delimited token, so "00:02:30
                            // extra" becomes "00:02:30", which Execute_Open's hh:mm:ss parse
                            // accepts.
                            writer.WriteLine(line.StartsWith("Total Log Time") ? "Total Log Time," + cells[1].Trim().Split(' ')[0] : line);
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Reads only the first two lines of the file. On line one, the text after '=' wins, then
        /// the text after ',', then the whole line. On line two, the text after its "SMN," label.
        /// </summary>
        private void ExtractMetadataFromCsv(string csvPath, out string startTime, out string smn)
        {
            const string _functionName = nameof(ExtractMetadataFromCsv);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>()
            {
                new Argument { Name = nameof(csvPath), Value = csvPath, Type = "string" }
            }), LogLevel.Verbose);

            startTime = string.Empty;
            smn = string.Empty;

            using (var reader = new StreamReader(csvPath))
            {
                // Line 1: e.g. Recorded at, Date-Time
                string line1 = reader.ReadLine();
                if (!string.IsNullOrEmpty(line1))
                {
                    string trimmedLine = line1.Trim();

                    // Both positions are taken from the trimmed line, and '=' wins even when a
                    // comma comes before it.
                    int equalsIndex = trimmedLine.IndexOf('=');
                    int commaIndex = trimmedLine.IndexOf(',');

                    if (equalsIndex >= 0)
                    {
                        startTime = trimmedLine.Substring(equalsIndex + 1).Trim();
                    }
                    else if (commaIndex >= 0)
                    {
                        startTime = trimmedLine.Substring(commaIndex + 1).Trim();
                    }
                    else
                    {
                        startTime = trimmedLine; // fallback
                    }
                }



                // Line 2: e.g. SMN, 123123123
                string line2 = reader.ReadLine();
                if (!string.IsNullOrEmpty(line2))
                {
                    // Without a comma, IndexOf returns -1, and the +1 makes the whole trimmed line
                    // the value.
                    smn = line2.Substring(line2.IndexOf(',') + 1).Trim();
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Looks in the parameter group for the parameter whose display name, with parentheses
        /// removed, equals the description. On a match it appends this row's three cells, starting
        /// at arrCount, to that description's lists and returns true. It returns false when no
        /// parameter matches or the description is not in recordedItems.
        /// </summary>
        private bool ReadCoreIIRecordedValues(IParameterGroup coreIIParameterList, string itemDescription, string[] lineArray, int arrCount)
        {
            const string _functionName = nameof(ReadCoreIIRecordedValues);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>
            {
                new Argument {Name = nameof(coreIIParameterList), Value = coreIIParameterList, Type = nameof(IParameterGroup)},
                new Argument {Name = nameof(itemDescription), Value = itemDescription, Type = "string"},
                new Argument {Name = nameof(lineArray), Value = lineArray, Type = "string[]"},
                new Argument {Name = nameof(arrCount), Value = arrCount, Type = "int"}
            }), LogLevel.Verbose);

            bool _bReturnVal = false;

            foreach (var item in coreIIParameterList)
            {
                Parameter currentParameter = (Parameter)item;

                // Both sides drop parentheses. The file's names were written with them stripped,
                // and the display name is stripped here the same way.
                if (itemDescription == currentParameter.DisplayName.Replace("(", "").Replace(")", ""))
                {
                    if (recordedItems!= null && recordedItems.TryGetValue(itemDescription, out LiveDataReading liveDataReadingModelItem))
                    {
                        double maxValue = 0, minValue = 0;
                        string unitConvertedLst = currentParameter.DisplayUnit;
                        // The cells are read at arrCount, arrCount + 1 and arrCount + 2, matching
                        // the display/numerical/timestamp order of the column row.
                        liveDataReadingModelItem.LiveDataItemData.Add(lineArray[arrCount]);
                        liveDataReadingModelItem.LiveDataItemRawData.Add(lineArray[arrCount + 1]);
                        liveDataReadingModelItem.TimeStampTics.Add(lineArray[arrCount + 2]);
                        liveDataReadingModelItem.LiveDataItemDescUID = itemDescription;
                        // Min and max are always recorded as "0" here.
                        liveDataReadingModelItem.LiveDataItemMax = maxValue.ToString();
                        liveDataReadingModelItem.LiveDataItemMin = minValue.ToString();
                        liveDataReadingModelItem.LiveDataItemUnitsUID = unitConvertedLst;
                        _bReturnVal = true;

                        // For CSV to REC conversion, to stop create duplicates items
                        if(_dMLGridViewVM.MonitoringParameters.Any(p => p.DragableItemDisplayText == currentParameter.DisplayName))
                        {
                            // Once an earlier row has added this parameter's view model, later
                            // rows only append values. Without this check a row-by-row file would
                            // add one view model per row.
                            break;
                        }

                        DMLParameterViewModel newItem = new DMLParameterViewModel(currentParameter);
                        _dMLGridViewVM.MonitoringParameters.Add(newItem);
                        break;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue{Type = "bool",Value = _bReturnVal }), LogLevel.Verbose);
            return _bReturnVal;
        }

        /// <summary>
        /// Opening is allowed while idle or paused, and only when a system is connected whose
        /// controller does not use CommType.OTA.
        /// </summary>
        private bool CanExecute_Open(object obj)
        {
            if (!playingRecording || IsPauseRecordData)
            {
                return _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && CommType.OTA != _connectionViewModel.ConnectedItem.System.Controller.CommType;
            }

            return false;
        }

        /// <summary>
        /// Does one of four things: starts live monitoring, starts monitoring for a recording,
        /// starts file playback, or resumes a paused playback. The work runs on a background task
        /// while a modal progress dialog blocks here. The dialog context is kept in a field so the
        /// read handler or Stop can close it during a recording.
        /// </summary>
        private async void Execute_PlayStop(object obj)
        {
            const string functionName = nameof(Execute_PlayStop);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, new List<Argument> { new Argument { Name = nameof(obj), Value = obj, Type = "object" } }), LogLevel.Verbose);
            ZenvivanDialogService _dialogService = new ZenvivanDialogService();
            _RecordCycleDialogContxt = new ZenvivanDialogContextViewModel(
            Application.Current.Resources["READSCMDATA"].ToString(),
            MessageType.None,
            ResultSelectionOptions.None,
            DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            _RecordCycleDialogContxt.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();

            IDialog dialog = _dialogService.CreateDialog(_RecordCycleDialogContxt);

            // The task runs on the thread pool, and the playback branch uses the dispatcher
            // explicitly.
            Task<bool> waitTaskMonitor = Task.Factory.StartNew(() =>
            {
                try
                {
                    _dMLGridViewVM.Time = TimeSpan.Zero.ToString(@"hh\:mm\:ss");
                    // PIDs are gathered in list order and every listed parameter is marked as
                    // monitored before any branch runs.
                    List<string> _tagsToRead = new List<string>(); //Keeps the pid of the tags to be read
                    foreach (DMLParameterViewModel item in _dMLGridViewVM.MonitoringParameters)
                    {
                        _tagsToRead.Add(item.PID);
                        item.IsMonitoring = true;
                    }

                    // The writer task is already running from Execute_Record. Subscribing to read
                    // completion is what starts filling its queues.
                    if (_isRecording)
                    {
                        _dMLGridViewVM.IsRecording = true;
                        _dMLGridViewVM.TimeInterval = TimeSpan.Zero;
                        _timer.Interval = TimeSpan.FromMilliseconds(GetSampleRate());
                        _timer.Start();
                        IDMLMonitorService monitorService = _dMLGridViewVM.DmlService.MonitoringService as IDMLMonitorService;
                        if(monitorService != null)
                        {
                            monitorService.ReadParametersCompleted += DMLService_ReadCompleted;
                        }
                    }
                    else if (_dMLGridViewVM.IsRecordFilePlay)
                    {
                        // Resuming skips reloading: it clears the pause flag, restarts both timers
                        // and releases the loop. The finally block still runs on this return and
                        // closes the dialog.
                        if (IsPauseRecordData)
                        {
                            IsPauseRecordData = false;
                            playingRecording = true;
                            _recordingTimer.Start();
                            _playbackManualResetEvent.Set();
                            _timer.Start();
                            return true;
                        }

                        // Starting playback runs on the UI dispatcher, and Invoke blocks the task
                        // until the loop has been launched.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            playingRecording = true;
                            _recordingTimer.Start();
                            UpdateMonitoringParameterValues(recordedItems);
                            _timer.Start();
                        });
                    }

                    try
                    {
                        // Live monitoring runs both with and without recording. The service reads
                        // the collected PIDs at the sample rate, which is 0 for real time.
                        if (!_dMLGridViewVM.IsRecordFilePlay)
                        {
                            _dMLGridViewVM.DmlService.StartMonitoring(GetSampleRate(), _tagsToRead);
                            _timer.Interval = TimeSpan.FromMilliseconds(GetSampleRate());
                            _timer.Start();
                            _dMLGridViewVM.Timer.Start();
                            
                            // From here on, list edits reach the service through
                            // MonitoringParameters_CollectionChanged.
                            _dMLGridViewVM.MonitoringParameters.CollectionChanged += MonitoringParameters_CollectionChanged; //Subscribing to know if item is added to dialog and timer must be restarted with the new items
                            _dMLGridViewVM.IsPlayStop = true;
                            PlaystopButtonVisibility = Visibility.Collapsed;

                        }

                        // The visible Stop button is also the "running" signal that
                        // MonitoringParameters_CollectionChanged tests.
                        StopButtonVisibility = Visibility.Visible;
                        RecordButtonVisibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {                        //Add error +ve log to Activity log
                        // No read will complete to close the progress dialog while recording, so it is closed here.
                        _RecordCycleDialogContxt.Result = DialogResult.OK;
                        // When starting monitoring fails, the user is shown a monitoring-failed
                        // warning and the error code goes to the activity log. The task still
                        // returns true.
                        string headerMsg = string.Empty;
                        headerMsg = Application.Current.Resources["UNKNOWN_ERROR_IN_MONITORING"].ToString();
                        var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                        contxt.DialogTitle = Application.Current.Resources["MONITORING_FAILED"].ToString();
                        contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        contxt.ErrorCode = (int)DMLErrorCodes.MonitoringFailed;
                        //Add error_code log to Activity log
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                        _dialogService = new ZenvivanDialogService();
                        dialog = _dialogService.CreateDialog(contxt);
                        dialog.ShowDialog();

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, functionName, exception: ex), LogLevel.Warning);
                    }
                }
                finally
                {
                    // During a recording the dialog stays open until the first completed read
                    // closes it, which shows that samples are arriving.
                    if (!IsRecording)
                    {
                        _RecordCycleDialogContxt.Result = DialogResult.OK;
                    }
                }
                return true;
            });
            // ShowDialog returns once the task sets the context's Result. The await then observes
            // the finished task.
            dialog.ShowDialog();
            await waitTaskMonitor;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Runs after each read cycle of the monitoring service. While recording, it makes sure the
        /// grid's timer is running and enqueues one tuple per named parameter. A value that was not
        /// read is stored as the localized error text, so no tuple has an empty field.
        /// </summary>
        private void DMLService_ReadCompleted(object sender, EventArgs e)
        {
            const string _functionName = nameof(DMLService_ReadCompleted);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>{new Argument { Name = nameof(sender), Value = sender, Type = "object" },
                                                    new Argument { Name = nameof(e), Value = e, Type = nameof(EventArgs) }}), LogLevel.Verbose);

            if (_isRecording)
            {
                if (!_dMLGridViewVM.Timer.IsEnabled)
                {
                    _dMLGridViewVM.Timer.Start();
                }

                try
                {
                    foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
                    {
                        if (parameter != null && parameter.Name != null)
                        {
                            if (!string.IsNullOrEmpty(parameter.Value))
                            {
                                // Numeric and non-numeric readings are enqueued with the same
                                // fields, using the value text for both display and numerical
                                // columns.
                                if (double.TryParse(parameter.Value, out double numericalValue))
                                {
                                    // Numeric value, enqueue in EpochTime, Date, Time into Recorded file. 
                                    _recordedValues[parameter.Name].Enqueue((
                                    parameter.Value,
                                    parameter.Value,
                                    DateTime.Now.Ticks.ToString(),
                                    DateTime.Now.ToString("dd-MMM-yy", CultureInfo.InvariantCulture),
                                    DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)));
                                }
                                else
                                {
                                    // Non Numerical value,  
                                    string value       = parameter.Value.ToString();
                                    string numericalvalue  = parameter.Value.ToString();
                                    _recordedValues[parameter.Name].Enqueue((
                                    value,
                                    numericalvalue,
                                    DateTime.Now.Ticks.ToString(),
                                    DateTime.Now.ToString("dd-MMM-yy", CultureInfo.InvariantCulture),
                                    DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)));
                                }
                            }
                            else
                            {
                                const string NAString = "Error reading parameter";
                                // A value not read (null for NA, empty for a failed read) is recorded as the localized error text, so every
                                // row still has all fields and passes the writer's completeness
                                // check.
                                string safeValue = Application.Current.Resources["ERROR_READING_PARAMETER"] as string ?? NAString;
                                _recordedValues[parameter.Name].Enqueue((
                                safeValue,
                                safeValue,
                                DateTime.Now.Ticks.ToString(),
                                DateTime.Now.ToString("dd-MMM-yy", CultureInfo.InvariantCulture),
                                DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)));
                            }
                        }
                    }
                }
                finally
                {
                    // Ensure the dialog is closed after a successful scan
                    if (_RecordCycleDialogContxt != null)
                    {
                        // Repeating this on every read is harmless: after the first one the dialog
                        // is already closed.
                        _RecordCycleDialogContxt.Result = DialogResult.OK;
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Background writer of a recording. It writes one column header row to each temporary
        /// file, then builds a row whenever every parameter's queue has a sample waiting. Its
        /// finally block disposes both writers and sets _recordEmptyManualResetEvent, so
        /// WriteValuesToFile is released even after a failure.
        /// </summary>
        private async Task WriteRecordedValuesAsync()
        {
            const string _functionName = nameof(WriteRecordedValuesAsync);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);
            try
            {
                // The using block disposes the engineering writer when it ends.
                using (_streamWriterExternalCSVFile)
                {
                    _isFileFlushCompleted = true; // Initialize to true to avoid access while file is still being written

                    StringBuilder initLine = new StringBuilder();
                    StringBuilder exportableLine = new StringBuilder();

                    // Add Values to Recorded File
                    exportableLine.Append("Date,");
                    // The Time column title carries the localized time-format text.
                    exportableLine.Append("Time " + Application.Current.Resources["TIME_FORMAT"].ToString() + ",");

                    // For "Speed" with unit "rpm", the rec header gets "Speed (rpm)
                    // (DisplayValue),Speed (rpm) (NumericalValue),Speed (rpm) (TimeStamp)," and
                    // the CSV header gets "Speed (rpm),". Parentheses are first removed from the
                    // name, so the unit's are the first ones, which is where Execute_Open cuts
                    // descriptions.
                    foreach (string param in _recordedValues.Keys)
                    {
                        string _units = GetUnitsForItem(param);
                        if (_units != "")
                        {
                            initLine.Append(param.Replace("(", "").Replace(")", "") + " (" + _units + ") (DisplayValue)" +
                                "," + param.Replace("(", "").Replace(")", "") + " (" + _units + ") (NumericalValue)" +
                                "," + param.Replace("(", "").Replace(")", "") + " (" + _units + ") (TimeStamp)" + ",");
                            exportableLine.Append(param.Replace("(", "").Replace(")", "") + " (" + _units + ")" + ",");
                        }
                        else
                        {
                            initLine.Append(param.Replace("(", "").Replace(")", "") + " (DisplayValue)" +
                                "," + param.Replace("(", "").Replace(")", "") + " (NumericalValue)" +
                                "," + param.Replace("(", "").Replace(")", "") + " (TimeStamp)" + ",");
                            exportableLine.Append(param.Replace("(", "").Replace(")", "") + "," );
                        }
                    }

                    // Header rows are written before any data, and the in-memory metadata headers
                    // are added in front of them at save time.
                    _streamWriterRecFile.WriteLine(initLine);
                    _streamWriterExternalCSVFile.WriteLine(exportableLine);

                    initLine.Clear();
                    exportableLine.Clear();
                    int flushFileAfterLoops = 0;

                    while (_keepWriterThreadAlive)
                    {
                        // A row is taken only once every parameter has a sample waiting; once recording
                        // has stopped, an empty queue ends the writer loop.
                        if (_recordedValues.Values.Any(q => q.IsEmpty))
                        {
                            // While recording continues, the flag stays true and the check repeats
                            // at once. After Stop clears IsRecording, the first empty queue ends
                            // the loop.
                            _keepWriterThreadAlive = _keepWriterThreadAlive && _dMLGridViewVM.IsRecording;
                            continue;
                        }
                        //Add Values to Recorded File
                        StringBuilder line = new StringBuilder();
                        StringBuilder engineeringLine = new StringBuilder();
                        bool firstMonitoringParameter = true;
                        int command_recivedCount = 0;
                        int totalData = 0;
                        foreach (string param in _recordedValues.Keys)
                        {
                            // A failed dequeue leaves valuePair at its default with all fields
                            // null, which the next check treats as an incomplete sample.
                            if (!_recordedValues[param].TryDequeue(out var valuePair))
                            {
                                if (!_dMLGridViewVM.IsRecording)
                                {
                                    _keepWriterThreadAlive = false;
                                }
                            }
                            // An incomplete sample ends this pass. command_recivedCount then falls
                            // short of the key count and the row is not written.
                            if (string.IsNullOrEmpty(valuePair.Value) || string.IsNullOrEmpty(valuePair.NumericalValue) || 
                                string.IsNullOrEmpty(valuePair.EpochTime) || string.IsNullOrEmpty(valuePair.Date) ||
                                string.IsNullOrEmpty(valuePair.Time))
                            {
                                break;
                            }
                            
                            command_recivedCount = command_recivedCount + 1;
                            if (valuePair.Value != null)
                            {
                                // Date and time come from the first parameter's sample and start
                                // the engineering row once.
                                if (firstMonitoringParameter)
                                {
                                    engineeringLine.Append(valuePair.Date + ",");
                                    engineeringLine.Append(valuePair.Time + ",");
                                    firstMonitoringParameter = false;
                                }
                                
                                string exportString = valuePair.Value + "," + valuePair.NumericalValue + "," + valuePair.EpochTime + ",";
                                // Each "value,numerical,ticks," string splits into 4 parts, adding
                                // 3. Two parameters give totalData 6, and 6 / 3 equals the count
                                // of 2. A value containing a comma adds 4, and the check below
                                // then skips that row.
                                totalData = totalData + exportString.Split(',').Count() - 1;
                                line.Append(exportString);
                                engineeringLine.Append(valuePair.NumericalValue + ",");
                            }
                        }
                        // A row is written only when every key gave a sample and each sample added
                        // exactly three fields.
                        if (!firstMonitoringParameter && command_recivedCount == _recordedValues.Keys.Count() && totalData / 3 ==  command_recivedCount)
                        {
                            _streamWriterRecFile.WriteLine(line);
                            _streamWriterExternalCSVFile.WriteLine(engineeringLine);
                            flushFileAfterLoops++;
                            if (flushFileAfterLoops > 10)
                            {
                                flushFileAfterLoops = 0;
                            }
                        }
                        line.Clear();
                        engineeringLine.Clear();
                    }
                }
                _streamWriterRecFile.Flush();
                _streamWriterRecFile.Close();
                _streamWriterExternalCSVFile.Flush();
                _streamWriterExternalCSVFile.Close();
            }
            catch (IOException ioException) when (ioException.HResult == -2147024784) // disk full
            {                //Add file disk full log to Activity log
                // A full disk is reported in its own dialog and logged with the NoSpace error code
                // before the finally block releases the waiting save step.
                string headerMsg = string.Empty;
                headerMsg = Application.Current.Resources["NO_DISK_SPACE"].ToString();
                var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                contxt.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)DMLErrorCodes.NoSpace;
                //Add error_code log to Activity log
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                _dialogService.CreateDialog(contxt).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ioException), LogLevel.Warning);
            }
            catch (IOException ioException)
            {
                // Any other I/O failure gets the general I/O message and error code.
                string headerMsg = string.Empty;
                headerMsg = Application.Current.Resources["COMMON_IO_EXCEPTION"].ToString();
                var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                contxt.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)DMLErrorCodes.IOException;
                //Add error_code log to Activity log
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                _dialogService.CreateDialog(contxt).ShowDialog();
                
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ioException), LogLevel.Warning);
            }
            catch (UnauthorizedAccessException authEx)
            {
                // Missing write permission is reported with the NoPermission code.
                string headerMsg = string.Empty;
                headerMsg = Application.Current.Resources["NO_DISK_PERMISSION"].ToString();
                var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                contxt.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)DMLErrorCodes.NoPermission;
                //Add error_code log to Activity log
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                _dialogService.CreateDialog(contxt).ShowDialog();
                
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: authEx), LogLevel.Warning);
            }
            catch (Exception exception)
            {
                // Any other failure is only logged, and the finally block still releases
                // WriteValuesToFile.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: exception), LogLevel.Warning);
            }
            finally
            {
                // Runs whether the loop ended normally or failed, so the event WriteValuesToFile
                // waits on is always set.
                _streamWriterRecFile.Dispose();
                _streamWriterExternalCSVFile.Dispose();
                _isFileFlushCompleted = true;
                _recordEmptyManualResetEvent.Set();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }
        /// <summary>
        /// Prepares and launches playback. The progress maximum becomes the target duration in
        /// whole seconds, timeDelay is derived from the first parameter's timestamps, and any
        /// running loop is cancelled before a new one starts from zero elapsed time.
        /// </summary>
        private void UpdateMonitoringParameterValues(Dictionary<string, LiveDataReading> recordedValues)
        {
            const string _functionName = nameof(UpdateMonitoringParameterValues);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(recordedValues), Value = recordedValues, Type = "Dictionary<string, LiveDataReading>" } }), LogLevel.Verbose);
            _currentSeekIndex = -1; //Resetting the SeekIndex
            // Execute_Open starts playback only when recordedItems has entries, so Max has at
            // least one to scan.
            maxDataCount = recordedValues.Max(x => x.Value.LiveDataItemData.Count());
            _dMLGridViewVM.ProgressValue = 0;
            _dMLGridViewVM.MaxProgressValue = (int)_dMLGridViewVM.TargetTimeSpan.TotalSeconds;

            // This try-catch is neccessary for handling CMI-5 recordedvalues || In CMI-5 values added for each PID are different
            try
            {
                if (recordedValues.First().Value.TimeStampTics.Count > 1 && recordedValues.Any())
                {
                    // Ticks are 100 ns, so dividing by 10000 gives milliseconds, and dividing by
                    // the row count gives the delay per row. For 11 rows spanning 10 s,
                    // 100,000,000 / (10000 × 11) = 909 ms.
                    timeDelay = (uint)((Convert.ToInt64(recordedValues.First().Value.TimeStampTics.Last()) - Convert.ToInt64(recordedValues.First().Value.TimeStampTics.First())) / (10000 * maxDataCount));
                }
                else
                {
                    // With one timestamp or none, no span can be measured, so one row per second
                    // is assumed.
                    timeDelay = 1000; // Default value ,incase of having no values set the timeInterval as 1 second
                }
            }
            catch(Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: exception), LogLevel.Warning);
                timeDelay = 1000;
            }

            // The graph timer then ticks once per recorded row.
            _timer.Interval = TimeSpan.FromMilliseconds(timeDelay);

            // Cancelling first stops an earlier loop before its token source is replaced. Setting
            // the event makes sure the new loop does not start paused.
            _playbackCancellationToken?.Cancel();
            _playbackCancellationToken = new CancellationTokenSource();
            _playbackManualResetEvent.Set();
            _dMLGridViewVM.CurrentTimeSpan = TimeSpan.Zero;
            Task.Run(() => PlaybackLoop(_playbackCancellationToken.Token));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Converts the elapsed play time into a row index and pushes that row to the UI on the
        /// dispatcher whenever the index changes. Time moves only in whole seconds, so with a 909
        /// ms delay the index goes 9000 / 909 = 9, then 10000 / 909 = 11, and row 10 is never
        /// drawn. Wait throws OperationCanceledException when the token is cancelled while waiting.
        /// </summary>
        private async Task PlaybackLoop(CancellationToken token)
        {
            const string functionName = nameof(PlaybackLoop);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName), LogLevel.Verbose);
            try
            {
                while (!token.IsCancellationRequested || playingRecording)
                {
                    _playbackManualResetEvent.Wait(token);

                    int currentIndex = (int)(_dMLGridViewVM.CurrentTimeSpan.TotalMilliseconds / timeDelay);

                    // Indexes at or past maxDataCount are never drawn, so the last row stays on
                    // screen until playback stops.
                    if (currentIndex != _currentSeekIndex && currentIndex < maxDataCount)
                    {
                        _currentSeekIndex = currentIndex;
                        await Application.Current.Dispatcher.InvokeAsync(() => UpdateMonitoringParametersUI(_currentSeekIndex));
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, functionName, exception: ex), LogLevel.Warning);
            }
            // However the loop ends, the playback state is reset on the UI thread.
            Application.Current.Dispatcher.Invoke(StopPlayback);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Shows one recorded row: each listed parameter is marked as monitored, and its display
        /// value is set from the recorded entry whose key equals its display name without
        /// parentheses. Parameters with no entry keep their value.
        /// </summary>
        private void UpdateMonitoringParametersUI(int index)
        {
            const string _functionName = nameof(UpdateMonitoringParametersUI);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(index), Value = index, Type = "int" } }), LogLevel.Verbose);

            foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
            {
                if (!parameter.IsMonitoring)
                {
                    parameter.IsMonitoring = true;
                }
                string _currentItemDescription = parameter.ReferredParameter.DisplayName.Replace("(", "").Replace(")", "");

                if (recordedItems.TryGetValue(_currentItemDescription, out LiveDataReading val))
                {
                    parameter.ReferredParameter.DisplayValue = val.LiveDataItemData[index];
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }
        /// <summary>
        /// Resets the playback flags, stops the graph timer, cancels the loop and detaches the list
        /// handler. CommandManager.InvalidateRequerySuggested makes WPF re-query CanExecute, so
        /// Play, Pause and Open refresh their enabled state.
        /// </summary>
        private void StopPlayback()
        {
            const string _functionName = nameof(StopPlayback);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);
            playingRecording = false;
            IsPauseRecordData = false;
            _timer.Stop();
            _playbackCancellationToken?.Cancel();
            _dMLGridViewVM.MonitoringParameters.CollectionChanged -= MonitoringParameters_CollectionChanged;
            CommandManager.InvalidateRequerySuggested();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Turns the settings' rate into milliseconds by matching the localized time frame: ×1 for
        /// ms, ×1000 for s, ×60000 for min, ×3600000 for hours. Real time and unknown frames give
        /// 0. A rate of 5 in seconds gives 5000. The product is an int, so hour values above 596
        /// exceed its range.
        /// </summary>
        private int GetSampleRate()
        {
            const string _functionName = nameof(GetSampleRate);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
            if (_dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame == Convert.ToString(Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue{Type = "int",Value = Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) }), LogLevel.Verbose);
                return Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate);
            }
            if (_dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame == Convert.ToString(Application.Current.Resources["USER_SAMPLE_RATE_SEC"]))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue { Type = "int", Value = Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) * 1000 }), LogLevel.Verbose);
                return Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) * 1000;
            }
            if (_dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame == Convert.ToString(Application.Current.Resources["USER_SAMPLE_RATE_MIN"]))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue { Type = "int", Value = Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) * 60000 }), LogLevel.Verbose);
                return Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) * 60000;
            }
            if (_dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame == Convert.ToString(Application.Current.Resources["USER_SAMPLE_RATE_HOURS"]))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue { Type = "int", Value = Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) * 3600000 }), LogLevel.Verbose);
                return Convert.ToInt32(_dMLGridViewVM.MonitoringSettings.SampleRate) * 3600000;
            }
            if (_dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame == Convert.ToString(Application.Current.Resources["REAL_TIME"]))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue { Type = "int", Value = 0 }), LogLevel.Verbose);
                return 0;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue { Type = "int", Value = 0 }), LogLevel.Verbose);
            return 0;
        }

        /// <summary>
        /// Play is disabled during playback and needs at least one monitoring parameter.
        /// </summary>
        private bool CanExecute_PlayStop(object obj)
        {
            if (playingRecording)
            {
                return false;
            }
            return _dMLGridViewVM != null && _dMLGridViewVM.MonitoringParameters != null && _dMLGridViewVM.MonitoringParameters.Count() > 0;
        }

        /// <summary>
        /// Shows the graph view with six items per page, which selects the AllGraphElements branch
        /// of MonitorParameterUpdate. A new dashboard is built each time, and the field is updated
        /// so reference checks match it.
        /// </summary>
        private void Execute_TiledView(object obj)
        {
            const string _functionName = nameof(Execute_TiledView);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>{new Argument { Name = nameof(obj), Value = obj, Type = "object" } }), LogLevel.Verbose);

            GridViewButtonVisibility = Visibility.Visible;
            TileButtonVisibility = Visibility.Visible;
            GraphButtonVisibility = Visibility.Visible;

            _dMLGridViewVM.Pagination.ItemsPerPage = 6;

            _dMLGraphDashboard = new DMLGraphDashboard();
            ContentToDisplay = _dMLGraphDashboard;
            IsTileViewSelected = false;
            IsGraphViewSelected = true;
            IsGridViewSelected = false;
            IsPlayStop = false;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        private bool CanExecute_TiledView(object obj)
        {
            return _dMLGridViewVM != null && _dMLGridViewVM.MonitoringParameters != null && _dMLGridViewVM.MonitoringParameters.Count() > 0;
        }

        /// <summary>
        /// Hides every button but Stop, opens the temporary files and headers through RecordData,
        /// creates the sample queues and starts the background writer, all behind a progress
        /// dialog. It then runs PlayStop, which takes the recording branch and subscribes to read
        /// completion. If RecordData returns false, nothing is recorded but PlayStop still starts
        /// ordinary monitoring.
        /// </summary>
        private async void Execute_Record(object obj)
        {
            const string functionName = nameof(Execute_Record);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, args), LogLevel.Verbose);

            }
            _dMLGridViewVM.Time = TimeSpan.Zero.ToString(@"hh\:mm\:ss");
            ZenvivanDialogService _dialogService = new ZenvivanDialogService();
            ZenvivanDialogContextViewModel contxt = new ZenvivanDialogContextViewModel(
            Application.Current.Resources["READSCMDATA"].ToString(),
            MessageType.None,
            ResultSelectionOptions.None,
            DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            contxt.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();

            IDialog dialog = _dialogService.CreateDialog(contxt);

            Task<bool> waitTaskMonitor = Task.Factory.StartNew(() =>
            {
                try
                {
                    GridViewButtonVisibility = Visibility.Collapsed;
                    TileButtonVisibility = Visibility.Collapsed;
                    GraphButtonVisibility = Visibility.Collapsed;
                    RecordButtonVisibility = Visibility.Collapsed;
                    PlaystopButtonVisibility = Visibility.Collapsed;
                    OpenButtonVisibility = Visibility.Collapsed;
                    StopButtonVisibility = Visibility.Visible;

                    if (RecordData())
                    {
                        IsRecording = true;
                        _dMLGridViewVM.IsRecording = true;
                        // The queues are cleared and recreated before the writer starts, because
                        // the writer enumerates the keys once to build its header row.
                        _recordedValues.Clear();
                        LogActiveParametersForRecording();

                        // The flag is set before the task starts, so the loop does not exit at
                        // once.
                        _keepWriterThreadAlive = true;
                        // Stop waits for this writer, not for the one of an earlier recording.
                        _recordEmptyManualResetEvent.Reset();
                        Task.Run(async () =>
                        {
                            await WriteRecordedValuesAsync();
                        });
                    }
                }
                finally
                {
                    contxt.Result = DialogResult.OK;
                }


                return true;
            });

            dialog.ShowDialog();
            await waitTaskMonitor;

            // Runs after the dialog closes, when IsRecording is already true, so PlayStop takes
            // its recording branch.
            PlayStopClicked.Execute(null);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// The ?: takes the whole &amp;&amp; chain as its condition. Recording is allowed only with
        /// parameters present, a connection view model, a connected item and a controller whose
        /// comm type is not OTA.
        /// </summary>
        private bool CanExecute_Record(object obj)
        {
            return _dMLGridViewVM != null && _dMLGridViewVM.MonitoringParameters != null && _dMLGridViewVM.MonitoringParameters.Count() > 0
                && _connectionViewModel != null ? _connectionViewModel.ConnectedItem != null && CommType.OTA != _connectionViewModel.ConnectedItem.System.Controller.CommType : false;
        }

        /// <summary>
        /// Shows the tile view with eight items per page. During file playback the Record button
        /// stays hidden.
        /// </summary>
        private void Execute_TileView(object parameter)
        {
            const string _functionName = nameof(Execute_TileView);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>{new Argument { Name = nameof(parameter), Value = parameter, Type = "object" } }), LogLevel.Verbose);
            GridViewButtonVisibility = Visibility.Visible;
            TileButtonVisibility = Visibility.Visible;
            GraphButtonVisibility = Visibility.Visible;

            _dMLGridViewVM.Pagination.ItemsPerPage = 8;
            
            ContentToDisplay = _dmlTileView;
            IsTileViewSelected = true;
            IsGraphViewSelected = false;
            IsGridViewSelected = false;
            IsPlayStop = false;
        
            if(_dMLGridViewVM.IsRecordFilePlay)
            {
                RecordButtonVisibility = Visibility.Collapsed;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        private bool CanExecute_TileView(object commandParameter)
        {
            return _dMLGridViewVM != null && _dMLGridViewVM.MonitoringParameters != null && _dMLGridViewVM.MonitoringParameters.Count() > 0;
        }

        /// <summary>
        /// Shows the grid view with eight items per page. Stop, disconnect and Open call it as
        /// well, and during file playback it keeps Record hidden.
        /// </summary>
        private void Execute_GridView(object parameter)
        {
            const string _functionName = nameof(Execute_GridView);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>{new Argument { Name = nameof(parameter), Value = parameter, Type = "object" } }), LogLevel.Verbose);
            GridViewButtonVisibility = Visibility.Visible;
            TileButtonVisibility = Visibility.Visible;
            GraphButtonVisibility = Visibility.Visible;
            _dMLGridViewVM.Pagination.ItemsPerPage = 8;
            
            ContentToDisplay = _dmlGridView;
            IsTileViewSelected = false;
            IsGraphViewSelected = false;
            IsGridViewSelected = true;
            IsPlayStop = false;
            if (_dMLGridViewVM.IsRecordFilePlay)
            {
                RecordButtonVisibility = Visibility.Collapsed;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        private bool CanExecute_GridView(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Opens both temporary writers and builds both in-memory headers. Each header has eight
        /// metadata lines followed by the total-time placeholder line. Any exception gives false,
        /// and the caller then records nothing.
        /// </summary>
        private bool RecordData()
        {
            const string _functionName = nameof(RecordData);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);
            DateTime dateTime = DateTime.Now;
            // Built with dashes in the time part, so the stamp can go into a file name, for
            // example "<year>-<month>-<day> <hour>-<minute>-<second>".
            string _timestamp = dateTime.Year.ToString("0000") + "-" + dateTime.Month.ToString("00") + "-" + dateTime.Day.ToString("00") + " " + dateTime.Hour.ToString("00") + "-" + dateTime.Minute.ToString("00") + "-" + dateTime.Second.ToString("00");
            bool _returnvalue;

            try
            {
                _saveFolderEngineering = EvsaNia.Common.GlobalData.SaveFolderEngineering;
                _saveFolder = EvsaNia.Common.GlobalData.SaveFolder;
                _newFileName = ("DML " + _timestamp + ".txt").Trim();
                _newEngineeringFileName = ("DML " + _timestamp + ".txt").Trim();

                if (!Directory.Exists(_saveFolderEngineering))
                {
                    Directory.CreateDirectory(_saveFolderEngineering);
                }
                if (!Directory.Exists(_saveFolder))
                {
                    Directory.CreateDirectory(_saveFolder);
                }

                // Formatted with the current culture's default date and time pattern.
                string startTime = DateTime.Now.ToString();

                // Initialize file for file for raw monitoring data
                _pathToRecordedFileIncludingName = Path.Combine(_saveFolder, _newFileName);
                _streamWriterRecFile = File.CreateText(_pathToRecordedFileIncludingName);

                //Prepare text file headers
                _stringBuilderRecFileHeader.Clear();
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["LOGGING_START_DATE_TIME"].ToString() + "," + startTime);
                // SelectedSyStem returns the connected system's title, so the file records the
                // system that was connected at the start.
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["SYSTEM_NAME"].ToString() + "," + SelectedSyStem);
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["DESTINATION_FILE_PATH"].ToString() + "," + _saveFolder);
                // Every step is null-conditional, so a missing view model or settings leaves the
                // value after the comma empty.
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["SAMPLING_RATE"].ToString() + "," + ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty)?.MonitoringSettings?.SampleRate.ToString());
                // Commas in the time-zone name become "/", so the line stays two cells, which is
                // what Execute_Open treats as metadata.
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["USER_TIMEZONE"].ToString() + "," + TimeZoneInfo.Local.DisplayName.ToString().Replace(",", "/"));
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["FEATURE_TYPE"].ToString() + ",DML");
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["FILE_TYPE"].ToString() + ",.Rec");
                _stringBuilderRecFileHeader.AppendLine(Application.Current.Resources["TOOL_VERSION"].ToString() + "," + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

                // Initialize file for External csv format raw monitoring data
                _pathToRecordedEngineeringFileIncludingName = Path.Combine(_saveFolderEngineering, _newEngineeringFileName);
                _streamWriterExternalCSVFile = File.CreateText(_pathToRecordedEngineeringFileIncludingName);

                //Prepare file headers
                _stringBuilderExternalCSVHeader.Clear();
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["LOGGING_START_DATE_TIME"].ToString() + "," + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["SYSTEM_NAME"].ToString() + "," + SelectedSyStem);
                // The CSV header has a placeholder line here instead of a path. It becomes the
                // folder the user picks when saving.
                _stringBuilderExternalCSVHeader.AppendLine(_defaultDestinationFilePathPlaceHolder);
                // A rate of "0" or none is written as the localized real-time text, or "Real Time"
                // when the resource is missing. Otherwise the rate is followed by the last word of
                // the time frame, so rate 5 with frame "per sec" gives "5 sec".
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["SAMPLING_RATE"].ToString() + "," + ((ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty)?.MonitoringSettings?.SampleRate ?? "0") == "0" ? Convert.ToString(Application.Current.Resources["REAL_TIME"])??"Real Time" : ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty)?.MonitoringSettings?.SampleRate+" "+ ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty)?.MonitoringSettings?.SampleRateTimeFrame?.Split(' ').LastOrDefault()));
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["USER_TIMEZONE"].ToString() + "," + TimeZoneInfo.Local.DisplayName.ToString().Replace(",", "/"));
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["FEATURE_TYPE"].ToString() + ",DML");
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["FILE_TYPE"].ToString() + ",.CSV");
                _stringBuilderExternalCSVHeader.AppendLine(Application.Current.Resources["TOOL_VERSION"].ToString() + "," + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

                // The placeholder is appended last, so it is the ninth header line in both files.
                _stringBuilderRecFileHeader.AppendLine(_defaultTotalTimeLinePlaceHolder);
                _stringBuilderExternalCSVHeader.AppendLine(_defaultTotalTimeLinePlaceHolder);
                
                _returnvalue = true;
            }
            catch
            {
                _returnvalue = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue{Type = "bool", Value = _returnvalue }), LogLevel.Verbose);
            return _returnvalue;
        }

        /// <summary>
        /// Creates one empty queue per named monitoring parameter. Parameters sharing a Name share
        /// one queue, and null names are skipped, the same filter DMLService_ReadCompleted uses.
        /// </summary>
        private void LogActiveParametersForRecording()
        {
            const string _functionName = nameof(LogActiveParametersForRecording);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);
            
            foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
            {
                if (parameter != null && parameter.Name != null)
                {
                    if (!_recordedValues.ContainsKey(parameter.Name))
                        _recordedValues.Add(parameter.Name, new ConcurrentQueue<(string Value, string NumericalValue, string EpochTime, string Date, string Time)>());
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Waits behind a progress dialog until the writer signals, then asks where to save. On OK
        /// it writes the CSV with its patched header and copies the engineering data after it. It
        /// then writes a .rec of the same base name into the recording folder and deletes both
        /// temporary files. On Cancel it deletes both temporary files and keeps nothing.
        /// </summary>
        private void WriteValuesToFile()
        {
            const string _functionName = nameof(WriteValuesToFile);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);
            try
            {
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(
                Application.Current.Resources["EXTRACTINGDATAFROMFILE"].ToString(),
                MessageType.None,
                ResultSelectionOptions.None,
                DialogResult.None)
                {
                    DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(),
                    ShowProgress = true,
                    IsProgressIndeterminate = true
                };

                IDialog dialog = _dialogService.CreateDialog(dialogContext);

                Task.Run(() =>
                {
                    try
                    {
                        // No timeout: the dialog stays until the writer's finally block sets the
                        // event.
                        _recordEmptyManualResetEvent.WaitOne();
                    }
                    finally
                    {
                        dialogContext.Result = DialogResult.OK;
                    }
                });

                dialog.ShowDialog();

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    InitialDirectory = _saveFolderEngineering,
                    Title = Application.Current.Resources["SAVEFILE"].ToString(),
                    Filter = "CSV (*.csv)|*.csv",
                    FileName = _newFileName.Replace(".txt", ".csv")
                };
                var result = saveFileDialog.ShowDialog();

                if (result == true)
                {
                    // Copy header with engineering format to file
                    string userFilePath = Path.GetFileName(saveFileDialog.FileName);
                    // The .rec goes into the recording folder, not the folder the user picked.
                    // Picking "trial.csv" anywhere produces "trial.rec" in GlobalData.SaveFolder.
                    string recordedFileName = Path.Combine(Path.GetDirectoryName(_pathToRecordedFileIncludingName), Path.ChangeExtension(userFilePath, ".rec"));

                    // The save dialog has already asked before replacing an existing file, and the
                    // .rec header takes its total log time from here either way.
                    {
                        // User selected csv file
                        UpdateTotalLogTimeAndDestinationPathInHeader(Application.Current.Resources["DESTINATION_FILE_PATH"].ToString() + "," + Path.GetDirectoryName(saveFileDialog.FileName));
                        // After both headers are patched, the CSV is created or truncated, the
                        // trimmed header is written, and then the engineering temporary file's
                        // bytes are copied after it.
                        using (FileStream tempFile = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(tempFile))
                            {
                                // TrimEnd removes the line break left by the last AppendLine, so
                                // exactly one line break separates header and data.
                                sw.Write(_stringBuilderExternalCSVHeader.ToString().TrimEnd());
                                sw.WriteLine();
                                // StreamWriter buffers text, and the copy writes straight to the
                                // underlying stream. Without this flush the header would land
                                // after the data.
                                sw.Flush();
                                using (FileStream originalFileStream = new FileStream(_pathToRecordedEngineeringFileIncludingName, FileMode.Open, FileAccess.Read))
                                {
                                    originalFileStream.CopyTo(tempFile);
                                }
                            }
                        }

                        File.Delete(_pathToRecordedEngineeringFileIncludingName);

                    }

                    //User selected rec file
                    using (FileStream tempFile = new FileStream(recordedFileName, FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(tempFile))
                        {
                            // The .rec header already holds the real total log time, and its
                            // destination line kept the recording folder, since it never had a
                            // placeholder.
                            sw.Write(_stringBuilderRecFileHeader.ToString().TrimEnd());
                            sw.WriteLine();
                            sw.Flush();
                            using (FileStream originalFileStream = new FileStream(_pathToRecordedFileIncludingName, FileMode.Open, FileAccess.Read))
                            {
                                originalFileStream.CopyTo(tempFile);
                            }
                        }
                    }

                    File.Delete(_pathToRecordedFileIncludingName);

                }
                else
                {
                    // Cancelling the save dialog deletes both temporary files, so nothing of the
                    // recording is kept.
                    File.Delete(_pathToRecordedFileIncludingName);
                    File.Delete(_pathToRecordedEngineeringFileIncludingName);
                }
            }
            catch (IOException ioException) when (ioException.HResult == -2147024784) // disk full
            {                //Add file disk full log to Activity log
                // As in the writer, a full disk gets its own message and the NoSpace error code.
                string headerMsg = string.Empty;
                headerMsg = Application.Current.Resources["NO_DISK_SPACE"].ToString();
                var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                contxt.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)DMLErrorCodes.NoSpace;
                //Add error_code log to Activity log
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                _dialogService.CreateDialog(contxt).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ioException), LogLevel.Warning);
            }
            catch (IOException ioException)
            {
                // Other I/O failures, such as a temporary file that is missing or still locked,
                // get the general I/O message.
                string headerMsg = string.Empty;
                headerMsg = Application.Current.Resources["COMMON_IO_EXCEPTION"].ToString();
                var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                contxt.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)DMLErrorCodes.IOException;
                //Add error_code log to Activity log
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                _dialogService.CreateDialog(contxt).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ioException), LogLevel.Warning);
            }
            catch (UnauthorizedAccessException ex)
            {//Add file disk Error log to Activity log
                // Missing write permission on either folder gets the NoPermission message.
                string headerMsg = string.Empty;
                headerMsg = Application.Current.Resources["NO_DISK_PERMISSION"].ToString();
                var contxt = new ZenvivanDialogContextViewModel(headerMsg, MessageType.Warn, ResultSelectionOptions.OK, DialogResult.OK);
                contxt.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)DMLErrorCodes.NoPermission;
                //Add error_code log to Activity log
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("DataMonitor", headerMsg, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                _dialogService.CreateDialog(contxt).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ex), LogLevel.Warning);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: e), LogLevel.Warning);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Returns the Unit of the first monitoring parameter whose Name matches, or an empty
        /// string when none does.
        /// </summary>
        private string GetUnitsForItem(string item)
        {
            const string _functionName = nameof(GetUnitsForItem);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(item), Value = item, Type = "string" } }), LogLevel.Verbose);
            }
            string _returnVal = "";
            foreach (DMLParameterViewModel parameter in _dMLGridViewVM.MonitoringParameters)
            {
                if (parameter.Name == item)
                {
                    _returnVal = parameter.Unit;
                    break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName, returnValue: new ReturnValue { Type = "string", Value = _returnVal }), LogLevel.Verbose);
            return _returnVal;
        }

        /// <summary>
        /// On each graph-timer tick, appends the current value of every plotted parameter, but only
        /// while the graph dashboard is shown. Six items per page feeds one series per graph
        /// element, four per page feeds four series per single view, and any other page size adds
        /// nothing.
        /// </summary>
        protected void MonitorParameterUpdate(object sender, EventArgs e)
        {
            const string _functionName = nameof(MonitorParameterUpdate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument>
                {
                    new Argument { Name = nameof(sender), Value = sender, Type = "object" },
                    new Argument { Name = nameof(e), Value = e, Type = nameof(EventArgs) }
                }), LogLevel.Verbose);
            }

            if (_contentToDisplay == _dMLGraphDashboard)
            {
                if (_dMLGridViewVM.Pagination.ItemsPerPage == 6)
                {
                    foreach (DMLGraphViewElementViewModel graphViewElementViewModel in _dMLGridViewVM.Pagination.AllGraphElements)
                    {
                        if(graphViewElementViewModel != null)
                        {
                            AddObservableValue(graphViewElementViewModel.GraphParameter, graphViewElementViewModel.observableValues);
                        }
                    }
                }
                else if (_dMLGridViewVM.Pagination.ItemsPerPage == 4)
                {
                    foreach (DMLGraphViewSingleViewModel singleViewModel in _dMLGridViewVM.Pagination.SingleGraphElementsViewModels)
                    {
                        if(singleViewModel != null)
                        {
                            AddObservableValue(singleViewModel.GraphParameter1, singleViewModel.observableValues1);
                            AddObservableValue(singleViewModel.GraphParameter2, singleViewModel.observableValues2);
                            AddObservableValue(singleViewModel.GraphParameter3, singleViewModel.observableValues3);
                            AddObservableValue(singleViewModel.GraphParameter4, singleViewModel.observableValues4);
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// A parameter that is missing, not a DMLParameterViewModel, or not parseable as a double
        /// is plotted as 0, so every series gains exactly one point per tick.
        /// </summary>
        private void AddObservableValue(IDragableItem parameter, ObservableCollection<double> observableValues)
        {
            const string _functionName = nameof(AddObservableValue);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName, new List<Argument> { new Argument { Name = nameof(parameter), Value = parameter, Type = nameof(DMLParameterViewModel) } ,
                                                                    new Argument { Name = nameof(observableValues), Value = observableValues, Type = "ObservableCollection<double>" } }), LogLevel.Verbose);
            }

            if (observableValues != null)
            {
                if (parameter != null && parameter is DMLParameterViewModel dmlParameter && double.TryParse(dmlParameter.Value, out double numericValue))
                {
                    observableValues.Add(numericValue);
                }
                else
                {
                    observableValues.Add(0);
                }

                // One point is added per call, so removing one keeps the series at maxDataPoints.
                if (observableValues.Count() > maxDataPoints)
                {
                    observableValues.RemoveAt(0);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Fills the header placeholders from the grid view model's Time text. The rec header gets
        /// "label,hh:mm:ss", which Execute_Open parses. The CSV header adds the format text after a
        /// space, which CreateRecFromCsv strips when converting back.
        /// </summary>
        private void UpdateTotalLogTimeAndDestinationPathInHeader(string UserSelectedFilePath)
        {
            const string _functionName = nameof(UpdateTotalLogTimeAndDestinationPathInHeader);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, _functionName), LogLevel.Verbose);
            try
            {
                var updateObjAsString = Application.Current.Resources["TOTAL_LOG_TIME"] + "," + _dMLGridViewVM.Time;
                var updateObjValueAsString = Application.Current.Resources["TOTAL_LOG_TIME"] + "," + _dMLGridViewVM.Time + " " + Application.Current.Resources["TOTAL_LOG_TIME_FORMAT"];

                // StringBuilder.Replace changes every occurrence. Once replaced, the placeholders
                // are gone, so a second call would change nothing.
                _stringBuilderRecFileHeader.Replace(_defaultTotalTimeLinePlaceHolder, updateObjAsString);
                _stringBuilderExternalCSVHeader.Replace(_defaultDestinationFilePathPlaceHolder, UserSelectedFilePath);
                _stringBuilderExternalCSVHeader.Replace(_defaultTotalTimeLinePlaceHolder, updateObjValueAsString);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred ", _className, _functionName, exception: ex), LogLevel.Warning);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, _functionName), LogLevel.Verbose);
        }
    }
}
