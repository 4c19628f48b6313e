using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using DiagnosticFrameworkStateMachine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BMSServices.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Erases and writes every block of the Intel hex file through the BMS data service.
    /// </summary>
    public class ECUFlashInstallState : ECUFlashBaseState
    {
        private const short TransferTimeoutMilliSeconds = 2500;

        public ECUFlashInstallState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0, 100));
            await base.ExecuteAction(inputActionData).ConfigureAwait(false);

            // TransferSegments reports each step through the callback: the transfer went through
            // when every block reached its transfer exit and no step failed.
            var failedStep = (TransferSegmentsSteps?)null;
            bool transferred = false;
            if (FlashFileReader != null)
            {
                await ((BMSDataService)_dataService).TransferSegments(FlashFileReader, TransferTimeoutMilliSeconds, result =>
                {
                    if (!result.Status)
                    {
                        failedStep = result.Step;
                    }
                    else
                    {
                        transferred = result.Step == TransferSegmentsSteps.RequestTransferExit;
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, result.TransfferedSoFar, result.TotalDataSizeToTransfer));
                    }
                }).ConfigureAwait(false);
            }

            if (!transferred || failedStep != null)
            {
                OnErrorTransitToCompleteState(failedStep == TransferSegmentsSteps.EraseMemory ? FlashServiceErrorCodes.ERASE_MEMORY_FAILED
                    : failedStep == TransferSegmentsSteps.RequestDownload ? FlashServiceErrorCodes.REQUEST_DOWNLOAD_FAILED
                    : failedStep == TransferSegmentsSteps.RequestTransferExit ? FlashServiceErrorCodes.REQUEST_TRANSFER_EXIT_FAILED
                    : FlashServiceErrorCodes.TRANSFER_DATA_FAILED);
            }
            else
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 100, 100));
            }
            return _outputActionData;
        }
    }
}
