using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using System.Threading.Tasks;

namespace BMSServices.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Last flashing step (no next state): returns the BMS to its default session and hands on the
    /// result of the steps before it.
    /// </summary>
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        private readonly ICommService _commService;

        public ECUFlashFinishState(ICommService commService, IDataService dataService, ProgressType progressType, string description = "")
            : base(dataService, progressType, description, null)
        {
            _commService = commService;
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));
            await base.ExecuteAction(inputActionData).ConfigureAwait(false);

            await Task.Run(() => ((BMSDataService)_dataService).SetSession(SessionType.Default)).ConfigureAwait(false);

            if (inputActionData is ECUFlashStateActionData input)
            {
                _outputActionData = input;
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Finished, 100, 100));
            return _outputActionData;
        }
    }
}
