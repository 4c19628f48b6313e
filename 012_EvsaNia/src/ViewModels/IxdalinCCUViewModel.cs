/*
 * Wraps CCU data in a feature view model and re-exposes its two commands through new RelayCommands
 * built from the data commands' Execute and CanExecute.
 */
using System.Windows.Input;

using Applications.Core;
using Applications.Core.Presentation;
using Common.Models;
using Common.Exceptions;

using BaseServices.Services;
using VCCUServices.Services.Features.DTSF;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Exposes the CCU certificate input and its two commands.
    /// </summary>
    public class IxdalinCCUViewModel : SystemFeatureViewModel
    {
        public IxdalinCCUViewModel(IxdalinCCU data)
        {
            Data = data;
            // Execution and enablement both delegate to the data's commands, and a null data
            // object or command makes this constructor throw.
            SendCertificateCommand = new RelayCommand(data.SendCertificateCommand.Execute, data.SendCertificateCommand.CanExecute);
            FactoryResetCommand = new RelayCommand(data.FactoryResetCommand.Execute, data.FactoryResetCommand.CanExecute);
        }

        #region Property
        public IxdalinCCU Data { get; private set; }
        #endregion

        #region Command
        public ICommand SendCertificateCommand { get; private set; }
        public ICommand FactoryResetCommand { get; private set; }
        #endregion
    }
}
