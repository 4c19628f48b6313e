/*
 * Exposes a FaultsData instance for the diagnostics tab host. The instance is created in the
 * constructor and can be replaced through a notifying property.
 */
namespace EvsaNia.ViewModels
{
    using Applications.Core;
    using global::Common;
    using global::Common.Models;
    using EvsaNia.Models;

    public class DiagnosticsTabDockerViewModel : ViewModel
    {

        FaultsData data = null;
        public FaultsData Data
        {
            get => data;
            set => SetPropertyValue(ref data, value);
        }

        public DiagnosticsTabDockerViewModel()
        {
            Data = new FaultsData();
        }
    }
}
