using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using EltaNia.Models.Feature;
using EltaNia.Services;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    using static DashboardJobsTests;

    // Each family's jobs through its own system service, as SystemFactory builds it for the screens, on systems in demo
    // mode (the shipped sim file): the calls the dataplate, faults, FnP and live-data view models make, in screen order.
    [Collection("App")]
    public class FamilyJobsTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-family-" + Guid.NewGuid().ToString("N"))).FullName;
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        private async Task<IVehicleSystem> Connect(string id) => _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);

        // FaultsDashBoardViewModel: ReadDTC, Execute_ClearFaults (not locked; the key-cycle prompts that follow are answered
        // on the console dialog), then ReadDTC again, which shows the cleared list.
        private static async Task<DTCElement> ReadClearAndReRead(IVehicleSystem system)
        {
            var faults = (DTCService)system.SystemService.GetFeatureService("FAULTS");
            DTCElement fault = Assert.Single(faults.ReadDTCs());
            Assert.Equal(("P1A2B", "110", "0", "ACTIVE"), (fault.Id, fault.SPN, fault.FMI, fault.Status));
            Assert.False(faults.IsClearDTCLocked());
            Console.SetIn(new StringReader("ok\nok\nok\n"));
            Assert.True(await faults.ClearDTCs());
            Assert.Empty(faults.ReadDTCs());
            return fault;
        }

        // ELFA3 and ELFA3 V3.1 (the listed product "3.1", with its own feature factory and data service): faults through
        // the variant's DTC service, and the FnP tab's read.
        [Theory]
        [InlineData("ELFA3", "DTCService")]
        [InlineData("3.1", "ELFA3_V3_1DTCService")]
        public async Task Elfa3ReadsFaultsThroughTheVariantsServiceReadsParametersAndClearsFaults(string id, string dtcService)
        {
            IVehicleSystem system = await Connect(id);
            Assert.Equal(dtcService, system.SystemService.GetFeatureService("FAULTS").GetType().Name);
            Assert.Equal("3", (await ReadClearAndReRead(system)).Count);
            Assert.Equal("90", ((FnPElement)Assert.Single(((FnPService)system.SystemService.GetFeatureService("FNP")).BuildTree())).ECMValue);
        }

        // CCU2 (the accessory inverter): faults, the FnP tab's read, and DMLGridViewModel's play (StartMonitoring at the
        // real-time rate) showing the monitored values in the user's units.
        [Fact]
        public async Task AccessoryInvertorClearsFaultsReadsParametersAndMonitorsLiveData()
        {
            IVehicleSystem system = await Connect("CCU2");
            await ReadClearAndReRead(system);
            Assert.Equal("90", ((FnPElement)Assert.Single(((FnPService)system.SystemService.GetFeatureService("FNP")).BuildTree())).ECMValue);

            var dml = (IDMLService)system.SystemService.GetFeatureService(EltaNia.Models.Constants.Features.DML);
            var parameters = dml.GetAvailableParameters();
            var read = new ManualResetEventSlim();
            ((IDMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => read.Set();
            dml.StartMonitoring(0, parameters.Select(p => p.ID).ToList());
            Assert.True(read.Wait(5000));
            dml.StopMonitoring();
            Assert.Equal(new[] { "COOLANT_TEMP=90 degC", "VEHICLE_DISTANCE=80000 km", "ENGINE_HOURS=2000 h" }, parameters.Select(p => p.ID + "=" + p.DisplayValue + " " + p.DisplayUnit));
        }

        // BMS, GTIS5 (IBCR faults), GEN45 and TELMERIO (OTIS faults, clear unlocked by its security domains) through their own DTC services.
        [Theory]
        [InlineData("BMS")]
        [InlineData("GTIS5")]
        [InlineData("GEN45")]
        [InlineData("TELMERIO")]
        public async Task FaultsAreReadClearedAndReadAgainEmpty(string id)
        {
            Assert.Equal("3", (await ReadClearAndReRead(await Connect(id))).Count);
        }
    }
}
