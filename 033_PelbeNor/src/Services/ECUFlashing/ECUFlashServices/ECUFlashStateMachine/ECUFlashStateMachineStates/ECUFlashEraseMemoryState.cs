/*
 * Runs the memory-erase step of an ECU flash sequence: once the base state's action has finished,
 * it asks the data service to erase memory and reports the result. Success is reported as a
 * Complete progress event, and a failed erase goes to OnErrorTransitToCompleteState with
 * Service_3_Memory_Erase. _dataService must be a UDSDataService, because the as-cast would
 * otherwise give null and the call would throw.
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

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashEraseMemoryState : ECUFlashBaseState
    {
        private string _className = "ECUFlashEraseMemoryState";
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashEraseMemoryState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string _methodName = "ExecuteAction";

            Logger(LogLevel.Verbose, _methodName, inputActionData: inputActionData);


            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Starting, 0, 100, null));

            // Blocks a pool thread on the base action's Result and awaits that task, so the erase
            // starts only after the base work is done; the base result is discarded.
            await Task.Factory.StartNew(() =>
            {
                Logger(LogLevel.Verbose, _methodName);
                return base.ExecuteAction(inputActionData).Result;
            });

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressStep, 0, 100, null));

            // The erase is one call with no retry, so a single false return ends the step with the
            // error code below.
            if ((_dataService as UDSDataService).EraseMemory())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Complete, 0, 100, null));
            }
            else
            {
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.Service_3_Memory_Erase);
            }

            Logger(LogLevel.Verbose, _methodName, outputData: _outputActionData);
            return _outputActionData;
        }
    }
}
