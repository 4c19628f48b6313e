using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using TELMERIO = RalviNex.Services.Features.DTSF;
using Reader = EltaNia.Services.DTSF;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// ViewModel for the Real-Time Clock service.
    /// Handles the logic for synchronizing the PC's time to the SCM's RTC, and vice versa.
    /// </summary>
    class RealTimeClockViewModel : ViewModel
    {
        #region Variable declarations

        private IConnectionViewModel _connectionViewModel;
        TELMERIO.RealTimeClockService _rtcService;

        private bool _isRTCEnable;
        private string _localTime;
        private string _localDate;
        private string _scmTime;
        private string _scmDate;
        private Visibility _areaVisible;
        private bool _isCheckBoxChecked;
        private string _syncTime;
        private bool _isRTCSet;
        private string _className = "RealTimeClockViewModel";
        private System.Timers.Timer _timer;
        private IDialog _delayIndicatoirDialog;
        private IDialog _dialog;
        private IDialogService _dialogService;
        #endregion Variable declarations

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RealTimeClockViewModel()
        {
            string functionName = "RealTimeClockViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", this._className, functionName), LogLevel.Verbose);
            // Without a registered connection view model, _connectionViewModel stays null and
            // LoadGrid never resolves the RTC service, so _rtcService is still null when it is
            // first used.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel instance))
            {
                this._connectionViewModel = instance;
            }
            // A registered dialog service is preferred so the host can supply its own dialogs;
            // otherwise a local ZenvivanDialogService is used.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogService))
            {
                this._dialogService = dialogService;
            }
            else
            {
                this._dialogService = new ZenvivanDialogService();
            }
            InitializeCommands();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, functionName), LogLevel.Verbose);
        }
        #endregion //Constructor

        #region Methods

        #region Command Accessors

        /// <summary>
        /// Command to set date and time manually.
        /// </summary>
        public ICommand SetDataAndTimeManuallyCommand { get; private set; }

        /// <summary>
        /// Command to synch the Real-Time Clock with the Windows system PC's time.
        /// </summary>
        public ICommand SyncWithPCTimeCommand { get; private set; }

        /// <summary>
        /// Command executes when the user navigates from the screen.
        /// </summary>
        public ICommand UnloadCommand { get; private set; }

        /// <summary>
        /// Command executes when the user navigates to the screen.
        /// </summary>
        public ICommand LoadCommand { get; private set; }
        #endregion Command Accessors

        #region Other Accessors

        /// <summary>
        /// Gets the time-zone for the PC
        /// </summary>
        public string TimeZone => TimeZoneInfo.Local.ToString();

        /// <summary>
        /// Gets/sets the ViewModel variable _syncTime which is displayed on  Real-Time Clock screen
        /// </summary>
        public string SyncTime
        {
            get { return this._syncTime; }
            set
            {
                SetPropertyValue(ref _syncTime, value);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel variable _localTime
        /// </summary>
        public string LocalTime
        {
            get { return this._localTime; }
            private set
            {
                SetPropertyValue(ref _localTime, value);
            }
        }

        /// <summary>
        /// Gets the ViewModel variable _localDate
        /// </summary>
        public string LocalDate
        {
            get { return this._localDate; }
            private set
            {
                SetPropertyValue(ref _localDate, value);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel variable _scmTime
        /// </summary>
        public string SCMTime
        {
            get { return this._scmTime; }
            private set
            {
                SetPropertyValue(ref _scmTime, value);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel variable _scmDate
        /// </summary>
        public string SCMDate
        {
            get { return this._scmDate; }

            private set
            {
                SetPropertyValue(ref _scmDate, value);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel variable _isRTCEnable.
        /// </summary>
        public bool IsEnableRTCCheckBoxEnabled
        {
            get { return this._isRTCEnable; }
            set
            {
                SetPropertyValue(ref _isRTCEnable, value);
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel variable _isCheckBoxChecked
        /// </summary>
        public bool IsEnableRTCCheckBoxChecked
        {
            get { return this._isCheckBoxChecked; }
            set
            {
                SetPropertyValue(ref _isCheckBoxChecked, value);
                // The setter runs side effects on every assignment, including LoadGrid setting it
                // to true, so the warning and visibility logic here applies to programmatic sets
                // as well as clicks.
                try
                {
                    if (_isCheckBoxChecked)
                    {
                        // The warning appears only when the controller reported its RTC as not
                        // enabled at load; if it was already set, the area is shown without
                        // prompting.
                        if (!_isRTCSet)
                        {

                            ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["SET_RTC_MESSAGE"].ToString(), MessageType.Warning, ResultSelectionOptions.Ok, DialogResult.OK)
                            {
                                DialogTitle = Application.Current.Resources["SET_RTC_TITLE"].ToString()
                            };
                            _dialog = this._dialogService.CreateDialog(dialogContext);
                            DialogResult result = _dialog.ShowDialog();
                        }
                        // Once checked, the checkbox is disabled, so the user cannot uncheck it
                        // from the screen; only setting the property to false re-enables it.
                        SetRTCAreaVisibility = Visibility.Visible;
                        IsEnableRTCCheckBoxEnabled = false;
                    }
                    else
                    {
                        IsEnableRTCCheckBoxEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.LogMeassage("IsCheckBoxChecked, Error:" + ex.Message, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Gets/sets the ViewModel variable _areaVisible.
        /// </summary>
        public Visibility SetRTCAreaVisibility
        {
            get { return this._areaVisible; }
            set
            {
                SetPropertyValue(ref _areaVisible, value);
            }
        }

        #endregion Other Accessors
        #region Member Methods
        /// <summary>
        /// Some commands are initialized to link with ICommands.
        /// </summary>
        private void InitializeCommands()
        {
            SetDataAndTimeManuallyCommand = new RelayCommand(ShowCalenderPopup);
            SyncWithPCTimeCommand = new RelayCommand(SynchWithPCTime);
            UnloadCommand = new RelayCommand(UnloadGrid); 
            LoadCommand = new RelayCommand(LoadGrid);
        }

        /// <summary>
        /// Method executes when Real-Time Clock screen is loaded.
        /// </summary>
        /// <param name="obj">Parameter is of 'object' type</param>
        private void LoadGrid(object obj)
        {
            string functionName = "LoadGrid";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argumentList = new List<Argument>
                {

                new Argument{ Name = "obj", Value =obj, Type="object"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, argumentList), LogLevel.Verbose);
            }

            // The RTC service is resolved once and then reused across later loads of the screen.
            if (this._rtcService == null && _connectionViewModel != null)
            {

                // ConnectedItem, System and SystemService are dereferenced without null checks,
                // and the casts use "as", so a missing feature or service yields null rather than
                // an exception here.
                Reader.IDTSFContainerService container = (this._connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("SPECIALFEATURES")) as Reader.IDTSFContainerService;
                this._rtcService = container?.GetService("SF_RealTimeClock") as TELMERIO.RealTimeClockService;
            }

            // Enablement is read again on every load, even when the service is reused, so the
            // screen reflects the controller's current state.
            this._isRTCSet = this._rtcService != null && this._rtcService.IsRTCEnable();

            // The true branch goes through the IsEnableRTCCheckBoxChecked setter, which shows the
            // RTC area and disables the checkbox.
            if (this._isRTCSet)
                IsEnableRTCCheckBoxChecked = true;
            else
            {
                // A box ticked on an earlier visit (RTC still not set) is unticked, as its area is hidden again.
                this.IsEnableRTCCheckBoxChecked = false;
                this.IsEnableRTCCheckBoxEnabled = true;
                this.SetRTCAreaVisibility = Visibility.Collapsed;
            }
            // A new timer is created on each load; UnloadGrid must stop it, or ticks keep reading
            // the controller after the screen is gone.
            this.SetTimer();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName), LogLevel.Verbose);
        }

        /// <summary>
        /// Method executes when Real-Time Clock screen is unloaded.
        /// </summary>
        /// <param name="obj">Parameter is of 'object' type</param>
        private void UnloadGrid(object obj)
        {
            // Stop is called before the reference is cleared so the timer does not keep firing
            // ticks.
            this._timer.Stop();
            this._timer = null;
        }

        /// <summary>
        /// Shows the Calender control inside a popup window.
        /// Allows the user to select a date and time for the RTC to be set to,
        /// and initiates the process of setting the time on the RTC.
        /// </summary>
        /// <param name="obj">Object</param>
        private async void ShowCalenderPopup(object obj)
        {
            CalenderViewmodel dialogContext = new CalenderViewmodel("", MessageType.Information, DialogResult.None);
            IDialogService dialogservice = new ZenvivanDialogService();
            DateTime systemTime = DateTime.Now.ToLocalTime();
            dialogContext.SDate = systemTime.Date;
            // "hh" gives a 12-hour value such as 03 for 15:00, and the AM/PM part goes into
            // SelectedTimeOfDay separately.
            dialogContext.Hours = systemTime.ToString("hh");
            dialogContext.Minutes = systemTime.Minute.ToString();
            dialogContext.Seconds = systemTime.Second.ToString();
            dialogContext.SelectedTimeOfDay = systemTime.ToString("tt");
            IDialog dialog = dialogservice.CreateDialog(dialogContext);

            var result = dialog.ShowDialog();

            if (result == DialogResult.Yes)
            {
                // The hour is rebuilt by parsing hours plus designator, for example "03" + "PM"
                // parses to hour 15, because the popup holds a 12-hour value.
                DateTime rtcValue = new DateTime(dialogContext.SDate.Year, dialogContext.SDate.Month,
                                dialogContext.SDate.Day, DateTime.Parse(dialogContext.Hours
                                + dialogContext.SelectedTimeOfDay).Hour, Convert.ToInt32(dialogContext.Minutes),
                                Convert.ToInt32(dialogContext.Seconds), DateTimeKind.Local);

                // Only a Yes result from the calendar dialog writes to the controller; any other
                // result discards the selection.
                await SetRTC(rtcValue);
            }
        }

        /// <summary>
        /// Sets the respective controller's Real Time Clock value.
        /// </summary>
        /// <param name="rtcValue">rtcValue to be set</param>
        private async Task<bool> SetRTC(DateTime rtcValue)
        {
            string functionName = "SetRTC";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argumentList = new List<Argument>
                {

                new Argument{ Name = "rtcValue", Value =rtcValue, Type="DateTime"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, argumentList), LogLevel.Verbose);
            }

            string dialogTitle = Application.Current.Resources["SEND_TO_SCM"].ToString();

            bool isWriteSuccessful = false;

            ZenvivanDialogContextViewModel dialogContext;
            ZenvivanDialogContextViewModel dialogOkCancel = new ZenvivanDialogContextViewModel(Application.Current.Resources["SAVE_RTC_MESSAGE"].ToString(), MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.Yes)
            {
                DialogTitle = Application.Current.Resources["SEND_TO_ECM"].ToString()
            };

            dialogOkCancel.OverrideButtonDisplayText(DialogResult.Yes, Application.Current.Resources["UI.DialogOptions.Continue"].ToString());
            dialogOkCancel.OverrideButtonDisplayText(DialogResult.No, Application.Current.Resources["UI.DialogOptions.Cancel"].ToString());

            _dialog = this._dialogService.CreateDialog(dialogOkCancel);
            DialogResult okSelected = _dialog.ShowDialog();

            // Any result other than Yes, such as No or closing the dialog, returns false without
            // writing.
            if (okSelected.Equals(DialogResult.Yes))
            {
                try
                {

                    dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["SEND_TO_SCM_MSG"].ToString(), MessageType.Information, ResultSelectionOptions.None, DialogResult.None)
                    {
                        DialogTitle = dialogTitle,
                        ShowProgress = true,
                        IsProgressIndeterminate = true,
                    };

                    IDialog dialog = this._dialogService.CreateDialog(dialogContext);

                    // The write runs on a worker thread so the modal progress dialog below can be
                    // shown and stay responsive while the controller is written.
                    Task<bool> task = Task.Run(async () =>
                    {
                        try
                        {
                            if (this._rtcService.WriteRTC(rtcValue))
                            {
                                isWriteSuccessful = true;
                                
                                // Setting Result closes the progress dialog; the finally block
                                // sets it again so the dialog also closes when the write fails or
                                // throws.
                                dialogContext.Result = DialogResult.OK;

                                ZenvivanDialogContextViewModel sucessMessege = new ZenvivanDialogContextViewModel(Application.Current.Resources["OP_SUCESS_MSG"].ToString(), MessageType.Warning, ResultSelectionOptions.Ok, DialogResult.None)
                                {
                                    DialogTitle = Application.Current.Resources["OP_SUCESS"].ToString()
                                };
                                sucessMessege.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                                _dialog = this._dialogService.CreateDialog(sucessMessege);
                                _ = _dialog.ShowDialog();
                            }
                        }
                        finally
                        {
                            dialogContext.Result = DialogResult.OK;
                        }

                        // The short delay follows the result change before the task completes, in
                        // the same order as the dialog is released.
                        await Task.Delay(10);
                        return true;
                    });

                    // ShowDialog blocks until the worker sets the dialog result, so the task is
                    // normally finished or nearly finished by the await.
                    dialog.ShowDialog();
                    await task;
                }
                catch (Exception e)
                {
                    MsgLogger.Instance.LogMeassage("ShowCalenderPopup:Error in setting RTC manually(). Error:" + e.Message, LogLevel.Error);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, functionName, null, new ReturnValue { Type = "bool", Value = isWriteSuccessful }), LogLevel.Verbose);
            // Returns true only when WriteRTC reported success; a cancelled prompt, a failed write
            // or an exception all give false.
            return isWriteSuccessful;
        }

        /// <summary>
        /// The timer updates the current time on the Venus panel every second.
        /// </summary>
        private void SetTimer()
        {
            // 1000 milliseconds PER second
            _timer = new System.Timers.Timer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so
            // every tick reads the controller off the UI thread.
            _timer.Elapsed += new ElapsedEventHandler(dispatcherTimer_Tick);
            // An interval of 1000 ms refreshes the displayed PC and controller clocks once per
            // second.
            _timer.Interval = 1000;
            _timer.Start();
        }

        /// <summary>
        /// The Tick function for the timer.
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="args">EventArgs</param>
        private void dispatcherTimer_Tick(object sender, ElapsedEventArgs args)
        {
            setDateTime();
        }

        /// <summary>
        /// Reads the RTC from the respective controller and updates the SCM time and date displayed on the Venus panel.
        /// </summary>
        private void setDateTime()
        {
            try
            {
                // Invariant culture keeps the 12-hour time and English day and month names
                // regardless of the PC's regional settings.
                this.LocalTime = System.DateTime.Now.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture);
                this.LocalDate = System.DateTime.Now.ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture);

                // Reading the RTC once before the actual reads is needed to get the current time.
                this._rtcService.GetRTCValue();

                // Time and date come from two separate reads, so near midnight they can come from
                // different moments, for example 11:59:59 PM with the next day's date.
                this.SCMTime = this._rtcService.GetRTCValue().ToString("hh:mm:ss tt", CultureInfo.InvariantCulture);
                this.SCMDate = this._rtcService.GetRTCValue().ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.LogMeassage("setDateTime(), Error:" + ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        ///  Command method to Synch Real Time Clock values on the respective controller with PC's time.
        /// </summary>
        /// <param name="parameter">object type parameter</param>
        private async void SynchWithPCTime(object parameter)
        {
            string functionName = "SynchWithPCTime";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> argumentList = new List<Argument>
                {

                new Argument{ Name = "parameter", Value =parameter, Type="object"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, argumentList), LogLevel.Verbose);
            }
 
            try
            {
                // The PC time is captured before the confirmation prompt, so the controller
                // receives the time at the click, not at the moment of writing.
                DateTime timeToSync = DateTime.Now;
                var response = await SetRTC(timeToSync);
                if (response)
                {
                    // SyncTime shows the captured PC time, and only after a reported successful
                    // write.
                    this.SyncTime = timeToSync.ToString("MM/dd/yyyy hh:mm:ss tt");
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.LogMeassage("SynchWithPCTime():Error in sync RTC, Error:" + ex.Message, LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", this._className, functionName), LogLevel.Verbose);
        }
        #endregion Member methods
        #endregion Methods
    }
}
