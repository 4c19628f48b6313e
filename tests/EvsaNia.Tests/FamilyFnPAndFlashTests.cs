using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using Common;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Services;
using EvsaNia.Common;
using RalviNex.Services.ECUFlashing.ECUFlashServices;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    using static DashboardJobsTests;

    // Jobs of the families through the program's join (SystemFactory / EcuFlashFactory as DiagnosticAPIs builds them),
    // on systems in demo mode, in the calls their screens make.
    [Collection("App")]
    public class FamilyFnPAndFlashTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-joined2-" + Guid.NewGuid().ToString("N"))).FullName;
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        private async Task<IVehicleSystem> Connect(string id) => _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);

        // FNPDashBoardViewModel on a GEN4.5 system: its own FnP service, the grid's edit, Execute_SendToSCMCommand.
        [Fact]
        public async Task Gen45FnPEditIsWrittenToTheController()
        {
            IVehicleSystem system = await Connect("GEN45");
            var fnp = (FnPService)system.SystemService.GetFeatureService("FNP");
            Assert.Equal("GEN45FnPService", fnp.GetType().Name);
            var speed = (FnPElement)Assert.Single(fnp.BuildTree());
            speed.ECMValue = "75";
            Console.SetIn(new StringReader("ok\nok\nok\n"));   // GEN45's key-cycle prompts after a write
            Assert.Equal(WriteAdjustmentStatus.Success, (await fnp.WriteAdjustments(false)).Status);
            Assert.Equal("75", system.SystemService.CommService.Read("MAX_SPEED").Value.ToString());
        }

        // ReflashViewModel.PopulateFlashInformationAsync: disconnect, GetFlashService (EcuFlashFactory by system type), then
        // PrepareForFlashing, whose steps the screen lists; TELMERIO takes its OTIS config.
        [Theory]
        [InlineData("TELMERIO", 6)]
        [InlineData("MSCM", 5)]
        [InlineData("ZENVAZA", 6)]
        [InlineData("BMS", 5)]
        public async Task FlashServiceOfEachFamilyPreparesItsSteps(string id, int steps)
        {
            IVehicleSystem system = await Connect(id);
            DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            IECUFlashService flash = await DiagnosticAPIs.Instance.ConnectionService.GetFlashService(system, false);
            ECUFlashConnectionConfig config = id == "TELMERIO" ? new OTISECUFlashConnectionConfig("") : new ECUFlashConnectionConfig();
            config.CurrentRunLocation = RunLocation.APPLICATION;
            IFlashingPreparationResult prepared = flash.PrepareForFlashing(config);
            Assert.True(prepared.Result.Success);
            Assert.Equal(steps, prepared.FlashingSteps.Count);
        }
    }
}
