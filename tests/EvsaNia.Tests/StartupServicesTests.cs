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
    // App's start-up without its windows: what StartupServices registers and initialises, looked up the way the screens do.
    [Collection("App")]
    public class StartupServicesTests
    {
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
            Assert.Same(configuration, AppSettingsHandler.Instance.CurrentSettings.AppConfiguration);

            // The EULA shows until EULAViewModel's Accept stores the preference.
            Assert.False(StartupServices.IsEulaAccepted());
            GlobalData.UserPreferences.AddOrUpdatePreference("EULAcceptance", true.ToString());
            Assert.True(StartupServices.IsEulaAccepted());
        }
    }
}
