using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using EvsaNia.Common;
using MetadataServices.Metadata;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // TestsViewModel.OnIsSelectedChanged one step below the view model, on MSCM in demo mode.
    [Collection("App")]
    public class DiagnosticTestsAuditTests
    {
        [Fact]
        public async Task ATestsLogSectionReachesTheLogTemplate()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-dt-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            GlobalData.DemoMode = true;
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.Simulator).Single(s => s.Id == "MSCM");
            system.Controller.OverrideSimulatorFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml");
            system.Controller.CommType = CommType.Simulator;
            try
            {
                Assert.True((await connection.ConnectSystemAsync(system, false, CancellationToken.None)).IsSuccess);
                foreach (var (table, id, json) in new[] {
                    ("Features", "DIAGNOSTICSTESTS", "{\"Id\":\"DIAGNOSTICSTESTS\",\"SupportedDTSFs\":[{\"Id\":\"LOG_TEST\",\"Mnemonic\":\"LOG_TEST\"}]}"),
                    ("Features", "LOG_TEST", "{\"Id\":\"LOG_TEST\",\"Mnemonic\":\"LOG_TEST\",\"SectionInfo\":[{\"Type\":\"Logs\",\"Logs\":[\"MAX_SPEED\"]}]}"),
                    ("Parameters", "MAX_SPEED", "{\"Id\":\"MAX_SPEED\",\"NameMnemonic\":\"MAX_SPEED\",\"DataType\":\"UINT8\",\"BitLength\":8,\"ScalarMultiplier\":1}") })
                    system.SystemService.CommService.MetadataService.SystemMetadata.ExecuteQuery("INSERT OR REPLACE INTO " + table + " VALUES (@id, @json" + (table == "Features" ? ")" : ", 0, 0, NULL)"),
                        new SQLiteParameter("@id", id), new SQLiteParameter("@json", json));

                var container = (IDTSFContainerService)system.SystemService.GetFeatureService("DIAGNOSTICSTESTS");
                var test = container.GetService(container.GetAvailableDTSFs().Single().Id);
                // The tab's body section; DisplaySectionContentTemplateSelector gives its log template to Duplicate.
                var logs = (DTSFMonitorSection)test.ReadInitialState().Sections.Single();
                Assert.Equal(DTSFFeatureSectionType.Duplicate, logs.Type);
                Assert.Equal("90", logs.Monitors.Single().DisplayValue);
            }
            finally
            {
                GlobalData.DemoMode = false;
                connection.DisconnectSystem(system);
            }
        }
    }
}
