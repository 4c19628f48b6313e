/*
 * Supplies the parameter list bound by a tabbed view, and swaps it for a fresh empty collection
 * when the selected tab changes. UpdateParameterVMs compares the tab header text against fixed
 * captions and replaces ParameterVMs for most of them. It then raises a change notification for
 * ParameterVMs in every case, and writes diagnostic log lines on entry and exit.
 */
namespace EvsaNia.ViewModels
{
    using Applications.Core;
    using System.Collections.ObjectModel;
    using global::Common;
    using global::Common.Models;
    using EvsaNia.Models;

    public class CommonViewModel : ViewModel
    {
        string _className = "CommonViewModel";

        private ObservableCollection<ParameterViewModel> parameterVMs;
        public ObservableCollection<ParameterViewModel> ParameterVMs
        {
            get => parameterVMs;
            set => SetPropertyValue(ref parameterVMs, value);
        }
        public CommonViewModel()
        {
            ParameterVMs = new ObservableCollection<ParameterViewModel>();
        }

        public void UpdateParameterVMs(string tabHeader, string channel)
        {
            var MethodName = nameof(UpdateParameterVMs);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
            
            // Headers are matched by exact, case-sensitive string equality. For "Module Data -
            // BMU" and for any header not listed, the current collection is kept, but the
            // notification below still fires.
            if (tabHeader == "Pack Data")
            {
                ParameterVMs = new ObservableCollection<ParameterViewModel>();
            }
            else if (tabHeader == "Module Data - PMU")
            {
                ParameterVMs = new ObservableCollection<ParameterViewModel>();
            }
            else if (tabHeader == "Module Data - BMU")
            {
            }
            else if (tabHeader == "Firmware Version")
            {
                ParameterVMs = new ObservableCollection<ParameterViewModel>();
            }
            else if (tabHeader == "BMS Tab")
            {
                ParameterVMs = new ObservableCollection<ParameterViewModel>();
            }
            else if (tabHeader == "Errors")
            {
                ParameterVMs = new ObservableCollection<ParameterViewModel>();
            }
            // This is raised even when nothing was replaced, so bound views are told to re-read
            // the list on every call.
            NotifyPropertyChanged(nameof(ParameterVMs));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);

        }
    }
}
