using System;
using System.IO;
using Applications.Core;
using BaseServices;
using BaseServices.Models;
using Common;
using EvsaNia;
using EvsaNia.Common;
using Xunit;

namespace EvsaNia.Tests
{
    /// <summary>The program's first start in this test run; the diagnostics API keeps the configuration of the first start.</summary>
    public sealed class AppStart
    {
        public readonly AppConfiguration Configuration = StartupServices.Initialize(Path.GetTempPath(), Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-app-" + Guid.NewGuid().ToString("N"))).FullName, ReleaseEnvironment.Production);
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppStart> { }

    // App's start-up without its windows: what StartupServices registers and initialises, looked up the way the screens do.
    [Collection("App")]
    public class StartupServicesTests
    {
        private readonly AppStart _app;

        public StartupServicesTests(AppStart app) => _app = app;

        [Fact]
        public void StartRegistersTheServicesTheScreensLookUp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);

            AppConfiguration configuration = StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);

            Assert.Same(configuration, ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>(string.Empty));
            Assert.Equal(dir, ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>(string.Empty).BaseDir);
            Assert.IsType<ActivityLogger>(ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty));
            Assert.NotNull(GlobalData.Instance.GetMessageLogger());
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
