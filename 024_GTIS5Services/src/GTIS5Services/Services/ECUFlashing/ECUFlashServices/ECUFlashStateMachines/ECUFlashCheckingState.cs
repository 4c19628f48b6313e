using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using GTIS5Services.Services.Features;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    /// <summary>
    /// This state will do the sequence for the checking state
    /// </summary>
    public class ECUFlashCheckingState : ECUFlashBaseState
    {
        /// <summary>
        /// Set once in the constructor and used only as the source tag in log messages.
        /// </summary>
        private string _classNameForLogging;
        /// <summary>
        /// Cast to CommService when refreshing, so the reset step needs that concrete type.
        /// </summary>
        private readonly ICommService _commService;

        /// <summary>
        /// The constructor of the ECUFlashCheckingState which takes the dataServiceInstance and the description as inputs
        /// </summary>
        /// <param name="commService">Is accessing communication service for programming</param>
        /// <param name="dataService">Is accessing the GTIS5 data service</param>
        /// <param name="progressType"></param>
        /// <param name="description"></param>
        /// <param name="possibleNextStates"></param>
        public ECUFlashCheckingState(ICommService commService, IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
: base(dataService, progressType, description, possibleNextStates)
        {
            // The logging name differs from the class name, so log searches must use this string.
            _classNameForLogging = "ECUFlashingCheckingState";
            _commService = commService;
        }

        #region IECUFlashingState members

        /// <summary>
        /// This method will perform the checking actions of the controller and transitions to completed state, if the checking actions are complete
        /// Also the current state will make transition based on the actionData which is passed into this method
        /// <para/>
        /// ExecuteAction method must at first notify the ProgressChanged event of the change in state process. By using this.FlashingProgressEvent variable (in ECUFlashingBaseState)
        /// <para/>
        /// ExecuteAction method must then call the method(s) to actually perform ECU error checking through the IDataSerivce available in this.GetServiceInstance
        /// <para/>
        /// ResultData of FlashingProgressEventArgs must be of the instance of object CheckingResultData
        /// </summary>
        /// <param name="inputActionData"> Specifies the input value based on which the flash state transition for the current flash state should be done </param>
        /// <returns>It returns the result of the processing action of the states</returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Performing state action", _classNameForLogging, nameof(ExecuteAction),
new List<Argument> { new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" } }));
            //Update the progress of the checking state as started
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));

            // Run the base state action with the input value
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            //Update the progress of the checking as in progress
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));

            // Check if the controller is ready for programming
            if ((_dataService as GTIS5DataService).CheckProgrammingDependencies())
            {
                // Progress goes 10 here, then 20 to 90 during the boot wait, and 100 on
                // completion.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 10));

                // Reset, boot wait, session restore and connection refresh all run inside this
                // call, so it takes at least ten seconds even when the controller boots at once.
                var resetStatus = await PerformECUReset();
                if (resetStatus == FlashServiceErrorCodes.NoError)
                {
                    // Update the progress of the state
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 100));
                }
                else
                {
                    // The reset's error code is passed through unchanged, so the reported failure
                    // shows whether the reset itself or the connection refresh failed.
                    OnErrorTransitToCompleteState(resetStatus);
                }
            }
            else
            {
                // Dependencies are checked before any reset, so a controller that is not ready is
                // never reset.
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.ProgrammingDependenciesNotMet);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Completing state action", _classNameForLogging, nameof(ExecuteAction), null,
new ReturnValue { Type = "IActionData", Value = _outputActionData }));
            // Returns whatever the base action or the error path left in _outputActionData; this
            // method itself never assigns it.
            return _outputActionData;
        }

        /// <summary>
        /// Perform reset of the controller for analysing the status of the controller
        /// </summary>
        /// <returns>NoError if reset is performed successfully</returns>
        private async Task<FlashServiceErrorCodes> PerformECUReset()
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Debug, "Performing state action", _classNameForLogging, nameof(PerformECUReset)));

            // Attempt to reset, if that fails return reset error
            if (!(_dataService as GTIS5DataService).ECUReset(2000))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error, "ECU Reset failed!", _classNameForLogging, nameof(PerformECUReset), null,
                    new ReturnValue { Type = "ConnectionResult", Value = FlashServiceErrorCodes.ECUResetNotSucceeded }));
                // Returning here skips the boot wait and the session and connection steps, so a
                // failed reset is reported without the ten-second delay.
                return FlashServiceErrorCodes.ECUResetNotSucceeded;
            }

            // Wait for 10 seconds to allow the controller to reset.  Check after every
            // 200ms to see if it's booted.  This process will take atleast 10 seconds.
            await Task.Delay(10000);

            double progressPercentage = 20;
            DateTime startTime = DateTime.Now;
            int sleepInterval = 200;
            double controllerRebootMaxTime = 10000;
            // Spreads 70 percentage points over the boot wait: 10000 / 200 = 50 polls, so each
            // adds 1.4, taking progress from 20 to about 90.
            double progressIncrement =  70 / (controllerRebootMaxTime / sleepInterval);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, progressPercentage));

            string msg = "Waiting for controller to boot";
            // The wall-clock limit bounds the wait to roughly ten seconds plus one poll interval;
            // a controller still in boot state at the deadline is not treated as an error, and
            // only the log message differs.
            while ((DateTime.Now - startTime).TotalMilliseconds <= controllerRebootMaxTime)
            {
                // The controller counts as booted once it no longer reports boot state; the loop
                // exits before adding the next progress step.
                if (!((DataService)_dataService as GTIS5DataService).IsControllerInBootState())
                {
                    msg = "Controller has booted";
                    break;
                }

                await Task.Delay(sleepInterval);
                progressPercentage += progressIncrement;

                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, progressPercentage));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Debug, msg, _classNameForLogging, nameof(PerformECUReset)));

            // Sets progress to 90 whether the loop ended early or timed out, so later steps start
            // from the same value.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 90));

            // Update the Session on reset
            if (!(_dataService as GTIS5DataService).SetSession(SessionType.FixedNormalSession, 2000))
            {
                // A failed session change is only logged, and the step still goes on to refresh
                // the connection; only the refresh result decides the returned status.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Debug, $"ECU Reset failed to set to default session", _classNameForLogging, nameof(PerformECUReset)));
            }

            // Update the connection parameters
            var result = await (_commService as CommService).RefreshConnection(true);

            // Any refresh failure is reported as InvalidOperation, so the caller cannot tell it
            // apart from other causes by the code alone.
            var status = result.IsSuccess ? FlashServiceErrorCodes.NoError : FlashServiceErrorCodes.InvalidOperation;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Completing state action", _classNameForLogging, nameof(PerformECUReset), null,
new ReturnValue { Type = "ConnectionResult", Value = status }));

            return status;
        }
        #endregion
    }
}
