using System.Collections.Generic;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.Connection;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using RalviNex.Services.ECUFlashing.ECUFlashServices;
using Xunit;

namespace RalviNex.Tests
{
    public class FlashTests
    {
        private sealed class TelmerioVehicle : IVehicleSystem
        {
            public string Id => "TELMERIO";
            public string Title => Id;
            public string Description => Id;
            public string ProductType => Id;
            public Controller Controller { get; } = new Controller { SystemType = "Telmerio DCP/SCP", SystemId = "TELMERIO" };
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => this;
        }

        [Theory]
        [InlineData(RunLocation.OEM, 8)]
        [InlineData(RunLocation.Vehicle, 6)]
        public void FactoryFlashSavesAndRestoresParametersAroundTheInstall(RunLocation location, int steps)
        {
            using (var sim = new TelmerioSim())
            {
                var flash = new OTISECUFlashService(new ECUFlashServiceContext(new TelmerioVehicle(), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                var preparation = flash.PrepareForFlashing(new OTISECUFlashConnectionConfig("") { CurrentRunLocation = location });
                Assert.True(preparation.Result.Success);
                Assert.Equal(steps, preparation.FlashingSteps.Count);
            }
        }

        [Fact]
        public void ReflashOfAFileThatDoesNotLoadIsRefused()
        {
            using (var sim = new TelmerioSim())
            {
                var flash = new OTISECUFlashService(new ECUFlashServiceContext(new TelmerioVehicle(), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                bool completed = false;
                flash.OnReflashCompleted += (s, e) => completed = true;
                var result = (ECUFlashStateActionData)flash.Reflash(System.IO.Path.Combine(sim.Dir, "missing.bin")).Result;
                Assert.Equal(FlashServiceErrorCodes.INVALID_FLASH_FILE, result.Status);
                Assert.True(completed);
            }
        }
    }
}
