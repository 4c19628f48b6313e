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

        private static Task<IVehicleSystem> Connect(params string[] rows) => ConnectListed(Type, f => new CANMessageWrapper[0], null, rows);

        private static string Tab(string id, int order, string section, string parameter) =>
            $"{{\"Id\":\"{id}\",\"Mnemonic\":\"{id}\",\"DisplayOrder\":{order},\"Sections\":[{{\"Id\":\"{section}\",\"Rows\":[{{\"ParameterId\":\"{parameter}\",\"RowType\":\"NameValue\"}}]}}]}}";

        // The power electronics sub-system: the tabs in display order, the selected tab's sections, and its
        // monitoring (started by the SelectedTab setter) showing the value the controller broadcasts.
        [Fact]
        public async Task PowerElectronicsTabsShowTheSelectedTabsLiveValues()
        {
            IVehicleSystem system = await Connect(Product, Type, "{\"Id\":\"Norledor\",\"SupportedFeatures\":[\"BMSSYSTEM\",\"EM2\"]}",
                Feature, "BMSSYSTEM", Tab("BMSSYSTEM", 2, "SOHPARAMETERS", "Soh"), Feature, "EM2", Tab("EM2", 1, "EM2FAULTS", "Em2Fault"),
                Parameter, "Em2Fault", CanParameter("Em2Fault", 0x301));
            RP1210ExplorerWrapper.Instance.Unprompted = () => new[] { new CANMessageWrapper { Id = 0x301, Data = new byte[] { 7, 0, 0, 0, 0, 0, 0, 0 } } };
            NorledorFeatureService service = null;
            try
            {
                var tabs = system.SystemService.GetSupportedFeatures().OrderBy(x => x.DisplayOrder).ToList();
                Assert.Equal(new[] { "EM2", "BMSSYSTEM" }, tabs.Select(t => t.Id));
                var selected = ((INorledorFeatureService)system.SystemService.GetFeatureService(tabs[0].Id)).ReadInitialState();
                var row = selected.Sections.Single(s => s.ID == "EM2FAULTS").Rows.Single();
                service = (NorledorFeatureService)system.SystemService.GetFeatureService(selected.ID);
                service.StartMonitoring();
                for (int i = 0; i < 50 && row.Parameter.DisplayValue != "7"; i++) Thread.Sleep(100);
                Assert.Equal("7", row.Parameter.DisplayValue);
            }
            finally { service?.StopMonitoring(); RP1210ExplorerWrapper.Instance.Unprompted = null; }
        }
    }
}
