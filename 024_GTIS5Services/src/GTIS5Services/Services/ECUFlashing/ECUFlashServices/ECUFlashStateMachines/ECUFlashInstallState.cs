using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.Readers;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using GTIS5Services.Services.Features;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    /// <summary>
    /// This state installs the package's flash data into the erased memory of the target
    /// controller: a download request, the data blocks and the transfer exit for each memory block.
    /// </summary>
    public class ECUFlashInstallState : ECUFlashBaseState
    {
        private const short TransferTimeoutMilliSeconds = 2000;

        public ECUFlashInstallState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Performing state action", nameof(ECUFlashInstallState), nameof(ExecuteAction),
                new List<Argument> { new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" } }), LogLevel.Debug);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));

            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));
            var packageData = FlashPackageData as GTIS5FlashPackageData;
            // Every data block of the session is written in its order; the step succeeds only when the last one did.
            var transferred = packageData != null;
            foreach (var flash in packageData?.OrderedDataBlocks.Select(block => block.Flash).Distinct() ?? Enumerable.Empty<IntelHexFile>())
            {
                packageData.FlashFileData = flash;
                transferred = transferred && await (_dataService as GTIS5DataService).TransferSegments(packageData, TransferTimeoutMilliSeconds, null);
            }
            if (transferred)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed));
            }
            else
            {
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.FLASH_DATA_TRANSFER_FAILED);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Completing state action", nameof(ECUFlashInstallState), nameof(ExecuteAction), null,
                new ReturnValue { Type = "IActionData", Value = _outputActionData }), LogLevel.Debug);
            return _outputActionData;
        }
    }
}
