using System;
using System.IO;
using Applications.Core;
using BaseServices;
using BaseServices.Models;
using Common;
using EvsaNia;
using EvsaNia.Common;
using VelriVex;
using CommServices.Services.Comms;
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
        public void AStartKeepsTheFirstStartsConfigurationAndAFreshProfileStartsInEnglishBeforeTheEula()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);

            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);

            Assert.Same(_app.Configuration, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration);
            Assert.Equal("en-EN", GlobalData.SelectedLanguage);   // a fresh profile starts in English, which Settings lists

            // The EULA shows until EULAViewModel's Accept stores the preference.
            GlobalData.UserPreferences = new MetadataServices.Models.UserPreferences { UserName = GlobalData.UserName };   // a fresh profile
            Assert.False(StartupServices.IsEulaAccepted());
            GlobalData.UserPreferences.AddOrUpdatePreference("EULAcceptance", true.ToString());
            Assert.True(StartupServices.IsEulaAccepted());
        }
    }
}
