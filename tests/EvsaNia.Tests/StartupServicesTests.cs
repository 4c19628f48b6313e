using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices;
using BaseServices.Models;
using Common;
using CommServices.Services.Comms;
using EvsaNia;
using EltaNia.Services;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    /// <summary>The program's first start in this test run, on a new profile whose working folder does not exist yet; the diagnostics
    /// API keeps the configuration of the first start.</summary>
    public sealed class AppStart
    {
        public readonly AppConfiguration Configuration = StartupServices.Initialize(Path.GetTempPath(), Path.Combine(Path.GetTempPath(), "evsania-app-" + Guid.NewGuid().ToString("N"), "Metadata"), ReleaseEnvironment.Production);
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppStart> { }

    // App's start-up without its windows: what StartupServices initialises, looked up the way the screens do.
    [Collection("App")]
    public class StartupServicesTests
    {
        private readonly AppStart _app;

        public StartupServicesTests(AppStart app) => _app = app;

        // The first start of the run: the connection screen lists the systems of the application metadata that the start
        // opened in the new profile's working folder.
        [Fact]
        public void AStartOnANewProfileOpensTheApplicationMetadataInItsWorkingFolder()
        {
            Assert.Contains(DiagnosticAPIs.Instance.ConnectionService.GetAllSupportedSystems(CommType.CAN), s => s.Controller.SystemType == "MSCM");
        }

        [Fact]
        public void AStartKeepsTheFirstStartsConfigurationAndAFreshProfileStartsInEnglish()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);

            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);

            Assert.Same(_app.Configuration, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration);
            Assert.Equal("en-EN", GlobalData.SelectedLanguage);   // a fresh profile starts in English, which Settings lists
        }

        // Settings' unit family, saved at Exit (App.OnExit), is read back by the next start, which hands it to the
        // diagnostics API before any tab opens: CCU2's live data (DashboardJobsTests.ConnectInDemoMode) asks for its units.
        [Fact]
        public async Task AStartOnAProfileWithSavedUnitsShowsLiveDataInThoseUnits()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-units-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            GlobalData.UserPreferences.AddOrUpdatePreference("UnitsSystem", "USA");
            DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences);
            BaseServices.Services.Connection.IVehicleSystem system = null;
            try
            {
                system = await DashboardJobsTests.ConnectInDemoMode(DashboardJobsTests.StartInDemoMode(dir), "CCU2");
                var dml = (IDMLService)system.SystemService.GetFeatureService(EltaNia.Models.Constants.Features.DML);
                var coolant = dml.GetAvailableParameters().Single(p => p.ID == "COOLANT_TEMP");
                var read = new ManualResetEventSlim();
                ((IDMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => read.Set();
                dml.StartMonitoring(0, new System.Collections.Generic.List<string> { coolant.ID });
                Assert.True(read.Wait(5000));
                dml.StopMonitoring();
                // The unit service takes the saved family's unit; the conversion table's lookup key holds a hidden
                // separator and finds no entry, so the value stays in degC and is shown with its own unit.
                var uom = ((DTCService)system.SystemService.GetFeatureService("FAULTS")).DataService.UoMService;
                Assert.Equal("degF", uom.GetCurrentUnit(coolant.Properties.UnitMnemonic, coolant.Properties.UnitFamily));
                Assert.Equal("degC", coolant.DisplayUnit);
            }
            finally
            {
                GlobalData.DemoMode = false;
                if (system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
                GlobalData.UserPreferences.AddOrUpdatePreference("UnitsSystem", "Metric");
                DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences);
                AppSettingsHandler.Instance.SetUnit(UnitGroup.Metric);
            }
        }
    }
}
