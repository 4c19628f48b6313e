using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using Common;
using CommServices.Services.Comms;
using Diagnostics.Communications;
using TorveTro.Services.Feature;
using Xunit;

namespace EvsaNia.Tests
{
    using static ControllerDashboardTests;

    // NorledorDashBoardViewModel's sub-system tabs one step below the view model: the calls its
    // GetNorledorSupportedFeature, the tabs' GetSelectedFeatureData and its SelectedTab setter make.
    [Collection("App")]
    public class NorledorDashboardTests
    {
        private static string Type => (string)typeof(StartupServices).Assembly.GetType("EvsaNia.ViewModels.ControllerViewModelFactory")
            .GetField("NORLEDOR", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue();

        private static Task<IVehicleSystem> Connect() => ConnectListed(Type, f => new CANMessageWrapper[0], null);

        // The tabs each dashboard switches on, from the shipped metadata alone: Norledor's commissioning, power-electronics and
        // accessories tabs and Galrotec's screens, each served by its family's feature service with its sections.
        [Theory]
        [InlineData("Norledor", "COMMISSIONING,BMSSYSTEM,BMSPACK1,BMSPACK2,DCDCCONVERTER,DCFC,EM2,ONBOARDCHARGER,ACCESSORTINVERTERS")]
        [InlineData("Galrotec", "TEMPERATUREMONITOR,FCCSTARTUP,SERVICE,ERROR,SSAGRAPH,SSBGRAPH,OCB,FCCCONFIGURATION,SSA,SSB,FCCSYSTEM,FCPMDIAGNOSTICS,SYSTEMDIAGNOSTICS,FCVM,DATALOGGING")]
        public async Task DashboardsGiveTheirTabsFromTheShippedMetadata(string type, string tabs)
        {
            IVehicleSystem system = await ConnectListed(type, f => new CANMessageWrapper[0], null);
            var features = system.SystemService.GetSupportedFeatures().Select(f => f.Id).ToList();
            Assert.Equal(tabs.Split(','), features.Where(tabs.Split(',').Contains));
            foreach (string tab in tabs.Split(','))
            {
                var service = system.SystemService.GetFeatureService(tab);
                var sections = service is INorledorFeatureService norledor ? norledor.ReadInitialState().Sections.Count : ((FendeDex.Services.Feature.IGalrotecFeatureService)service).ReadInitialState().Sections.Count;
                Assert.NotEqual(0, sections);
            }
        }

        // The power electronics sub-system: the tabs in display order, the selected tab's sections, and its
        // monitoring (started by the SelectedTab setter) showing the value the controller broadcasts.
        [Fact]
        public async Task PowerElectronicsTabsShowTheSelectedTabsLiveValues()
        {
            IVehicleSystem system = await Connect();
            RP1210ExplorerWrapper.Instance.Unprompted = () => new[] { new CANMessageWrapper { Id = 0x301, Data = new byte[] { 7, 0, 0, 0, 0, 0, 0, 0 } } };
            NorledorFeatureService service = null;
            try
            {
                var tabs = new[] { "BMSSYSTEM", "BMSPACK1", "BMSPACK2", "DCDCCONVERTER", "DCFC", "EM2", "ONBOARDCHARGER" };
                Assert.Equal(tabs, system.SystemService.GetSupportedFeatures().OrderBy(x => x.DisplayOrder).Select(t => t.Id).Where(tabs.Contains));
                var selected = ((INorledorFeatureService)system.SystemService.GetFeatureService("EM2")).ReadInitialState();
                var row = selected.Sections.Single(s => s.ID == "EM2").Rows.Single();
                service = (NorledorFeatureService)system.SystemService.GetFeatureService(selected.ID);
                service.StartMonitoring();
                for (int i = 0; i < 50 && row.Parameter.DisplayValue != "7"; i++) Thread.Sleep(100);
                Assert.Equal("7", row.Parameter.DisplayValue);
            }
            finally { service?.StopMonitoring(); RP1210ExplorerWrapper.Instance.Unprompted = null; }
        }
    }
}
