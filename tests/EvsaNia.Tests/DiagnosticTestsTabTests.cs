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
        // A tab per test the container lists, whose body holds the sections of the test's initial state: MSCM's SCM override
        // and its inputs (the override grid and the send button).
        [Fact]
        public async Task TheTabListsTheShippedTestWithTheSectionsOfItsInitialState()
        {
            IVehicleSystem system = await DashboardJobsTests.ConnectInDemoMode(DashboardJobsTests.StartInDemoMode(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-dt-" + Guid.NewGuid().ToString("N"))).FullName), "MSCM");
            try
            {
                var container = (IDTSFContainerService)system.SystemService.GetFeatureService("DIAGNOSTICSTESTS");
                var test = container.GetService(Assert.Single(container.GetAvailableDTSFs()).Id);
                Console.SetIn(new StringReader("\n"));   // the test shows one notice (OK)
                DTSFFeature feature = test.ReadInitialState();
                test.Shutdown();
                var inputs = (DTSFInputSection)Assert.Single(feature.Sections);
                Assert.Equal(new[] { DTSFInputType.GRID, DTSFInputType.ARRAY }, inputs.Inputs.Select(i => i.Type).ToArray());
            }
            finally
            {
                GlobalData.DemoMode = false;
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            }
        }
    }
}
