/*
 * Backs the PMU faults panel. The constructor creates a FaultsData instance and two RelayCommands,
 * one for the NVME fault reset and one for clearing faults. Diagnostic entry and exit lines are
 * logged around this setup.
 */
namespace EvsaNia.ViewModels
{
    using Applications.Core;
    using global::Common;
    using global::Common.Models;
    using EvsaNia.Models;

    public class DL3PMUFaultsViewModel : ViewModel
    {
        FaultsData data;
        string _className = "DL3PMUFaultsViewModel";
        public DL3PMUFaultsViewModel()
        {
            string MethodName = nameof(DL3PMUFaultsViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);

            Data = new FaultsData();
            // Each command pairs an execute handler with a CanExecute method. The CanExecute
            // methods below return true for any parameter, so neither command is reported as
            // unavailable.
            ResetNVMEFaultCommand = new RelayCommand(ExecuteResetNVMEFaultCommand, CanExecute_ResetNVMEFaultCommand);
            ClearFaultCommand = new RelayCommand(ExecuteClearFaultCommand, CanExecute_ClearFaultCommand);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }

        public FaultsData Data
        {
            get => data;
            set => SetPropertyValue(ref data, value);
        }

        public System.Windows.Input.ICommand ResetNVMEFaultCommand { get; set; }
        public System.Windows.Input.ICommand ClearFaultCommand { get; set; }
        private void ExecuteResetNVMEFaultCommand(object parameter)
        {
        }

        private bool CanExecute_ResetNVMEFaultCommand(object commandParameter)
        {
            return true;
        }

        private void ExecuteClearFaultCommand(object parameter)
        {
        }

        private bool CanExecute_ClearFaultCommand(object commandParameter)
        {
            return true;
        }
    }
}
