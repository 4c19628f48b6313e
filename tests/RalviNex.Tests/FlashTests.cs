using System.Collections.Generic;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.Connection;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using DiagnosticFrameworkStateMachine;
using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using MetadataServices.Metadata;
using RalviNex.Services.ECUFlashing.ECUFlashServices;
using RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Xunit;

namespace RalviNex.Tests
{
    public class FlashTests
    {
        // The TELMERIO product as the connection service lists it from the shipped application metadata.
        internal static IVehicleSystem TelmerioVehicle(string dir, CommType commType) => new ConnectionService(VCIDriverType.RP1210C, new ConnectionServiceResources
        {
            ApplicationMetadataService = new ApplicationMetadataService(dir), TranslationMetadataService = new TranslationMetadataService(dir)
        }).GetAllSupportedSystems(commType).Single(s => s.Id == "TELMERIO");

        [Theory]
        [InlineData(RunLocation.OEM, 8)]
        [InlineData(RunLocation.Vehicle, 6)]
        public void FactoryFlashSavesAndRestoresParametersAroundTheInstall(RunLocation location, int steps)
        {
            using (var sim = new TelmerioSim())
            {
                var flash = new OTISECUFlashService(new ECUFlashServiceContext(TelmerioVehicle(sim.Dir, CommType.Simulator), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                var preparation = flash.PrepareForFlashing(new OTISECUFlashConnectionConfig("") { CurrentRunLocation = location });
                Assert.True(preparation.Result.Success);
                Assert.Equal(steps, preparation.FlashingSteps.Count);
            }
        }

        [Fact]
        public void AFlashPreparedAgainHoldsOnlyTheNewChain()
        {
            using (var sim = new TelmerioSim())
            {
                var flash = new OTISECUFlashService(new ECUFlashServiceContext(TelmerioVehicle(sim.Dir, CommType.Simulator), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                Assert.True(flash.PrepareForFlashing(new OTISECUFlashConnectionConfig("") { CurrentRunLocation = RunLocation.OEM }).Result.Success);
                var preparation = flash.PrepareForFlashing(new OTISECUFlashConnectionConfig("") { CurrentRunLocation = RunLocation.Vehicle });
                Assert.True(preparation.Result.Success);
                Assert.Equal(6, preparation.FlashingSteps.Count);
            }
        }

        [Fact]
        public void ReflashOfAFileThatDoesNotLoadIsRefused()
        {
            using (var sim = new TelmerioSim())
            {
                var flash = new OTISECUFlashService(new ECUFlashServiceContext(TelmerioVehicle(sim.Dir, CommType.Simulator), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                bool completed = false;
                flash.OnReflashCompleted += (s, e) => completed = true;
                var result = (ECUFlashStateActionData)flash.Reflash(System.IO.Path.Combine(sim.Dir, "missing.bin")).Result;
                Assert.Equal(FlashServiceErrorCodes.INVALID_FLASH_FILE, result.Status);
                Assert.True(completed);
            }
        }

        [Theory]
        [InlineData(false, FlashServiceErrorCodes.NO_COMMUNICATION)]
        [InlineData(true, FlashServiceErrorCodes.CONNECTION_FAILED)]
        public void ReflashOfAUnitThatCannotBeReprogrammedEndsAtTheFinishWithItsCode(bool connected, FlashServiceErrorCodes code)
        {
            // Neither in boot state nor with its boot-mode interface enabled (the demo unit answers neither): the preparing step refuses it (or finds no link) and the run goes to the finish step.
            using (var sim = new TelmerioSim())
            {
                var flash = new OTISECUFlashService(new ECUFlashServiceContext(TelmerioVehicle(sim.Dir, CommType.Simulator), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                Assert.True(flash.PrepareForFlashing(new OTISECUFlashConnectionConfig("") { CurrentRunLocation = RunLocation.Vehicle }).Result.Success);
                System.IO.File.WriteAllText(System.IO.Path.Combine(sim.Dir, "cal.hex"), "<ProductID>S01</ProductID>\n");
                if (!connected) sim.Comm.CloseConnection();
                Assert.Equal(code, ((ECUFlashStateActionData)flash.Reflash(System.IO.Path.Combine(sim.Dir, "cal.hex")).Result).Status);
            }
        }

        [Fact]
        public void FactoryRestoreListsAnOptionalParameterWhoseRestoreFailed()
        {
            // ENGINE_HOURS: the shipped metadata's optional save-and-restore parameter, in the FnP view; the sim's checked write fails.
            using (var sim = new TelmerioSim(TelmerioSim.Feature("FUNCTION4", "{\"Id\":\"FUNCTION4\",\"Elements\":[{\"DID\":\"ENGINE_HOURS\"}]}")))
            {
                // A file for the unit's product (PID).
                var reader = new TELMERIOFlashFileReader();
                System.IO.File.WriteAllText(System.IO.Path.Combine(sim.Dir, "cal.hex"), "<ProductID>TELMERIO</ProductID>\n");
                Assert.True(reader.LoadFile(System.IO.Path.Combine(sim.Dir, "cal.hex")));
                // Saved then restored, as the factory reflash chains them; the sim stops the restore's session set-up (superuser), so its restore pass is run by itself.
                var restore = new ECUFlashParametersRestoreState(sim.Data, new OTISECUFlashConnectionConfig(""), sim.Metadata, ProgressType.GENERAL);
                var save = new ECUFlashParametersSaveState(sim.Data, sim.Metadata, true, ProgressType.GENERAL, sim.Metadata.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__CLEAR_SAVE, TargetMetadataType.PageMessage), new List<IState> { restore });
                typeof(ECUFlashBaseState).GetProperty(nameof(ECUFlashBaseState.FlashFileReader)).SetValue(restore, reader);
                new DiagnosticFrameworkAutoTransitionFSM(save).Run().Wait();
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                Assert.Equal(FlashServiceErrorCodes.NoError, typeof(ECUFlashParametersRestoreState).GetMethod("PerformRestore", flags).Invoke(restore, null));
                Assert.Equal("ENGINE_HOURS", Assert.Single((List<IParameter>)typeof(ECUFlashParametersRestoreState).GetField("_resetNvmOptionalParameters", flags).GetValue(restore)).ID);
            }
        }
    }
}
