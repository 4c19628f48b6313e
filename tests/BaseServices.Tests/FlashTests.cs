using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>
    /// Flashes a small Intel-hex file onto a simulated ECU (a memory map) through ECUFlashService,
    /// its state machine, the flash states and the hex reader, as the family flash services do.
    /// </summary>
    public class FlashTests
    {
        private const string Hex = ":04100000DEADBEEFB4\n:02100400CAFE22\n:02200000ABCD66\n:00000001FF\n";

        private sealed class SimulatedEcu
        {
            public readonly Dictionary<ulong, byte> Memory = new Dictionary<ulong, byte>();
            public bool FailWrite;
        }

        private sealed class WriteState : ECUFlashBaseState
        {
            private readonly SimulatedEcu _ecu;

            public WriteState(SimulatedEcu ecu, List<IState> next) : base(null, ProgressType.Determinate, "Write", next) { _ecu = ecu; }

            public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
            {
                await base.ExecuteAction(inputActionData);
                if (_ecu.FailWrite)
                {
                    OnErrorTransitToCompleteState(FlashServiceErrorCodes.TRANSFER_DATA_FAILED);
                    return _outputActionData;
                }
                foreach (FlashFileBlock block in FlashFileReader.BlockData)
                {
                    for (int i = 0; i < block.Data.Count; i++) { _ecu.Memory[block.Start + (ulong)i] = block.Data[i]; }
                }
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(Description, FlashingStateStatus.Finished, 100));
                return _outputActionData;
            }
        }

        private sealed class FinishState : ECUFlashBaseState
        {
            public FinishState() : base(null, ProgressType.Indeterminate, "Finish") { }

            public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
            {
                await base.ExecuteAction(inputActionData);
                return inputActionData;
            }
        }

        private sealed class SimulatedFlashService : ECUFlashService
        {
            private readonly SimulatedEcu _ecu;

            public SimulatedFlashService(SimulatedEcu ecu)
                : base(new ECUFlashServiceContext(new TestSystem(), null, Path.GetTempPath(), null)) { _ecu = ecu; }

            protected override bool BuildFlashingStates()
            {
                var finish = new FinishState();
                _ecuFlashStates.Add(new WriteState(_ecu, new List<IState> { finish }));
                _ecuFlashStates.Add(finish);
                return true;
            }

            public override async Task<IActionData> Reflash(string flashFilePath = "")
            {
                BuildFlashingStates();
                GetFlashingSteps();
                _flashFileReader = new FlashFileReaderProvider().GetIntelHexFileReader();
                if (!LoadFlashFile(flashFilePath))
                {
                    return new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FAILED_READING_FLASH_FILE };
                }
                _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
                IActionData result = await _ecuFlashFiniteStateMachine.Run();
                FireReflashCompletedEvent();
                return result;
            }
        }

        internal sealed class TestSystem : IVehicleSystem
        {
            public string Id { get; set; } = "ECU";
            public string Title => Id;
            public string Description => Id;
            public string ProductType => Id;
            public Controller Controller { get; } = new Controller();
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => false;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported { get; set; }
            public string SystemRecoverableOn { get; set; } = "";
            public object Clone() => this;
        }

        private static async Task<(FlashServiceErrorCodes Status, List<IFlashingProgressEventArgs> Progress, bool Completed)> Flash(SimulatedEcu ecu, string hex)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            if (hex != null) { File.WriteAllText(path, hex); }
            var service = new SimulatedFlashService(ecu);
            var progress = new List<IFlashingProgressEventArgs>();
            bool completed = false;
            service.ProgressChanged += (s, e) => progress.Add(e);
            service.OnReflashCompleted += (s, c) => completed = true;
            var result = (ECUFlashStateActionData)await service.Reflash(path);
            File.Delete(path);
            return (result.Status, progress, completed);
        }

        [Fact]
        public async Task FlashesTheHexBlocksIntoEcuMemory()
        {
            var ecu = new SimulatedEcu();
            var outcome = await Flash(ecu, Hex);

            Assert.Equal(FlashServiceErrorCodes.NOERROR, outcome.Status);
            Assert.True(outcome.Completed);
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0xCA, 0xFE }, Enumerable.Range(0x1000, 6).Select(a => ecu.Memory[(ulong)a]));
            Assert.Equal(0xCD, ecu.Memory[0x2001]);
            Assert.Equal(8, ecu.Memory.Count);
            Assert.Contains(outcome.Progress, p => p.StepStatus == FlashingStateStatus.Finished);
        }

        [Fact]
        public async Task FailingStepJumpsToTheFinalStateWithItsError()
        {
            var ecu = new SimulatedEcu { FailWrite = true };
            var outcome = await Flash(ecu, Hex);

            Assert.Equal(FlashServiceErrorCodes.TRANSFER_DATA_FAILED, outcome.Status);
            Assert.Empty(ecu.Memory);
            Assert.Contains(outcome.Progress, p => p.StepStatus == FlashingStateStatus.Failed);
        }

        [Fact]
        public async Task AFailingStepPassesOverItsUsualSuccessorToTheFinalState()
        {
            var finish = new FinishState();
            var verify = new WriteState(new SimulatedEcu(), new List<IState> { finish });
            var write = new WriteState(new SimulatedEcu { FailWrite = true }, new List<IState> { verify, finish });

            var result = (ECUFlashStateActionData)await new ECUFlashFiniteStateMachine(write).Run();

            Assert.Equal(FlashServiceErrorCodes.TRANSFER_DATA_FAILED, result.Status);
            Assert.Same(write, finish.PreviousState);
        }

        [Fact]
        public async Task MissingFileStopsBeforeTheStateMachine()
        {
            var outcome = await Flash(new SimulatedEcu(), null);

            Assert.Equal(FlashServiceErrorCodes.FAILED_READING_FLASH_FILE, outcome.Status);
            Assert.False(outcome.Completed);
        }
    }
}
