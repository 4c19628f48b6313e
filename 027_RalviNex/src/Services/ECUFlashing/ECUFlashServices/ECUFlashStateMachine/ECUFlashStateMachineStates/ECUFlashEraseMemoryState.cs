/*
 * Runs the memory-erase step of ECU flashing as a state-machine state. ExecuteAction sends a start
 * progress event, runs the base state's action, and reports in-progress. It then asks the data
 * service, cast through TELMERIODataService to UDSDataService, to erase memory. Success sends the
 * complete event, while failure passes MEMORY_ERASE_FAILED to the base class's error transition.
 * Either way it returns the state's output data.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;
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
    public class ECUFlashEraseMemoryState : ECUFlashBaseState
    {
        /// <summary>
        /// Used as the class name in every trace message this state writes.
        /// </summary>
        private string className = nameof(ECUFlashEraseMemoryState);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashEraseMemoryState(IDataService dataService
            , ProgressType progressType
            , string description = ""
            , List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var incFnctnNm = "EraseMemoryStateExecuteAction";

            var logArguments = new List<Argument>()
            {
                new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" },
            };

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", className, incFnctnNm, logArguments), LogLevel.Trace);
            }


            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                this._description, FlashingStateStatus.FLASHING_STATE_START, 0, 100
                ));

            // Runs the base action on a pool thread and waits for it to finish before the erase
            // starts; its returned value is discarded.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, 0, 100
                ));

            // The erase call needs a data service that is a TELMERIODataService and can be cast to
            // UDSDataService; any other service makes the cast fail.
            if (((EltaNia.Services.UDSDataService)(_dataService as TELMERIODataService)).EraseMemory())
            {
                // The complete event is sent with a progress value of 0 out of 100, the same
                // numbers as the start event.
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                    this._description, FlashingStateStatus.FLASHING_STATE_COMPLETE, 0, 100
                    ));
            }
            else
            {
                // No complete event is sent on this path; the error code goes to the base class
                // instead.
                base.OnErrorTransitToCompleteState(FlashServiceErrorCodes.MEMORY_ERASE_FAILED);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", className, incFnctnNm, null, new ReturnValue { Type = "IActionData", Value = this._outputActionData }), LogLevel.Trace);

            // The same output object is returned after a successful erase and after a failed one.
            return this._outputActionData;
        }
    }
}
