using System.Linq;
using System.Threading.Tasks;
using CommServices.Services;
using CommServices.Services.Comms;
using BaseServices.Models;
using Common;
using Diagnostics.Communications;
using Xunit;

namespace VelriVex.Tests
{
    /// <summary>The refusals the factories give as DiagnosticAPIs joins them: what the connect and reflash screens get.</summary>
    public class ErrorPathTests
    {
        private static readonly string Dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "velri" + System.Guid.NewGuid().ToString("N"))).FullName;

        private static BaseServices.Services.Connection.IConnectionService Api()
        {
            DiagnosticAPIs.Instance.Initialize(new AppConfiguration { WorkingDir = Dir, BaseDir = Dir, ToolID = new byte[4], ToolInstance = new byte[4], ToolVersion = new byte[4] }, ReleaseEnvironment.Production);
            var api = DiagnosticAPIs.Instance.ConnectionService;
            api.SetActiveVCI(api.GetInstalledVCIs().Single());
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : null;
            return api;
        }

        // Demo mode: a family the sim factory has no simulator for is refused by the comm factory; a family it serves
        // fails when no sim file was installed in the working directory. Neither gets a system service.
        [Theory]
        [InlineData("Norledor", CommsErrorCode.ConnectionFailedCauseOfInvalidComMode)]
        [InlineData("BMS", CommsErrorCode.MetadataForControllerNotFound)]
        public async Task DemoModeConnectThatCannotBeServedFails(string category, CommsErrorCode expected)
        {
            var api = Api();
            var system = api.GetAllSupportedSystems(CommType.Simulator).Single(s => s.Controller.SystemType == category);
            var result = await api.ConnectSystemAsync(system, false);
            Assert.Equal(expected, result.ErrorCode);
            Assert.Null(system.SystemService);
        }

        // The reflash screen asks for a flash service of a connected family that the flash factory does not serve: none.
        [Fact]
        public async Task NoFlashServiceForAFamilyWithoutReflash()
        {
            var api = Api();
            var system = api.GetAllSupportedSystems(CommType.CAN).Single(s => s.Controller.SystemType == "CANY2");
            Assert.True((await api.ConnectSystemAsync(system, false)).IsSuccess);
            Assert.Null(await api.GetFlashService(system, false));
            api.DisconnectSystem(system);
        }

        // ConnectionViewModel.Connect reads IsSuccess of the result once the progress dialog's Cancel ends a gateway
        // connection: the cancelled request comes back aborted, as a direct one.
        [Fact]
        public async Task ACancelledGatewayConnectionReportsTheAbortedRequest()
        {
            var api = Api();
            var updates = new System.Collections.Generic.List<BaseServices.Services.Connection.IConnectionStatusEventArgs>();
            System.EventHandler<BaseServices.Services.Connection.IConnectionStatusEventArgs> dialog = (s, e) => updates.Add(e);
            api.ConnectionStatusUpdate += dialog;
            var system = api.GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == "MSCM");

            var result = await api.ConnectSystemAsync(system, true, new System.Threading.CancellationToken(true));
            api.ConnectionStatusUpdate -= dialog;

            Assert.False(result.IsSuccess);
            Assert.Equal(BaseServices.Services.Connection.ConnectionProgressStatus.CancelRequested, updates.Last().Status);
        }

        // Demo mode with no sim file installed: no unit answers the scan.
        [Fact]
        public async Task AScanWithoutAnAnsweringUnitEndsSayingNoSystemWasFound()
        {
            var api = Api();
            var statuses = new System.Collections.Generic.List<BaseServices.Services.Connection.VehicleSystemScanProgressStatus>();
            api.VehicleSystemScanStatusChanged += (s, e) => statuses.Add(e.Status);

            await api.ScanVehicleSystemAsync(CommType.Simulator, System.Threading.CancellationToken.None);

            Assert.Equal(BaseServices.Services.Connection.VehicleSystemScanProgressStatus.NoSystemFound, statuses.Last());
        }
    }
}
