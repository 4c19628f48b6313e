/*
 * Collects fault and alarm rows for the FCC unit and six modules (SSA and SSB, three each) into
 * per-unit ErrorViewModel panels, and keeps a running message log of which ones turned active.
 * PopulateRowSection routes each feature section by its ID into a fault or alarm panel.
 * ActiveFaultsAndAlarms then scans that panel, records rows whose DisplayValue is "1" and
 * subscribes to each parameter's change event. Parameter_PropertyChanged keeps
 * DetectedFaultsAndAlarms in step as values turn to "1" or "0", and appends each new activation to
 * ErrorList on the UI thread. DetectedFaultsAndAlarms is shared by the change handler and the
 * clear command under detectedFaultsLock, while ErrorList is a history that only the clear command
 * trims back to the active set.
 */
using Applications.Core;
using FendeDex.Models;
using BaseServices.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// GalrotecFeature, inherited from BaseGalrotecFeatureViewModel, supplies the sections that
    /// PopulateRowSection reads.
    /// </summary>
    public class ErrorMainViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "ErrorMainViewModel";
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Guards DetectedFaultsAndAlarms, which the change handler can touch from a background
        /// thread while the clear command reads it on the UI thread.
        /// </summary>
        private readonly object detectedFaultsLock = new object();

        #region Getters & Setters
        /// <summary>
        /// Each ErrorViewModel holds a fault panel and an alarm panel, filled from a pair of
        /// section IDs, here FCCFAULT and FCCALARM; the six module properties below follow the same
        /// pattern.
        /// </summary>
        private ErrorViewModel fCCErrorViewModel;
        public ErrorViewModel FCCErrorViewModel
        {
            get { return fCCErrorViewModel; }
            set { SetPropertyValue(ref fCCErrorViewModel, value); }
        }
        
        private ErrorViewModel sSAModule1ErrorViewModel;
        public ErrorViewModel SSAModule1ErrorViewModel
        {
            get { return sSAModule1ErrorViewModel; }
            set { SetPropertyValue(ref sSAModule1ErrorViewModel, value); }
        }

        private ErrorViewModel sSAModule2ErrorViewModel;
        public ErrorViewModel SSAModule2ErrorViewModel
        {
            get { return sSAModule2ErrorViewModel; }
            set { SetPropertyValue(ref sSAModule2ErrorViewModel, value); }
        }


        private ErrorViewModel sSAModule3ErrorViewModel;
        public ErrorViewModel SSAModule3ErrorViewModel
        {
            get { return sSAModule3ErrorViewModel; }
            set { SetPropertyValue(ref sSAModule3ErrorViewModel, value); }
        }


        private ErrorViewModel sSBModule1ErrorViewModel;
        public ErrorViewModel SSBModule1ErrorViewModel
        {
            get { return sSBModule1ErrorViewModel; }
            set { SetPropertyValue(ref sSBModule1ErrorViewModel, value); }
        }


        private ErrorViewModel sSBModule2ErrorViewModel;
        public ErrorViewModel SSBModule2ErrorViewModel
        {
            get { return sSBModule2ErrorViewModel; }
            set { SetPropertyValue(ref sSBModule2ErrorViewModel, value); }
        }


        private ErrorViewModel sSBModule3ErrorViewModel;
        public ErrorViewModel SSBModule3ErrorViewModel
        {
            get { return sSBModule3ErrorViewModel; }
            set { SetPropertyValue(ref sSBModule3ErrorViewModel, value); }
        }

        public ICommand ClearMessageCommand { get; set; }
        public ICommand HideFaultsCommand { get; set; }
        public ICommand ShowFaultsCommand { get; set; }

        /// <summary>
        /// Entries for parameters currently at "1". The change handler adds at most one entry per
        /// ParamID and removes it when the value turns to "0"; both it and the clear command take
        /// detectedFaultsLock around it.
        /// </summary>
        public List<DetectedFaultAndAlarm> DetectedFaultsAndAlarms { get; set; }
        /// <summary>
        /// TimeStamp keeps the formatted text from when the entry was added, so the clear command
        /// can rebuild log lines with the original activation time.
        /// </summary>
        public class DetectedFaultAndAlarm
        {
            public string ParamID { get; set; }
            public string Name { get; set; }
            public string TimeStamp { get; set; }
        }
        
        /// <summary>
        /// The constructor starts these three flags at true, true, false, and the hide/show command
        /// flips all three together. So, as long as only that command changes them, exactly one of
        /// the two buttons is visible at a time.
        /// </summary>
        private bool isFaultTabVisible;
        public bool IsFaultTabVisible
        {
            get { return isFaultTabVisible; }
            set { SetPropertyValue(ref isFaultTabVisible, value); }
        }
        
        private bool isHideFaultsButtonVisible;
        public bool IsHideFaultsButtonVisible
        {
            get { return isHideFaultsButtonVisible; }
            set { SetPropertyValue(ref isHideFaultsButtonVisible, value); }
        }

        private bool isShowFaultsButtonVisible;
        public bool IsShowFaultsButtonVisible
        {
            get { return isShowFaultsButtonVisible; }
            set { SetPropertyValue(ref isShowFaultsButtonVisible, value); }
        }

        /// <summary>
        /// Display log of "time - name" lines. Unlike DetectedFaultsAndAlarms, it is not pruned
        /// when a value returns to "0"; only the clear command trims it.
        /// </summary>
        private ObservableCollection<string> errorList;
        public ObservableCollection<string> ErrorList
        {
            get { return errorList; }
            set { SetPropertyValue(ref errorList, value); }
        }
        #endregion


        /// <summary>
        /// All seven unit panels and both collections are created here, before any section is read,
        /// because PopulateRowSection and the handlers write into them directly.
        /// </summary>
        public ErrorMainViewModel() : base()
        {
            var galrotecFeatureName = "ErrorMainViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entered ", _className, galrotecFeatureName));

            ClearMessageCommand = new RelayCommand(ExecuteClearMessageCommand, CanExecute_ClearMessageCommand);
            // The hide command toggles both ways, so the show button runs the same handler.
            HideFaultsCommand = new RelayCommand(ExecuteHideFaultsCommand, CanExecute_HideFaultsCommand);
            ShowFaultsCommand = HideFaultsCommand;
            IsFaultTabVisible = true;
            IsHideFaultsButtonVisible = true;
            IsShowFaultsButtonVisible = false;

            ErrorList = new ObservableCollection<string>();
            FCCErrorViewModel = new ErrorViewModel();
            SSAModule1ErrorViewModel = new ErrorViewModel();
            SSAModule2ErrorViewModel = new ErrorViewModel();
            SSAModule3ErrorViewModel = new ErrorViewModel();
            SSBModule1ErrorViewModel = new ErrorViewModel();
            SSBModule2ErrorViewModel = new ErrorViewModel();
            SSBModule3ErrorViewModel = new ErrorViewModel();
            DetectedFaultsAndAlarms = new List<DetectedFaultAndAlarm>();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, galrotecFeatureName));
        }

        /// <summary>
        /// Each section ID picks one fault or alarm panel. Rows are loaded into that panel's
        /// Parameters first and only then scanned, because ActiveFaultsAndAlarms reads the
        /// DataModelPanel entries that the load produced. Sections with any other ID are ignored.
        /// </summary>
        public override void PopulateRowSection()
        {
            var functionName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName));

            foreach (var section in GalrotecFeature.Sections)
            {
                switch (section.ID)
                {
                    case "FCCFAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, FCCErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(FCCErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "FCCALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, FCCErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(FCCErrorViewModel.AlarmParameters.Parameters);
                        break;

                    case "SSA1FAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSAModule1ErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(SSAModule1ErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "SSA1ALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSAModule1ErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(SSAModule1ErrorViewModel.AlarmParameters.Parameters);
                        break;

                    case "SSA2FAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSAModule2ErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(SSAModule2ErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "SSA2ALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSAModule2ErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(SSAModule2ErrorViewModel.AlarmParameters.Parameters);
                        break;

                    case "SSA3FAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSAModule3ErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(SSAModule3ErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "SSA3ALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSAModule3ErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(SSAModule3ErrorViewModel.AlarmParameters.Parameters);
                        break;

                    case "SSB1FAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSBModule1ErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(SSBModule1ErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "SSB1ALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSBModule1ErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(SSBModule1ErrorViewModel.AlarmParameters.Parameters);
                        break;

                    case "SSB2FAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSBModule2ErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(SSBModule2ErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "SSB2ALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSBModule2ErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(SSBModule2ErrorViewModel.AlarmParameters.Parameters);
                        break;

                    case "SSB3FAULT":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSBModule3ErrorViewModel.FaultParameters.Parameters);
                        ActiveFaultsAndAlarms(SSBModule3ErrorViewModel.FaultParameters.Parameters);
                        break;

                    case "SSB3ALARM":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSBModule3ErrorViewModel.AlarmParameters.Parameters);
                        ActiveFaultsAndAlarms(SSBModule3ErrorViewModel.AlarmParameters.Parameters);
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }

        /// <summary>
        /// Takes a snapshot of rows that are already at "1" and subscribes to their later changes.
        /// Unlike the change handler, it adds an entry for every active row without looking for an
        /// existing ParamID.
        /// </summary>
        public void ActiveFaultsAndAlarms(ObservableCollection<DataModelPanel> parameters)
        {
            var functionName = "ActiveFaultsAndAlarms";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "parameters", Value = parameters, Type = "ObservableCollection<DataModelPanel>"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName, args));
            }

            foreach (var model in parameters)
            {
                // The cast throws if a row is not a GalrotecStdRow.
                var alarmOrFault = (GalrotecStdRow)model.DataRow;
                // One timestamp per row, formatted as abbreviated month, day and year, then
                // 24-hour time; the same text goes into both the entry and the log line.
                string currentTime = DateTime.Now.ToString("MMM/dd/yyyy, HH:mm:ss");
                var param = alarmOrFault.Parameter as INotifyPropertyChanged;
                if (param != null)
                {
                    // Removing the handler before adding it keeps a single subscription per
                    // parameter, so scanning the same panel again does not make the handler fire
                    // twice per change.
                    param.PropertyChanged -= Parameter_PropertyChanged;
                    param.PropertyChanged += Parameter_PropertyChanged;
                }

                // Only the exact string "1" counts as active; any other display value leaves the
                // row out of both lists.
                if (alarmOrFault.Parameter.DisplayValue == "1")
                {
                    DetectedFaultsAndAlarms.Add(new DetectedFaultAndAlarm() 
                    { 
                        ParamID = alarmOrFault.Parameter.ID, 
                        Name = alarmOrFault.Parameter.DisplayName,
                        TimeStamp = currentTime
                    });
                    string alarm = $"{currentTime} - {alarmOrFault.Parameter.DisplayName}";
                    ErrorList.Add(alarm);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }

        /// <summary>
        /// Runs on whichever thread raises the parameter's PropertyChanged, which is why the shared
        /// list is locked and the log is updated through the dispatcher.
        /// </summary>
        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var functionName = "Parameter_PropertyChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
            {
                new Argument() { Name = "sender", Value = sender, Type = "object"},
                new Argument() { Name = "e", Value = e, Type = "PropertyChangedEventArgs"}
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName, args));
            }
            IParameter parameter = sender as IParameter;
            var currentTime = DateTime.Now.ToString("MMM/dd/yyyy, HH:mm:ss");
            // Only DisplayValue changes are acted on; any other property name falls through to the
            // exit log without raising a notification.
            if (e.PropertyName == "DisplayValue")
            {
                if (parameter.DisplayValue == "1")
                {
                    // isNewEntry carries the decision out of the lock, so the dispatcher call runs
                    // after the lock is released. Holding the lock while waiting on the UI thread
                    // could stall if the UI thread were inside the clear command waiting for the
                    // same lock.
                    bool isNewEntry = false;
                    lock (detectedFaultsLock)
                    {
                        // A parameter already listed is not added again. For example, if A reports
                        // "1" and then "1" again, the result is one entry and one log line.
                        if (!DetectedFaultsAndAlarms.Any(f => f.ParamID == parameter.ID))
                        {
                            DetectedFaultsAndAlarms.Add(new DetectedFaultAndAlarm() 
                            {
                                ParamID = parameter.ID,
                                Name = parameter.DisplayName,
                                TimeStamp = currentTime 
                            });
                            isNewEntry = true;
                        }
                    }
                    if (isNewEntry)
                    {
                        string error = $"{currentTime} - {parameter.DisplayName}";
                        // Update the ObservableCollection by calling the "Invoke" method of the Dispatcher (needed because it's being updated
                        // by a background thread)
                        Application.Current.Dispatcher.Invoke(() => 
                        { 
                            ErrorList.Add(error); 
                        });
                    }
                }
                else if (parameter.DisplayValue == "0")
                {
                    // Turning to "0" removes the active entry but leaves its line in ErrorList;
                    // that line only disappears at the next clear.
                    lock (detectedFaultsLock)
                    {
                        var deactivatedFault = DetectedFaultsAndAlarms.FirstOrDefault(f => f.ParamID == parameter.ID);
                        if (deactivatedFault != null)
                        {
                            DetectedFaultsAndAlarms.Remove(deactivatedFault);
                        }
                    }
                }

                // Raised for every DisplayValue change, including values other than "1" and "0".
                NotifyPropertyChanged(nameof(ErrorList));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }


        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanExecute_ClearMessageCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the log from the active set: every old line is dropped, then one line is added
        /// per entry still in DetectedFaultsAndAlarms, with its original timestamp. For example, if
        /// A and B were activated and A returned to "0", only B's line remains after a clear.
        /// Nothing happens when the log is already empty, even if active entries exist.
        /// </summary>
        private void ExecuteClearMessageCommand(object parameter)
        {
            var functionName = "ExecuteClearMessageCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "parameter", Value = parameter, Type = "object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName, args));
            }

            if (ErrorList.Count > 0)
            {
                ErrorList.Clear();
                lock (detectedFaultsLock)
                {
                    foreach (var fault in DetectedFaultsAndAlarms)
                    {
                        string error = $"{fault.TimeStamp} - {fault.Name}";
                        ErrorList.Add(error);
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }

        /// <summary>
        /// Always enabled; the same command serves both the hide and the show button.
        /// </summary>
        private bool CanExecute_HideFaultsCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Flips all three flags at once. Starting from the constructor's true, true, false, one
        /// call gives false, false, true, and the next call restores the start.
        /// </summary>
        private void ExecuteHideFaultsCommand(object parameter)
        {
            var functionName = "ExecuteHideFaultsCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "parameter", Value = parameter, Type = "object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName, args));
            }


            IsFaultTabVisible = !IsFaultTabVisible;
            IsHideFaultsButtonVisible = !IsHideFaultsButtonVisible;
            IsShowFaultsButtonVisible = !IsShowFaultsButtonVisible;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }
    }
}
