/*
 * Pairs a fault panel and an alarm panel for one unit, and gives each panel a header taken from
 * the application's resources when the view model is constructed.
 */
using Applications.Core;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class ErrorViewModel : ViewModel
    {
        private string _className = "ErrorViewModel";
        #region Getters & Setters

        private DataPanelViewModel faultParameters = new DataPanelViewModel();
        public DataPanelViewModel FaultParameters
        {
            get { return faultParameters; }
            set { SetPropertyValue(ref faultParameters, value); }
        }

        private DataPanelViewModel alarmParameters = new DataPanelViewModel();
        public DataPanelViewModel AlarmParameters
        {
            get { return alarmParameters; }
            set { SetPropertyValue(ref alarmParameters, value); }
        }

        #endregion

        public ErrorViewModel()
        {
            var functionName = "ErrorViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entered ", _className, functionName));

            // Both headers come from application resource keys; if a key were absent from the
            // resources, there would be no value to call ToString on, and construction would fail.
            FaultParameters.HeaderText = App.Current.Resources["GALROTEC_ERRORS_FAULTS"].ToString();
            AlarmParameters.HeaderText = App.Current.Resources["GALROTEC_ERRORS_ALARM"].ToString();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, functionName));
        }
    }
}
