using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using Common;
using CommServices.Services.Comms;
using Diagnostics.Communications;
using MetadataServices.Metadata;
using TorveTro.Services.Feature;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // NorledorDashBoardViewModel's sub-system tabs one step below the view model: the calls its
    // GetNorledorSupportedFeature, the tabs' GetSelectedFeatureData and its SelectedTab setter make.
    [Collection("App")]
    public class NorledorDashboardTests
    {
        private static string Type => (string)typeof(StartupServices).Assembly.GetType("EvsaNia.ViewModels.ControllerViewModelFactory")
            .GetField("NORLEDOR", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue();

        private static async Task<IVehicleSystem> Connect(params string[] rows)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-norledor-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : null;
            RP1210ExplorerWrapper.Instance.Bus = f => new CANMessageWrapper[0];
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.CAN).Single(s => s.Controller.SystemType == Type);
            Assert.True((await connection.ConnectSystemAsync(system, false)).IsSuccess);
            var metadata = (SystemMetadataService)system.SystemService.CommService.MetadataService.SystemMetadata;
            for (int i = 0; i < rows.Length; i += 3)
                metadata.ExecuteQuery(rows[i], new SQLiteParameter("@p0", rows[i + 1]), new SQLiteParameter("@p1", rows[i + 2]));
            return system;
        }

        private const string Product = "UPDATE Products SET Metadata = @p1 WHERE ID = @p0", Feature = "INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", Parameter = "INSERT OR REPLACE INTO Parameters (ID, Metadata) VALUES (@p0, @p1)";

        private static string Tab(string id, int order, string section, string parameter) =>
            $"{{\"Id\":\"{id}\",\"Mnemonic\":\"{id}\",\"DisplayOrder\":{order},\"Sections\":[{{\"Id\":\"{section}\",\"Rows\":[{{\"ParameterId\":\"{parameter}\",\"RowType\":\"NameValue\"}}]}}]}}";

        private static string CanParameter(string id, uint canId) =>
            $"{{\"Id\":\"{id}\",\"CANId\":{canId},\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0,\"ByteOrder\":\"MSB\",\"DataType\":\"DOUBLE\",\"Min\":0,\"Max\":255}}";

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
