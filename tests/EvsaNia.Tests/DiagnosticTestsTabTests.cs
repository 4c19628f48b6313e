using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // TestsViewModel.OnIsSelectedChanged one step below the view model, on MSCM in demo mode.
    [Collection("App")]
    public class DiagnosticTestsTabTests
    {
        [Fact]
        public async Task ATestsLogSectionReachesTheLogTemplate()
        {
            IVehicleSystem system = await DashboardJobsTests.ConnectInDemoMode(DashboardJobsTests.StartInDemoMode(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-dt-" + Guid.NewGuid().ToString("N"))).FullName), "MSCM");
            try
            {
                DashboardJobsTests.Seed(system, "Features", "DIAGNOSTICSTESTS", "{\"Id\":\"DIAGNOSTICSTESTS\",\"SupportedDTSFs\":[{\"Id\":\"LOG_TEST\",\"Mnemonic\":\"LOG_TEST\"}]}");
                DashboardJobsTests.Seed(system, "Features", "LOG_TEST", "{\"Id\":\"LOG_TEST\",\"Mnemonic\":\"LOG_TEST\",\"SectionInfo\":[{\"Type\":\"Logs\",\"Logs\":[\"MAX_SPEED\"]}]}");
                DashboardJobsTests.Seed(system, "Parameters", "MAX_SPEED", "{\"Id\":\"MAX_SPEED\",\"NameMnemonic\":\"MAX_SPEED\",\"DataType\":\"UINT8\",\"BitLength\":8,\"ScalarMultiplier\":1}");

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
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            }
        }
    }
}
