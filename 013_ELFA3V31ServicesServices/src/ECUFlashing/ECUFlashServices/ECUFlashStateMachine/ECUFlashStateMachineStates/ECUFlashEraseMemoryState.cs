/*
 * Runs the erase-memory step of the flashing state machine. It reports started, runs the shared
 * base-state action, reports completed, then asks the UDS data service to erase memory. A true
 * result is reported as executed, and a false one passes kEraseMemoryFailed to the base state's
 * error transition. Either way it logs the exit and returns the base state's output action data.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashEraseMemoryState : ECUFlashBaseState
    {
        /// <summary>
        /// Holds the runtime type name, so log lines name the concrete state.
        /// </summary>
        private string _instanceName;

        public ECUFlashEraseMemoryState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = default(List<IState>)) : base(dataService, progressType, description, possibleNextStates)
        {
            _instanceName = GetType().Name;
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = "Erase Memory Base...";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.kDebug))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.kDebug, "Executing", _instanceName, methodName, (List<Argument>)null, (ReturnValue)null, (Exception)null), LogLevel.kDebug);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kStarted, 0.0, 100.0, (IResultData)null));
            // The base action is awaited first, so the completed event follows it; completed fires
            // before the erase itself, and executed fires only after a successful erase.
            await BaseExecuteAction(inputActionData);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kCompleted, 0.0, 100.0, (IResultData)null));
            // The injected data service must be a UDSDataService, because the as-cast gives null
            // otherwise and the call throws; -1 is passed as it stands.
            if ((_dataService as UDSDataService).EraseMemory(-1))
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kExecuted, 0.0, 100.0, (IResultData)null));
            else
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.kEraseMemoryFailed);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.kDebug, "Exiting", _instanceName, methodName, (List<Argument>)null, new ReturnValue()
            {
                Type = "IActionData",
                Value = (object)_outputActionData
            }, (Exception)null), LogLevel.kDebug);
            return _outputActionData;
        }

        /// <summary>
        /// Lets the async method reach the base implementation through a plain method call, and
        /// NoInlining keeps it a separate call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task<IActionData> BaseExecuteAction(IActionData inputActionData)
        {
            return base.ExecuteAction(inputActionData);
        }
    }
}
