using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.DataServices;
using DiagnosticFrameworkStateMachine;
using Common;
using Common.Models;
using Applications.Core;
using System.Runtime.CompilerServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Flashing step that transfers the blocks of the TELMERIO flash file to the controller through the
    /// TELMERIO data service (TransferBinFile). On failure it signals TRANSFER_DATA_FAILED so the workflow ends.
    /// </summary>
    public class ECUFlashInstallState : ECUFlashBaseState
    {
        private const short TransferTimeoutMilliSeconds = 2500;
        private string className = nameof(ECUFlashInstallState);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashInstallState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var incFnctnNm = "InstallStateExecuteAction";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", className, incFnctnNm), LogLevel.Trace);
            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.FLASHING_STATE_START, 0, 100));

            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // Success is TransferBinFile's last report: the last block's transfer exit, done.
            ITransferSegmentsResultDataOM last = null;
            if (FlashFileReader != null)
            {
                await (_dataService as TELMERIODataService).TransferBinFile(FlashFileReader, TransferTimeoutMilliSeconds, progress =>
                {
                    last = progress;
                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, progress.TransfferedSoFar, progress.TotalDataSizeToTransfer));
                });
            }
            bool transferred = last != null && last.Step == TransferSegmentsSteps.TransferExit && last.Status;
            if (transferred)
            {
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.FLASHING_STATE_COMPLETE, 100, 100));
            }
            else
            {
                base.OnErrorTransitToCompleteState(FlashServiceErrorCodes.TRANSFER_DATA_FAILED);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", className, incFnctnNm, null, new ReturnValue { Type = "IActionData", Value = this._outputActionData }), LogLevel.Trace);
            return this._outputActionData;
        }
    }
}
