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
    /// Exposes Data and two commands; none are assigned here, so they stay null unless set
    /// elsewhere.
    /// </summary>
    public class IxdalinCCUViewModel : SystemFeatureViewModel
    {
        #region Property
        public IxdalinCCU Data { get; private set; }
        #endregion

        #region Command
        public ICommand SendCertificateCommand { get; private set; }
        public ICommand FactoryResetCommand { get; private set; }
        #endregion
    }
}
