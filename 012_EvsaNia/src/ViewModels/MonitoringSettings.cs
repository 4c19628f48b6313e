/*
 * Observable monitoring settings in which two choices also drive the axis limits. Setting
 * GraphMode copies its enum value into MaxLimitYAxis, and setting NumberOfDataPoints copies its
 * enum value into MaxLimitXAxis. AxisMode, SampleRate and SampleRateTimeFrame are stored without
 * side effects. Reset restores defaults through the property setters, so both limits are
 * recomputed as well.
 */
using Applications.Core;
using System;
using System.Windows;
namespace EvsaNia.ViewModels
{
    public class MonitoringSettings : ObservableObject
    {
        
        private string sampleRate;
        private string sampleRateTimeFrame;
        /// <summary>
        /// These backing fields are public; writing them directly skips SetPropertyValue.
        /// </summary>
        public int maxLimitXAxis;
        public int maxLimitYAxis;
        private GraphMode graphMode;
        private NumberOfDataPoints numberOfDataPoints;
        private AxisMode axisMode;
        public string SampleRate
        {
            get { return sampleRate; }
            set
            {
                SetPropertyValue(ref sampleRate, value);
            }
        }
        public int MaxLimitXAxis
        {
            get { return maxLimitXAxis; }
            set
            {
                SetPropertyValue(ref maxLimitXAxis, value);
            }
        }
        public int MaxLimitYAxis
        {
            get { return maxLimitYAxis; }
            set
            {
                SetPropertyValue(ref maxLimitYAxis, value);
            }
        }
        public string SampleRateTimeFrame
        {
            get { return sampleRateTimeFrame; }
            set
            {
                SetPropertyValue(ref sampleRateTimeFrame, value);
            }
        }
        
        public GraphMode GraphMode
        {
            get { return graphMode; }
            set 
            { 
                SetPropertyValue(ref graphMode, value);
                // Runs after the store, so the y limit follows the new mode's numeric value.
                MaxLimitYAxis = (int)graphMode;
            }
        }
        public NumberOfDataPoints NumberOfDataPoints
        {
            get { return numberOfDataPoints; }
            set 
            { 
                SetPropertyValue(ref numberOfDataPoints, value);
                MaxLimitXAxis = (int)numberOfDataPoints;
            }
        }
        public AxisMode AxisMode
        {
            get { return axisMode; }
            set 
            { 
                SetPropertyValue(ref axisMode, value);
            }
        }
        internal void Reset()
        {
            // Sample rate becomes the string "0" and the time frame the REAL_TIME resource text;
            // setting MEDIUM data points re-derives MaxLimitXAxis.
            this.SampleRate = "0";
            this.SampleRateTimeFrame = Convert.ToString(Application.Current.Resources["REAL_TIME"]);
            this.GraphMode = GraphMode.STANDARD;
            this.NumberOfDataPoints = NumberOfDataPoints.MEDIUM;
            this.AxisMode = AxisMode.STANDARD;
        }

    }


}
