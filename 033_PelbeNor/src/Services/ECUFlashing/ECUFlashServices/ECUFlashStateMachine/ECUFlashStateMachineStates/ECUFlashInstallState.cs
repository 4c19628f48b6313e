using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using DiagnosticFrameworkStateMachine;

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Flashing step that downloads every segment of the flash file to the unit (request download,
    /// transfer data, transfer exit per segment); the step a failed transfer stopped at picks the
    /// error code.
    /// </summary>
    public class ECUFlashInstallState : ECUFlashBaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashInstallState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string _methodName = "ExecuteAction";
            Logger(LogLevel.Verbose, _methodName, inputActionData: inputActionData);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0, FlashFileReader.TotalDataSize));
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // The data service reports each chunk and segment end; the last report's step tells where a failed transfer stopped.
            ITransferSegmentsResultDataOM last = null;
            bool transferred = await (_dataService as ZENVAZADataService).TransferSegments(FlashFileReader, 2500, e =>
            {
                last = e;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, e.TransfferedSoFar, e.TotalDataSizeToTransfer));
            });

            if (transferred)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, FlashFileReader.TotalDataSize, FlashFileReader.TotalDataSize));
            }
            else
            {
                switch (last?.Step)
                {
                    case TransferSegmentsSteps.transferDataBlockRequestFailed:
                        OnErrorTransitToCompleteState(FlashServiceErrorCodes.REQUEST_DOWNLOAD_FAILED);
                        break;
                    case TransferSegmentsSteps.transferExitRequestFailed:
                        OnErrorTransitToCompleteState(FlashServiceErrorCodes.REQUEST_TRANSFER_EXIT_FAILED);
                        break;
                    default:
                        OnErrorTransitToCompleteState(FlashServiceErrorCodes.TRANSFER_DATA_FAILED);
                        break;
                }
            }

            Logger(LogLevel.Verbose, _methodName, outputData: _outputActionData);
            return _outputActionData;
        }
    }
}
