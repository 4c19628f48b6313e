/*
 * Runs the checking step of ECU flashing: it runs the base state's action, then checks the flash
 * data's integrity, then the programming dependencies, then resets the ECU and waits a fixed time
 * while reporting progress. Each step runs only if the one before it passed, and the first failure
 * goes to OnErrorTransitToCompleteState with its own error code. Progress is reported at 30 and
 * 60, climbs toward 90 during the wait, and ends at 100 with Complete on success. All three checks
 * cast the data service to CYLADORDataService, so it must be that type; otherwise the as-cast
 * yields null and the call throws.
 */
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

namespace SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashCheckingState : ECUFlashBaseState
    {
        private string strClassName;

        // Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashCheckingState(IDataService dataService, ProgressType progressType, string description = "", System.Collections.Generic.List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
            // Class name used in the Entering and Leaving trace messages.
            this.strClassName = "ECUFlashCheckingState";
        }

        // Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string strFunctionName = "ExecuteAction";

            // The argument list is only built when trace logging is enabled; the Leaving message
            // further down is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>();
                argumentList.Add(new Argument() { Name = "inputActionData", Value = inputActionData, Type = "IActionData" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", this.strClassName, strFunctionName, argumentList, null, null), LogLevel.Trace);
            }

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));

            // The base action runs on a separate task, which blocks on its Result there, and it is
            // awaited so the checks below run only after it finishes; an exception from it
            // surfaces here wrapped in an AggregateException.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));

            // Check data integrity
            if ((this._dataService as CYLADORDataService).CheckDataIntegrity(FlashFileReader))
            {
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 30));

                // Check that programming session can start on this ECU
                if ((this._dataService as CYLADORDataService).CheckProgrammingDependencies())
                {
                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 60));
                    var resultFromWaitForECUReset = await WaitForFinalECUState();

                    // Only Successful reports completion; any other code from the reset wait is
                    // passed on as the error.
                    if (resultFromWaitForECUReset == FlashServiceErrorCodes.Successful)
                        this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Complete, 100));
                    else
                        this.OnErrorTransitToCompleteState(resultFromWaitForECUReset);
                }
                else
                    this.OnErrorTransitToCompleteState(FlashServiceErrorCodes.ProgrammingDependenciesCheckFailure);
            }
            else
                this.OnErrorTransitToCompleteState(FlashServiceErrorCodes.DataIntegrityCheckFailure);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Leaving", this.strClassName, strFunctionName, null, new ReturnValue() { Value = this._outputActionData, Type = "IActionData" }, null), LogLevel.Trace);
            
            return this._outputActionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> WaitForFinalECUState()
        {
            string strFunctionName = "WaitForFinalECUState";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", this.strClassName, strFunctionName, null, null, null), LogLevel.Trace);

            // Stays Successful unless ECUReset returns false; the timed wait below never changes
            // it.
            FlashServiceErrorCodes resultFromFinalECUState = FlashServiceErrorCodes.Successful;

            if ((this._dataService as CYLADORDataService).ECUReset())
            {
                double dblProgress = 60;
                int iIntervalMs = 500;

                DateTime dtStart = DateTime.Now;

                double dblMaxTime = 7000;
                // 7000 / 500 gives 14 ticks, so each tick adds 30 / 14, about 2.14, enough to take
                // progress from 60 to 90 over a full 7000 ms.
                double dblProgressInc = 30 / (dblMaxTime / iIntervalMs);

                // Wait some time to ensure the ECU actually has started the resetting process, otherwise next request could change the state of the machine before ECU is triggered to reset
                int iTimeToWaitBeforeNextStateCheckRequest = iIntervalMs * 10;
                // Pauses for 10 × 500 = 5000 ms. dtStart is taken before this pause, so the pause
                // counts toward the 7000 ms limit and only about four 500 ms ticks follow, taking
                // progress to roughly 68.6.
                await Task.Delay(iTimeToWaitBeforeNextStateCheckRequest);
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, dblProgress));

                // The loop has no early exit and does not query the ECU; it only paces progress
                // events until the time limit passes.
                while ((DateTime.Now - dtStart).TotalMilliseconds <= dblMaxTime)
                {
                    await Task.Delay(iIntervalMs);

                    // Increment progress
                    dblProgress = Math.Min(dblProgress + dblProgressInc, 90);
                    // Math.Min caps the reported value at 90, leaving 100 for the caller's
                    // Complete event.
                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, dblProgress));
                }
            }
            else
                resultFromFinalECUState = FlashServiceErrorCodes.ECUResetFailure;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Leaving", this.strClassName, strFunctionName, null, new ReturnValue() { Value = resultFromFinalECUState, Type = "FlashServiceErrorCodes" }, null), LogLevel.Trace);

            return resultFromFinalECUState;
        }

    }
}
