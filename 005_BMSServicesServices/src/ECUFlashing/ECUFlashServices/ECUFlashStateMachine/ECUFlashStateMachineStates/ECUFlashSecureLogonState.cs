using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using DiagnosticFrameworkStateMachine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BMSServices.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Unlocks the BMS bootloader with the programming security level (seed and key).
    /// </summary>
    public class ECUFlashSecureLogonState : ECUFlashBaseState
    {
        public ECUFlashSecureLogonState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));
            await base.ExecuteAction(inputActionData).ConfigureAwait(false);

            if (await Task.Run(() => ((BMSDataService)_dataService).EnableSecurity(SecurityAccessLevel.Programming)).ConfigureAwait(false))
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 100));
            }
            else
            {
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.SECURITY_ACCESS_FAILED);
            }
            return _outputActionData;
        }
    }
}
