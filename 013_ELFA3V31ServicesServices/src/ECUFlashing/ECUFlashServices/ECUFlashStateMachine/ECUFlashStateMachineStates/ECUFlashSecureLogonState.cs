/*
 * Runs the secure-logon stage of an ECU flash. It first runs the base state's action, then moves
 * the ECU into a programming session, sends DTC-setting and communication-control requests, enters
 * the bootloader with retries, and requests security access at level 5. Progress events go 0, 10,
 * 20, 25 and 40; the bootloader retries fill the range from 40 to 80; then come 90 and 100. The
 * first failing step sets a specific error code and hands it to OnErrorTransitToCompleteState, and
 * the remaining steps are skipped. GoToBootloader turns the data service's retry callbacks into
 * these intermediate progress values.
 */
namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Applications.Core;
    using BaseServices.Services;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using Common;
    using Common.Models;

    using DiagnosticFrameworkStateMachine;


    /// <summary>
    /// Custom state class which overrides the ExecuteAction method.
    /// </summary>
    public class ECUFlashSecureLogonState : ECUFlashBaseState
    {
        /// <summary>
        /// Log tag for this state, passed to every log entry. It is fixed to
        /// OrderingConstants.StateOrder3 by the constructor.
        /// </summary>
        private string orderName;
        /// <summary>
        /// Initializes a new instance of the <see cref="ECUFlashSecureLogonState" /> class
        /// </summary>
        /// <param name="dataService">IDataService object</param>
        /// <param name="progressType">ProgressType object</param>
        /// <param name="description">string object</param>
        /// <param name="possibleNextStates">List of IState</param>

        public ECUFlashSecureLogonState(IDataService dataService, ProgressType progressType,
            string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            orderName = OrderingConstants.StateOrder3;
        }
        /// <summary>
        /// Execute action method to execute the Systematic Flowredirectioning stage specific implementations.
        /// Do not use AutoResetEvent mechanism in async method.
        /// Do not yield in finally block.
        /// </summary>
        /// <param name="inputActionData">IActionData</param>
        /// <returns>IActionData object which consists of errorCode and result data</returns>

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // Stays empty and is passed as the message text to both the entry and exit log
            // entries.
            string logMessage = ComparisonStrings.Empty;
            // The entry log is written only when CUSTOM1LVL is enabled. The exit log near the end
            // of the method is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.CUSTOM1LVL))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                        LogLevel.CUSTOM1LVL, ComparisonStrings.Entered, this.orderName, logMessage,
                        null, null, null), LogLevel.CUSTOM1LVL);
            }

            // A Start event at 0 opens this stage's progress before any ECU request is sent.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Start, 0));
            // The base action runs on a task that blocks on .Result. Awaiting that task makes the
            // base work finish before the session change begins.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // Stays SuccessCode only if the session change, the bootloader entry and security
            // access all succeed.
            var errorCode = FlashServiceErrorCodes.SuccessCode;
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 10));

            // Go to programming session
            if ((_dataService as ELFA3_V3_1DataService).SetSession(SessionType.Programming, 2000, 0, 1000))
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 20));

                // Suppress shutdown and communication
                (_dataService as ELFA3_V3_1DataService).ExecuteControlDTCSettings(130, 5000);
                // The results of the DTC-setting and communication-control calls are not checked,
                // so progress reaches 25 and then 40 whatever those calls return.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 25));

                (_dataService as ELFA3_V3_1DataService).ExecuteCommunicationControl(129, 1, 5000);
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 40));

                // Go to Boot
                var gotoBootSuccess = await Task.Factory.StartNew(() => GoToBootloader(60).Result);

                // GoToBootloader reports its own progress between 40 and 80. Here 80 is set
                // explicitly, so the bar does not depend on how many retry callbacks actually ran.
                if (gotoBootSuccess)
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 80));

                    if ((_dataService as ELFA3_V3_1DataService).EnableSecurity(SecurityAccessLevel.Level5, 2000))
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 90));
                    }
                    else
                    {
                        // Security access at Level5 was refused, so progress stops at 80.
                        errorCode = FlashServiceErrorCodes.SecurityAccessFailed;
                    }
                }
                else
                {
                    errorCode = FlashServiceErrorCodes.EnterBootLoaderFailed;
                }
            }
            else
            {
                errorCode = FlashServiceErrorCodes.SetSessionFailed;
            }

            // On success the method sends 100 and then an End event. On failure it sends no End
            // event and passes the code to the error transition instead.
            if (errorCode == FlashServiceErrorCodes.SuccessCode)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, 100));
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.End, 0));
            }
            else
            {
                OnErrorTransitToCompleteState(errorCode);
            }

            ////logmsg
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.CUSTOM1LVL, ComparisonStrings.EnteredAndExited, this.orderName, logMessage,
                        null,
                        new ReturnValue
                        {
                            Type = ComparisonStrings.Null,
                            Value = _outputActionData
                        }, null), LogLevel.CUSTOM1LVL);
            // Returns _outputActionData. This method does not assign it, and errorCode is not
            // written into it here.
            return _outputActionData;
        }
        /// <summary>
        /// Returns true if boot is successfull
        /// </summary>
        /// <param name="retryCount">int</param>
        /// <returns></returns>
        async private Task<bool> GoToBootloader(int retryCount)
        {
            // Stays empty; only the retry count is logged as an argument.
            var logMessage = ComparisonStrings.Empty;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.CUSTOM1LVL))
            {
                var argument = new List<Argument>();
                argument.Add(new Argument { Name = ComparisonStrings.retryCountCapital, Value = retryCount, Type = ComparisonStrings.IntType });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                        LogLevel.CUSTOM1LVL, ComparisonStrings.Entered, this.orderName, logMessage,
                        argument, null, null), LogLevel.CUSTOM1LVL);
            }

            var success = false;
            //Triggering progress change event from here since go to boot async function is not accessible from state machine
            var progress = 40f; //20+20 as second stage
            // Splits 40 points across the retries. With retryCount 60 each callback adds about
            // 0.667, so 60 callbacks take progress from 40 to 80. If retryCount were 0, the float
            // division would give Infinity.
            var progressSlice = progress / retryCount;

            // The callback captures progress and success, so each invocation updates both local
            // values before the await completes.
            await (_dataService as ELFA3_V3_1DataService).GoToBootloaderStateAsync(retryCount, (o, s) =>
            {
                progress += progressSlice;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, progress));
                // Overwritten on every callback, so the result is the flag from the last callback.
                // If no callback runs, it stays false.
                success = o;
            });

            ////logmsg
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.CUSTOM1LVL, ComparisonStrings.EnteredAndExited, this.orderName, logMessage,
                    null,
                    new ReturnValue
                    {
                        Type = ComparisonStrings.BoolType,
                        Value = success,
                    }, null), LogLevel.CUSTOM1LVL);
            // The exit log above is written without a level check, unlike the entry log.
            return success;
        }
    }
}
