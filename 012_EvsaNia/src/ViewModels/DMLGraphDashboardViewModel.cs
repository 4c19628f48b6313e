/*
 * Holds pending graph display settings for a dashboard and switches between a tiled multi-graph
 * view and a single-graph view. Graph mode, data-point count and axis mode are copied from the
 * grid view model's MonitoringSettings in the constructor and then edited locally, while the
 * pending sample rate and time frame are kept on that grid view model itself. Apply writes all
 * five pending values into MonitoringSettings, shows an information dialog and re-runs the active
 * view command. Cancel copies the saved values back over the pending ones. Apply and Cancel are
 * enabled only while at least one pending value differs from MonitoringSettings.
 */
using Applications.Core;
using Common;
using Common.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class DMLGraphDashboardViewModel : Applications.Core.ViewModel
    {
        /// <summary>
        /// Pending graph mode, which may differ from MonitoringSettings.GraphMode until Apply or
        /// Cancel brings them back in line; the next two fields work the same way.
        /// </summary>
        private GraphMode graphMode;
        private NumberOfDataPoints numberOfDataPoints;
        private AxisMode axisMode;
        private DMLGridViewModel dMLGridViewVM;
        private object contentToDisplay;
        /// <summary>
        /// Starts true, but the constructor assigns IsGridEnabled, whose setter overwrites this
        /// with the inverse of the grid view model's IsRecordFilePlay.
        /// </summary>
        private bool _isGridEnabled = true;
        /// <summary>
        /// Both views are built once in the constructor, and the view commands switch
        /// ContentToDisplay between these same two instances rather than creating new ones.
        /// </summary>
        private readonly Views.DMLTiledView dmlTiledView;
        private readonly Views.DMLSingleGraphView dMLGraphViewSingle;

        /// <summary>
        /// Class name passed to every log message built in this class.
        /// </summary>
        private string _className = "DMLGraphDashboardViewModel";

        public GraphMode GraphMode
        {
            get { return graphMode; }
            set
            {
                SetPropertyValue(ref graphMode, value, true, "GraphMode", false);
            }
        }

        public bool IsGridEnabled
        {
            get
            {
                return _isGridEnabled;
            }
            // The assigned value is ignored: the field becomes the inverse of IsRecordFilePlay, so
            // the grid is enabled only while no record file is playing, whatever the caller
            // passes.
            set
            {
                _isGridEnabled = !dMLGridViewVM.IsRecordFilePlay;
                NotifyPropertyChanged("IsGridEnabled");
            }
        }
        /// <summary>
        /// Exposes the grid view model resolved in the constructor; the pending sample rate
        /// selections and the saved MonitoringSettings are reached through it.
        /// </summary>
        public DMLGridViewModel DMLGridViewVM
        {
            get { return dMLGridViewVM; }
            set
            {
                SetPropertyValue(ref dMLGridViewVM, value, true, "DMLGridViewVM", false);
            }
        }
        public NumberOfDataPoints NumberOfDataPoints
        {
            get { return numberOfDataPoints; }
            set
            {
                SetPropertyValue(ref numberOfDataPoints, value, true, "NumberOfDataPoints", false);
            }
        }
        public AxisMode AxisMode
        {
            get { return axisMode; }
            set
            {
                SetPropertyValue(ref axisMode, value, true, "AxisMode", false);
            }
        }
        #region Command Properties
        public ICommand ApplyCommand
        {
            get; set;
        }

        public ICommand CancelCommand
        {
            get; set;
        }

        public ICommand SingleGraphViewCommand
        {
            get;
            private set;
        }
        public ICommand MultiGraphViewCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the view instance currently shown; the view commands set it, and Apply compares it
        /// by reference to decide which command to re-run.
        /// </summary>
        public object ContentToDisplay
        {
            get { return contentToDisplay; }
            set
            {
                SetPropertyValue(ref contentToDisplay, value, true, "ContentToDisplay", false);
            }
        }
        #endregion

        //initialize a new instance of the DMLGraphDashboardView model
        public DMLGraphDashboardViewModel()
        {
            const string method = "DMLGraphDashboardViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Entered ", _className, method, null, null, null), LogLevel.DVLOG);

            // Resolved first because the next lines read its MonitoringSettings, and every later
            // step reads or writes through this instance.
            dMLGridViewVM = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);

            // Seeds the pending values from the saved settings, so these three do not by
            // themselves enable Apply or Cancel.
            GraphMode = dMLGridViewVM.MonitoringSettings.GraphMode;
            NumberOfDataPoints = dMLGridViewVM.MonitoringSettings.NumberOfDataPoints;
            AxisMode = dMLGridViewVM.MonitoringSettings.AxisMode;

            dmlTiledView = new Views.DMLTiledView();
            dMLGraphViewSingle = new Views.DMLSingleGraphView();

            ApplyCommand = new RelayCommand(Execute_ApplyCommand, CanExecute_ApplyCommand);
            CancelCommand = new RelayCommand(Execute_CancelCommand, CanExecute_CancelCommand);
            SingleGraphViewCommand = new RelayCommand(Execute_SingleGraphView, CanExecute_SingleGraphView);
            MultiGraphViewCommand = new RelayCommand(Execute_MultiGraphView, CanExecute_MultiGraphView);
            // Runs only after both views exist and the commands are created, so the dashboard
            // opens on the tiled view with six items per page.
            MultiGraphViewCommand.Execute(null);

            // Invokes the setter, which derives the state from IsRecordFilePlay and raises the
            // change notification; the value given here is not used.
            IsGridEnabled = dMLGridViewVM.IsRecordFilePlay;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Exiting ", _className, method, null, null, null), LogLevel.DVLOG);
        }

        /// <summary>
        /// Multi Graph View Command
        /// </summary>
        private bool CanExecute_MultiGraphView(object obj)
        {
            return true;
        }

        private void Execute_MultiGraphView(object obj)
        {
            const string method = "Execute_MultiGraphView";
            // The argument list is built only when DVLOG messages can be logged, while the exit
            // message is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DVLOG))
            {
                var _argParams = new List<Argument>
                {
                    new Argument { Name = $"{nameof(obj)}", Value = obj, Type = $"object"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Entered ", _className, method, _argParams, null, null), LogLevel.DVLOG);
            }
            // The tiled view pages six graphs at a time, against four for the single-graph view.
            dMLGridViewVM.Pagination.ItemsPerPage = 6;
            ContentToDisplay = dmlTiledView;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Exiting ", _className, method, null, null, null), LogLevel.DVLOG);
        }

        /// <summary>
        /// Single Graph View Command
        /// </summary>
        private bool CanExecute_SingleGraphView(object obj)
        {
            return true;
        }

        private void Execute_SingleGraphView(object obj)
        {
            const string method = "Execute_SingleGraphView";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DVLOG))
            {
                var _argParams = new List<Argument>
                {
                    new Argument { Name = $"{nameof(obj)}", Value = obj, Type = $"object"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Entered ", _className, method, _argParams, null, null), LogLevel.DVLOG);
            }
            // Reset on every switch, so the page size always matches the view that was just
            // selected.
            dMLGridViewVM.Pagination.ItemsPerPage = 4;
            ContentToDisplay = dMLGraphViewSingle;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Exiting ", _className, method, null, null, null), LogLevel.DVLOG);
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        private bool CanExecute_CancelCommand(object obj)
        {
            // True when any of the five pending values differs from its saved counterpart; for
            // example, changing only SelectedSampleRate makes this true, and it returns false
            // again once Cancel or Apply restores equality. CanExecute_ApplyCommand uses identical
            // tests, so the two commands enable and disable together.
            if (graphMode != dMLGridViewVM.MonitoringSettings.GraphMode ||
                numberOfDataPoints != dMLGridViewVM.MonitoringSettings.NumberOfDataPoints ||
                axisMode != dMLGridViewVM.MonitoringSettings.AxisMode ||
                dMLGridViewVM.SelectedSampleRateTimeFrame != dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame ||
                dMLGridViewVM.SelectedSampleRate != dMLGridViewVM.MonitoringSettings.SampleRate)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void Execute_CancelCommand(object obj)
        {
            const string method = "Execute_CancelCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DVLOG))
            {
                var _argParams = new List<Argument>
                {
                    new Argument { Name = $"{nameof(obj)}", Value = obj, Type = $"object"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Entered ", _className, method, _argParams, null, null), LogLevel.DVLOG);
            }
            // Restores the three local values through their properties, which call
            // SetPropertyValue, then resets the two sample-rate selections held on the grid view
            // model.
            GraphMode = dMLGridViewVM.MonitoringSettings.GraphMode;
            NumberOfDataPoints = dMLGridViewVM.MonitoringSettings.NumberOfDataPoints;
            AxisMode = dMLGridViewVM.MonitoringSettings.AxisMode;
            dMLGridViewVM.SelectedSampleRateTimeFrame = dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame;
            dMLGridViewVM.SelectedSampleRate = dMLGridViewVM.MonitoringSettings.SampleRate;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Exiting ", _className, method, null, null, null), LogLevel.DVLOG);
        }

        /// <summary>
        /// Apply Command
        /// </summary>
        private bool CanExecute_ApplyCommand(object obj)
        {
            // Same five comparisons as CanExecute_CancelCommand, so Apply is available exactly
            // when there is something to cancel.
            if (graphMode != dMLGridViewVM.MonitoringSettings.GraphMode ||
                numberOfDataPoints != dMLGridViewVM.MonitoringSettings.NumberOfDataPoints ||
                axisMode != dMLGridViewVM.MonitoringSettings.AxisMode ||
                dMLGridViewVM.SelectedSampleRateTimeFrame != dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame ||
                dMLGridViewVM.SelectedSampleRate != dMLGridViewVM.MonitoringSettings.SampleRate)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void Execute_ApplyCommand(object obj)
        {
            const string method = "Execute_ApplyCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DVLOG))
            {
                var _argParams = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = $"object"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Entered ", _className, method, _argParams, null, null), LogLevel.DVLOG);
            }
            // Copies all five pending values into MonitoringSettings, after which every comparison
            // in both CanExecute methods is equal and Apply and Cancel report false.
            dMLGridViewVM.MonitoringSettings.SampleRateTimeFrame = dMLGridViewVM.SelectedSampleRateTimeFrame;
            dMLGridViewVM.MonitoringSettings.SampleRate = dMLGridViewVM.SelectedSampleRate;
            dMLGridViewVM.MonitoringSettings.GraphMode = graphMode;
            dMLGridViewVM.MonitoringSettings.NumberOfDataPoints = numberOfDataPoints;
            dMLGridViewVM.MonitoringSettings.AxisMode = axisMode;

            //Hide the sampling rate drop down grid.
            dMLGridViewVM.SampleRateApplyGridVisibility = Visibility.Collapsed;

            //Message box to indicate user applied sampling rate
            ZenvivanDialogService dialogService = new ZenvivanDialogService();
            // The empty message passed here is replaced below by localized text from the
            // application resources.
            InformationDialogViewModel informationDialog = new InformationDialogViewModel("", MessageType.Info, DialogResult.OK);
            informationDialog.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
            // The message is the SAMPLERATEAPPLIED resource text followed directly by the newly
            // saved sample rate, with no separator added in code.
            informationDialog.Message = Application.Current.Resources["SAMPLERATEAPPLIED"].ToString() + dMLGridViewVM.MonitoringSettings.SampleRate;
            dialogService.CreateDialog(informationDialog).ShowDialog();

            // Re-runs the view command matching the current content by reference comparison with
            // the single-graph instance; any other content, including the tiled view, falls to the
            // multi-graph command, which reapplies that view's items-per-page value.
            if (ContentToDisplay == dMLGraphViewSingle)
            {
                SingleGraphViewCommand.Execute(null);
            }
            else
            {
                MultiGraphViewCommand.Execute(null);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DVLOG, "Exiting ", _className, method, null, null, null), LogLevel.DVLOG);
        }
    }
}
