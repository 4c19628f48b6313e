/*
 * Backs the BMC faults panel with a FaultsData instance created at construction and a reset
 * command wired through RelayCommand. Diagnostic entry and exit lines are logged around the setup.
 */
namespace EvsaNia.ViewModels
{
    using Applications.Core;
    using global::Common;
    using global::Common.Models;
    using EvsaNia.Models;

    public class DL3BMCFaultsViewModel : ViewModel
    {
        private FaultsData data;
        string _className = "DL3BMCFaultsViewModel";
        public DL3BMCFaultsViewModel()
        {
            string MethodName = nameof(DL3BMCFaultsViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);

            Data = new FaultsData();
            ResetFaultCommand = new RelayCommand(ExecuteResetFaultCommand, CanExecute_ResetFaultCommand);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }

        public FaultsData Data
        {
            get => data;
            set => SetPropertyValue(ref data, value);
        }

        public System.Windows.Input.ICommand ResetFaultCommand { get; set; }

        private void ExecuteResetFaultCommand(object parameter)
        {
        }

        /// <summary>
        /// Returns true regardless of the parameter, so the reset command is reported as available
        /// in every state.
        /// </summary>
        private bool CanExecute_ResetFaultCommand(object commandParameter)
        {
            return true;
        }
    }
}
