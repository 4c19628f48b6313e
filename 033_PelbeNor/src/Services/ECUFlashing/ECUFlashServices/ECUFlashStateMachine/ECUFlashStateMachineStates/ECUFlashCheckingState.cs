/*
 * Runs the checking step of an ECU flash sequence: once the base state's action has finished, it
 * checks programming dependencies, then resets the ECU and waits for the controller to leave its
 * boot state. Listeners get progress events at fixed points: 0, then 10, then a value rising from
 * 20 toward 90 while polling, and 100 on success. A failure is not thrown; it goes to
 * OnErrorTransitToCompleteState with a specific error code. _dataService must be a
 * ZENVAZADataService, because both methods use an as-cast and call it directly, so any other type
 * gives null and throws.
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

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashCheckingState : ECUFlashBaseState
    {
        private string _className = "ECUFlashCheckingState";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashCheckingState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string _methodName = "ExecuteAction";

            Logger(LogLevel.Verbose, _methodName, inputActionData: inputActionData);

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Starting, 0, 100, null));

            await Task.Factory.StartNew(() =>
            {
                Logger(LogLevel.Verbose, _methodName);
                return base.ExecuteAction(inputActionData).Result;
            });

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressStep, 0, 100, null));

            // A false result skips the reset and ends the step with
            // Not_All_Dependencies_Installed.
            if ((_dataService as ZENVAZADataService).CheckProgrammingDependencies())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressStep, 10, 100, null));
                // The reset runs only after the dependencies pass, and any code other than
                // No_Error is passed unchanged to the error transition.
                FlashServiceErrorCodes resetStatus = await PerformECUReset();
                if (resetStatus == FlashServiceErrorCodes.No_Error)
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Complete, 100, 100));
                }
                else
                {
                    OnErrorTransitToCompleteState(resetStatus);
                }
            }
            else
            {
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.Not_All_Dependencies_Installed);
            }

            Logger(LogLevel.Verbose, _methodName, outputData: _outputActionData);
            return _outputActionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> PerformECUReset()
        {
            string _methodName = "PerformECUReset";
            Logger(LogLevel.Verbose, _methodName);

            FlashServiceErrorCodes eSvcError = FlashServiceErrorCodes.Other_External_Error;

            // 200ms*10=2s: wait before polling the controller state
            const int WAIT_TIME_200MS = 200; 
            // trigger the IO to reset the ECU
            bool isSuccessful = (_dataService as ZENVAZADataService).ECUReset(2000);
            if (isSuccessful)
            {
                double progressbarvalue = 20;
                bool isBootloaderStarted = false;
                DateTime start = DateTime.Now;
                double delaytimems = WAIT_TIME_200MS;
                double timemsout = 10000;

                // With 10000 ms and 200 ms, estTime is 50 polls and addvalue is (90 - 20) / 50 =
                // 1.4, so a full run of polls would move the bar from 20 to about 90.
                double estTime = (timemsout / delaytimems);
                double addvalue = (90 - progressbarvalue) / (estTime);

                // wait prior to checking to make sure the ECU is reset
                await Task.Delay(WAIT_TIME_200MS * 10);

                TriggerProgressChangedEvent(
                    new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressStep, progressbarvalue, 100, null));

                // The window counts from start, which is taken before the 2 s settle delay, so
                // polling gets roughly the remaining 8 s; the state is checked before each delay,
                // so an early exit adds no progress step.
                while ((DateTime.Now - start).TotalMilliseconds <= timemsout)
                {
                    if (!(_dataService as ZENVAZADataService).IsControllerInBootState())
                    {
                        // reset completed and controller has left the boot state
                        isBootloaderStarted = true;
                        break;
                    }

                    await Task.Delay(WAIT_TIME_200MS);
                    progressbarvalue += addvalue;

                    TriggerProgressChangedEvent(
                        new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressStep, progressbarvalue, 100, null));
                }

                if (isBootloaderStarted)
                {
                    // Sets the bar to 90 on success, however far the polling steps had raised it.
                    TriggerProgressChangedEvent(
                        new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressStep, 90, 100, null));
                    Logger(LogLevel.Verbose, _methodName);
                    eSvcError = FlashServiceErrorCodes.No_Error;
                }
                else
                {
                    Logger(LogLevel.Error, _methodName);
                    eSvcError = FlashServiceErrorCodes.IO_Failed_Set_Controller_Out_of_Bootstate;
                }
            }
            else
            {
                Logger(LogLevel.Error, _methodName);
            }

            return eSvcError;
        }
    }
}
