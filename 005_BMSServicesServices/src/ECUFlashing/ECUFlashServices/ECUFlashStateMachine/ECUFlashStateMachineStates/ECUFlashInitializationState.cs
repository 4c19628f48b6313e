using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BMSServices.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// First flashing step: brings the BMS into its programming (bootloader) session.
    /// </summary>
    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        private const int BootloaderRetryCount = 10;
        private readonly ICommService _commService;
        private readonly ECUFlashConnectionConfig _ecuFlashConnectionConfig;

        public ECUFlashInitializationState(IDataService dataService, ICommService commService, ECUFlashConnectionConfig ecuFlashConnectionConfig,
            ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
            _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));
            await base.ExecuteAction(inputActionData).ConfigureAwait(false);

            if (await Task.Run(() => ((BMSDataService)_dataService).GoToBootloaderState(BootloaderRetryCount)).ConfigureAwait(false))
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 100));
            }
            else
            {
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.FAILED_TO_GO_TO_BOOTLOADER);
            }
            return _outputActionData;
        }
    }
}
