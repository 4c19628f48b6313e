using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using EltaNia.Services;
using Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The screens' jobs one step below their view models: the services each dashboard asks the
    // connected system for, by the ids and types the view models use, on a controller behind the adapter stand-in.
    [Collection("App")]
    public class ScreenServicesTests
    {
        private static async Task<IVehicleSystem> ConnectSystem()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-screens-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            // The adapter stand-in answers tester present and session requests as a controller would.
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : null;
            // ConnectionViewModel lists and connects a live system as CommType.Actual.
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.Actual).First(s => s.Controller.SystemType == "MSCM");
            system.Controller.CommType = CommType.Actual;
            var result = await connection.ConnectSystemAsync(system, false);
            Assert.True(result.IsSuccess, "" + result.ErrorCode);
            return system;
        }

        [Fact]
        public async Task DashboardsReachTheirServices()
        {
            IVehicleSystem system = await ConnectSystem();
            var features = system.SystemService;

            // DMLGridViewModel takes its DmlService from the connected system when the live-data tab reads its parameters.
            Assert.NotNull(features.GetFeatureService(EltaNia.Models.Constants.Features.DML) as IDMLService);
            // The casts DataplateDashboardViewModel, FaultsDashBoardViewModel, FNPDashBoardViewModel,
            // AuditTrailDashboardViewModel and TestsViewModel make.
            Assert.NotNull(features.GetFeatureService("DATAPLATE") as DataplateService);
            Assert.NotNull(features.GetFeatureService("FAULTS") as DTCService);
            Assert.NotNull(features.GetFeatureService("FNP") as FnPService);
            Assert.NotNull(features.GetFeatureService("AUDITTRAIL") as AuditTrailService);
            Assert.NotNull(features.GetFeatureService("DIAGNOSTICSTESTS") as EltaNia.Services.DTSF.IDTSFContainerService);
        }
    }
}
