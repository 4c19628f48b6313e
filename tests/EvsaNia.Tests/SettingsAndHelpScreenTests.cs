using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using Common;
using CommServices.Services.Comms;
using CyveVo.Services;
using Dorvodor.Registration.Api;
using Dorvodor.Registration.Gui;
using EltaNia.Services;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The settings screen one step below its view models, through the services as the program's start-up joins them: the
    // language and units its handlers set, on a controller behind the adapter stand-in, and the SCM passwords panel on demo TELMERIO.
    [Collection("App")]
    public class SettingsAndHelpScreenTests
    {
        private static IConnectionService Start()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-settings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : null;
            foreach (IVehicleSystem active in new[] { CommType.CAN, CommType.Simulator }.SelectMany(connection.GetAllSupportedSystems).Where(s => s.IsActive()).ToList())
                connection.DisconnectSystem(active);
            return connection;
        }

        private static async Task<IVehicleSystem> Connect(IConnectionService connection, CommType commType, string systemType)
        {
            IVehicleSystem system = connection.GetAllSupportedSystems(commType).Single(s => s.Controller.SystemType == systemType);
            var result = await connection.ConnectSystemAsync(system, false);
            Assert.True(result.IsSuccess, "" + result.ErrorCode);
            return system;
        }

        [Fact]
        public async Task LanguageAndUnitsReachTheSystemsConnectedAfterwards()
        {
            IConnectionService connection = Start();
            try
            {
                // GeneralSettingsViewModel's SelectedLanguage ("French (France)") and SelectedUnitFamily ("USA") setters.
                Assert.True(DiagnosticAPIs.Instance.SetLanguageCode(LanguageCode.FrFR));
                Assert.True(DiagnosticAPIs.Instance.SetUnitGroup(UnitGroup.USA));
                IVehicleSystem system = await Connect(connection, CommType.CAN, "MSCM");
                Assert.Equal(LanguageCode.FR, system.SystemService.CommService.LanguageCode);
                var faults = (DTCService)system.SystemService.GetFeatureService("FAULTS");
                Assert.Equal(UnitGroup.USA, ((UOMService)faults.DataService.UoMService).CurrentUnitGroup);

                // While a system is connected a change is refused and the settings stay.
                Assert.False(DiagnosticAPIs.Instance.SetUnitGroup(UnitGroup.UK));
                Assert.False(DiagnosticAPIs.Instance.SetLanguageCode(LanguageCode.EN));
                Assert.Equal((UnitGroup.USA, LanguageCode.FR), (AppSettingsHandler.Instance.CurrentSettings.UnitGroup, AppSettingsHandler.Instance.CurrentSettings.LanguageCode));
                connection.DisconnectSystem(system);
            }
            finally
            {
                AppSettingsHandler.Instance.SetLanguage(LanguageCode.EN);
                AppSettingsHandler.Instance.SetUnit(UnitGroup.Metric);
            }
        }

        [Fact]
        public async Task PasswordsPanelLocksUnlocksDisablesAndSetsTheControllersDomains()
        {
            // The connection screen in demo mode: TELMERIO's shipped sim file.
            IVehicleSystem system = await DashboardJobsTests.ConnectInDemoMode(DashboardJobsTests.StartInDemoMode(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-settings-" + Guid.NewGuid().ToString("N"))).FullName), "TELMERIO");
            try
            {
                // SettingsDashboardViewModel enables the SCM passwords tab for this category; SidePanelViewModel takes the service.
                Assert.Equal("TELMERIO", system.Controller.SystemCategory);
                var mls = (IMLSService)system.SystemService.GetFeatureService("MLS");
                var updated = new List<SecurityDomain>();
                mls.MLSDomainStateUpdated += (s, e) => updated.Add(e.UpdatedPasswordType);

                // MasterDomainViewModel's lock and unlock (domain 1 with the typed password); SidePanelViewModel.IsLocked.
                mls.LockSecurityDomain(SecurityDomain.Master);
                Assert.Contains(SecurityDomain.Master, mls.GetLockedToolSecurityDomains());
                Assert.True(mls.ValidatePassword(1, "1234"));
                Assert.DoesNotContain(SecurityDomain.Master, mls.GetLockedToolSecurityDomains());

                // Disable runs the controller's reset routine and holds once the controller no longer lists the domain as enabled;
                // a set holds only once it does, which this simulated controller never reports: the panel lists it as failed.
                Assert.True(await mls.ResetPassword(Convert.ToInt16(SecurityDomain.Master)));
                Assert.False(await mls.SetUserPassword((int)SecurityDomain.Master, "1234"));
                Assert.Equal(Enumerable.Repeat(SecurityDomain.Master, 4), updated);
            }
            finally
            {
                EvsaNia.Common.GlobalData.DemoMode = false;
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            }
        }
    }
}
