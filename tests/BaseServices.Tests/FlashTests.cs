using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Services;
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
    /// The flash state machine of the family flash services, over states that stand in for a write
    /// step, and the Intel-hex reader they load their files with.
    /// </summary>
    public class FlashTests
    {
        private const string Hex = ":04100000DEADBEEFB4\n:02100400CAFE22\n:02200000ABCD66\n:00000001FF\n";

        private sealed class WriteState : ECUFlashBaseState
        {
            private readonly bool _fails;

            public WriteState(bool fails, List<IState> next) : base(null, ProgressType.Determinate, "Write", next) { _fails = fails; }

            public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
            {
                await base.ExecuteAction(inputActionData);
                if (_fails)
                {
                    OnErrorTransitToCompleteState(FlashServiceErrorCodes.TRANSFER_DATA_FAILED);
                    return _outputActionData;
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

        [Fact]
        public void IntelHexFileIsReadIntoOneBlockPerRunOfAddresses()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            File.WriteAllText(path, Hex);
            var reader = new FlashFileReaderProvider().GetIntelHexFileReader();

            Assert.True(reader.LoadFile(path));
            File.Delete(path);
            Assert.Equal(new ulong[] { 0x1000, 0x2000 }, reader.BlockData.Select(b => b.Start));
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0xCA, 0xFE }, reader.BlockData[0].Data);
            Assert.Equal(new byte[] { 0xAB, 0xCD }, reader.BlockData[1].Data);
        }

        // A line that lost its record mark leaves a hole in the image, so the file must not count as loaded.
        [Fact]
        public void IntelHexFileWithACorruptedLineIsNotLoaded()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            File.WriteAllText(path, Hex.Replace(":02100400", "02100400"));
            var reader = new FlashFileReaderProvider().GetIntelHexFileReader();

            Assert.False(reader.LoadFile(path));
            File.Delete(path);
        }

        [Fact]
        public async Task AFailingStepPassesOverItsUsualSuccessorToTheFinalState()
        {
            var finish = new FinishState();
            var verify = new WriteState(false, new List<IState> { finish });
            var write = new WriteState(true, new List<IState> { verify, finish });

            var result = (ECUFlashStateActionData)await new ECUFlashFiniteStateMachine(write).Run();

            Assert.Equal(FlashServiceErrorCodes.TRANSFER_DATA_FAILED, result.Status);
            Assert.Same(write, finish.PreviousState);
        }
    }
}
