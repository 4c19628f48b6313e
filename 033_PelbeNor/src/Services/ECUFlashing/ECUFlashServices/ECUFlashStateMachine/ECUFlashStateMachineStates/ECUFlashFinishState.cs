using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Applications.Core;
using Common;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// The last flashing step, reached after a good flash or from any failed step: it releases the
    /// data session and the connection, and passes on the status it was given.
    /// </summary>
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        private readonly ICommService _commService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashFinishState(ICommService commService, IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string _methodName = "ExecuteAction";
            Logger(LogLevel.Verbose, _methodName, inputActionData: inputActionData);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            var status = (inputActionData as ECUFlashStateActionData)?.Status ?? FlashServiceErrorCodes.NoError;
            try
            {
                _dataService.Teardown();
                _commService.CloseConnection();
            }
            catch
            {
                status = status == FlashServiceErrorCodes.NoError ? FlashServiceErrorCodes.GeneralDeviceError : status;
            }

            _outputActionData = new ECUFlashStateActionData { Status = status };
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, status == FlashServiceErrorCodes.NoError ? FlashingStateStatus.Completed : FlashingStateStatus.Failed));
            Logger(LogLevel.Verbose, _methodName, outputData: _outputActionData);
            return _outputActionData;
        }
    }
}
