/*
 * Keeps the graph settings a view binds to: the x-axis point limit, the y-axis limit, and a
 * sample-rate choice with its allowed-range hint text. Three density flags each set the x limit to
 * 50, 100 or 200 when turned on. Two graph-mode commands switch between that limit and -1,
 * enabling or disabling the flags as they do. Two axis-mode commands set the y limit to -1 or to
 * the numeric value of AxisMode.STANDARD. MaxLimitXAxis and MaxLimitYAxis are plain
 * auto-properties, so every writer raises their change notification itself.
 */
namespace EvsaNia.ViewModels
{
    using Applications.Core;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using global::Common;
    using global::Common.Extensions;
    using global::Common.Models;
    using Applications.Core.Presentation.Behaviors;
    public class GraphSettingViewModel : Applications.Core.ViewModel
    {

        #region Private Fields
        private string minMax;
        private bool dataPointLow;
        private bool dataPointMedium;
        private bool dataPointHigh;
        private Visibility minMaxVisibility;
        private ObservableCollection<string> sampleRates;
        private string selectedSampleRate;
        private int sampleRateInput;
        private bool dataPointIsEnabled;



        #endregion
        #region public property
        public ICommand AxisModeStandard { get; private set; }
        public ICommand AxisModeAuto { get; private set; }
        public ICommand GraphModeStandardCommand { get; private set; }
        public ICommand GraphModeInfintyCommand { get; private set; }
        /// <summary>
        /// X-axis point limit: -1 after the infinity graph mode, otherwise 50, 100 or 200 from the
        /// density flags; it raises no notification of its own.
        /// </summary>
        public int MaxLimitXAxis { get; private set; }
        /// <summary>
        /// Y-axis limit: 50 after construction, -1 after the auto axis command, or the integer
        /// value of AxisMode.STANDARD after the standard one.
        /// </summary>
        public int MaxLimitYAxis { get; private set; }
        public int SampleRateInput
        {
            get { return sampleRateInput; }
            set
            {
                SetPropertyValue(ref sampleRateInput, value);
            }
        }
        /// <summary>
        /// Low density flag; only turning it on changes the x limit, to 50. Turning it off leaves
        /// the limit as it was, and the setter does not clear the medium or high flags, so when
        /// several are true the standard graph-mode command decides which one wins.
        /// </summary>
        public bool DataPointLow
        {
            get { return dataPointLow; }
            set
            {
                SetPropertyValue(ref dataPointLow, value);
                if (dataPointLow)
                {
                    MaxLimitXAxis = 50;
                    NotifyPropertyChanged("MaxLimitXAxis");
                }
            }
        }
        public Visibility MinMaxVisibility
        {
            get { return minMaxVisibility; }
            set
            {
                SetPropertyValue(ref minMaxVisibility, value);
            }
        }
        public bool DataPointIsEnabled
        {
            get { return dataPointIsEnabled; }
            set
            {
                SetPropertyValue(ref dataPointIsEnabled, value);
            }
        }
        /// <summary>
        /// Medium density: turning it on sets the x limit to 100; turning it off behaves as
        /// described for DataPointLow.
        /// </summary>
        public bool DataPointMedium
        {
            get { return dataPointMedium; }
            set
            {
                SetPropertyValue(ref dataPointMedium, value);
                if (dataPointMedium)
                {
                    MaxLimitXAxis = 100;
                    NotifyPropertyChanged("MaxLimitXAxis");
                }
            }
        }
        /// <summary>
        /// High density: turning it on sets the x limit to 200, and it takes precedence when the
        /// standard graph mode recomputes the limit.
        /// </summary>
        public bool DataPointHigh
        {
            get { return dataPointHigh; }
            set
            {
                SetPropertyValue(ref dataPointHigh, value);
                if (dataPointHigh)
                {
                    MaxLimitXAxis = 200;
                    NotifyPropertyChanged("MaxLimitXAxis");
                }
            }

        }
        public string MinMax
        {
            get { return minMax; }
            set
            {
                SetPropertyValue(ref minMax, value);
            }
        }
        public ObservableCollection<string> SampleRates
        {
            get { return sampleRates; }
            set
            {
                SetPropertyValue(ref sampleRates, value);
            }
        }
        /// <summary>
        /// Trims the chosen rate, then picks the range hint by comparing it with the same resource
        /// strings that fill SampleRates. An empty string hides the hint and anything else shows
        /// it. A value matching none of the millisecond, second or minute labels gets the hours
        /// hint.
        /// </summary>
        public string SelectedSampleRate
        {
            get { return selectedSampleRate; }
            set
            {
                value = value?.Trim();
                SetPropertyValue(ref selectedSampleRate, value);
                if (selectedSampleRate == "")
                {
                    // Backing fields are written directly and both notifications are raised
                    // together at the end, so each assignment announces MinMax and
                    // MinMaxVisibility once, whichever branch ran.
                    minMaxVisibility = Visibility.Collapsed;
                }
                else
                {
                    minMaxVisibility = Visibility.Visible;
                    if (selectedSampleRate == Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]))
                    {
                        minMax = System.Windows.Application.Current.Resources["MILISECMINMAX"].ToString();
                    }
                    else if (selectedSampleRate == Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]))
                    {
                        minMax = System.Windows.Application.Current.Resources["SECMINMAX"].ToString();
                    }
                    else if (selectedSampleRate == Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]))
                    {
                        minMax = System.Windows.Application.Current.Resources["MINUMINMAX"].ToString();
                    }
                    else
                    {
                        minMax = System.Windows.Application.Current.Resources["HRSMINMAX"].ToString();
                    }
                }
                NotifyPropertyChanged("MinMax");
                NotifyPropertyChanged("MinMaxVisibility");
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Class name passed into every log message built in this class.
        /// </summary>
        String _className = "GraphSettingViewModel";
        public GraphSettingViewModel()
        {
            String _method = "GraphSettingViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, _method), LogLevel.DEBUG);
            GraphModeStandardCommand = new RelayCommand(Execute_GraphModeStandard, CanExecute_GraphModeStandard);
            GraphModeInfintyCommand = new RelayCommand(Execute_GraphModeInfinty, CanExecute_GraphModeInfinty);
            AxisModeStandard = new RelayCommand(Execute_AxisModeStandard);
            AxisModeAuto = new RelayCommand(Execute_AxisModeAuto);

            // Starting state: low density with x limit 50, y limit 50, sample-rate input 500,
            // density flags enabled.
            MaxLimitXAxis = 50;
            MaxLimitYAxis = 50;
            SampleRateInput = 500;
            // Set through the field, so the DataPointLow setter does not run; MaxLimitXAxis is
            // already 50 from above.
            dataPointLow = true;
            DataPointIsEnabled = true;
            // Labels are added in millisecond, second, minute, hours order; SelectedSampleRate
            // stays null and the hint stays collapsed until one is chosen.
            sampleRates = new ObservableCollection<string>();
            sampleRates.Add(Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MILISEC"]));
            sampleRates.Add(Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_SEC"]));
            sampleRates.Add(Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_MIN"]));
            sampleRates.Add(Convert.ToString(System.Windows.Application.Current.Resources["USER_SAMPLE_RATE_HOURS"]));
            minMaxVisibility = Visibility.Collapsed;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, _method), LogLevel.DEBUG);
        }
        #endregion
        #region private method
        private void Execute_AxisModeAuto(object obj)
        {
            String _method = "Execute_AxisModeAuto";
            // The entry-log argument list is built only when debug logging is enabled; the exit
            // log is written unconditionally at debug level.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var _params = new List<Argument> { { new Argument() { Name = "obj", Value = obj, Type = "object" } } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, _method, _params), LogLevel.DEBUG);
            }
            // -1 is the y limit this class writes for auto axis mode.
            MaxLimitYAxis = -1;
            NotifyPropertyChanged("MaxLimitYAxis");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, _method), LogLevel.DEBUG);
        }

        private void Execute_AxisModeStandard(object obj)
        {
            String _method = "Execute_AxisModeStandard";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var _params = new List<Argument> { { new Argument() { Name = "obj", Value = obj, Type = "object" } } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, _method, _params), LogLevel.DEBUG);
            }
            // The enum's numeric value becomes the limit; that value is defined with AxisMode.
            MaxLimitYAxis = (int)AxisMode.STANDARD;
            NotifyPropertyChanged("MaxLimitYAxis");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, _method), LogLevel.DEBUG);
        }
        /// <summary>
        /// Both graph-mode commands are always executable.
        /// </summary>
        private bool CanExecute_GraphModeInfinty(object obj)
        {
            return true;
        }

        private void Execute_GraphModeInfinty(object obj)
        {
            String _method = "Execute_GraphModeInfinty";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var _params = new List<Argument> { { new Argument() { Name = "obj", Value = obj, Type = "object" } } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, _method, _params), LogLevel.DEBUG);
            }
            // Infinity mode: x limit -1 and the density flags are disabled; the flags keep their
            // values, so the standard mode can restore the matching limit.
            MaxLimitXAxis = -1;
            NotifyPropertyChanged("MaxLimitXAxis");
            DataPointIsEnabled = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, _method), LogLevel.DEBUG);
        }
        private bool CanExecute_GraphModeStandard(object obj)
        {
            return true;
        }

        /// <summary>
        /// Re-enables the density flags and rebuilds the x limit from them, with precedence high,
        /// then medium, then 50 as the fallback. Example: with medium and high both left true the
        /// limit becomes 200; with none true it becomes 50.
        /// </summary>
        private void Execute_GraphModeStandard(object obj)
        {
            String _method = "Execute_GraphModeStandard";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var _params = new List<Argument> { { new Argument() { Name = "obj", Value = obj, Type = "object" } } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, _method, _params), LogLevel.DEBUG);
            }
            DataPointIsEnabled = true;
            if (dataPointHigh)
            {
                MaxLimitXAxis = 200;
                NotifyPropertyChanged("MaxLimitXAxis");
            }
            else if (dataPointMedium)
            {
                MaxLimitXAxis = 100;
                NotifyPropertyChanged("MaxLimitXAxis");
            }
            else
            {
                MaxLimitXAxis = 50;
                NotifyPropertyChanged("MaxLimitXAxis");
            }
            NotifyPropertyChanged("MaxLimitXAxis");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, _method), LogLevel.DEBUG);
        }


        #endregion
    }
}
