/*
 * Runs the dependency-check step of a flashing sequence as a state. It first runs the base state's
 * action, then asks the ELFA3_V3_1DataService whether the programming dependencies are met. It
 * reports progress through FlashingProgressEventArgs as Pending, then Running, then Completed. A
 * failed check is not thrown: it becomes FLASH_IN_COMPLETE and is passed to
 * OnErrorTransitToCompleteState. The method returns whatever _outputActionData holds when it ends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using DiagnosticFrameworkStateMachine;
using Applications.Core;
using Common.Models;
using System;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashCheckingState : ECUFlashBaseState
    {
        private readonly string _className = "ECUFlashCheckingState";

        #region Public Implementation

        /// <param name="dataService"></param>
        /// <param name="progressType"></param>
        /// <param name="description"></param>
        /// <param name="possibleNextStates"></param>
        public ECUFlashCheckingState(IDataService dataService, ProgressType progressType, string description = "",
            List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }




        /// <param name="inputActionData"></param>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string actionDescription = "";


            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "Start", _className,
                        actionDescription),
                    LogLevel.Entry);
            }


            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Pending, 0.0, 100.0));



            // The base action runs on a worker task and is awaited here, so its work is finished
            // before the dependency check and the progress events that follow.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            FlashServiceErrorCodes errorCode = FlashServiceErrorCodes.SUCCESS;



            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Running, 0.0,
                100.0));

            // True reports 90 of 100 and leaves errorCode at SUCCESS. False sets
            // FLASH_IN_COMPLETE, so the 90 event is never raised.
            if ((_dataService as ELFA3_V3_1DataService).CheckProgrammingDependencies())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Running, 90.0,
                    100.0));
            }
            else
            {
                errorCode = FlashServiceErrorCodes.FLASH_IN_COMPLETE;
            }



            // Success ends the state with a Completed event at 100 of 100. Any other code skips
            // that event and hands the code to the base class's error transition instead.
            if (errorCode == FlashServiceErrorCodes.SUCCESS)
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed,
                    100.0, 100.0));
            else
            {
                OnErrorTransitToCompleteState(errorCode);
            }


            // The end log is written after either outcome. It carries the type name and value of
            // _outputActionData, and the type name is null when that field is null.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "End", _className,
                    actionDescription, null,
                    new ReturnValue {Type = _outputActionData?.GetType().Name, Value = _outputActionData}),
                LogLevel.Entry);

            return _outputActionData;
        }

        #endregion
    }
}
