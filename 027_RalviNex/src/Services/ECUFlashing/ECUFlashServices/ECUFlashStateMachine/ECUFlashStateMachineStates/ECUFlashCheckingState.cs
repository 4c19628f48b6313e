/*
 * Runs the checking step of ECU flashing as a state-machine state. It reports start, runs the base
 * state's action, then asks the data service whether the programming dependencies hold. If they
 * do, PerformECUReset resets the ECU, waits, and polls until the controller leaves boot state or
 * about 10 s pass. It then switches to the default session and refreshes the comm connection, with
 * progress rising from 10 to 90 percent. Any code other than NoError goes to the base class's
 * error transition instead of the complete event. The data service must be a TELMERIODataService
 * and the comm service a CommService for the casts to work.
 */
using DiagnosticFrameworkStateMachine;
using System;
using Common;
using Common.Models;
using Applications.Core;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using CommServices.Services.Comms;
using System.Runtime.CompilerServices;
using RalviNex.Services;
using RalviNex.Services.ECUFlashing.ECUFlashServices;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashCheckingState : BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates.ECUFlashBaseState
    {
        private string className = nameof(ECUFlashCheckingState);
        /// <summary>
        /// Only PerformECUReset uses this field; it casts it to CommService to refresh the
        /// connection after the reset.
        /// </summary>
        private readonly ICommService commService;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashCheckingState(ICommService commService
            , BaseServices.Services.IDataService dataService
            , ProgressType progressType
            , string description = ""
            , List<IState> possibleNextStates = null
            )
            : base(dataService, progressType, description, possibleNextStates)
        {
            this.commService = commService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var incFnctnNm = "CheckingStateExecuteAction";

            var logArguments = new List<Argument>()
            {
                new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" },
            };

            // The entry message and its argument list are only turned into a log line when trace
            // logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", className, incFnctnNm, logArguments), LogLevel.Trace);
            }

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                this._description, FlashingStateStatus.FLASHING_STATE_START, 0, 100
                ));

            // Runs the base state's action on a pool thread and blocks that thread on its Result.
            // Awaiting the outer task means the later steps start only after the base action has
            // finished. Its returned value is not used.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, 0, 100
                ));

            FlashServiceErrorCodes result;

            // The cast yields null for any other data service, so this state only works with a
            // TELMERIODataService.
            if ((this._dataService as TELMERIODataService).CheckProgrammingDependencies())
            {
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                    this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, 10, 100
                    ));

                result = await PerformECUReset();
            }
            else
            {
                // When the dependencies fail, no reset is tried and the code goes straight to the
                // error path.
                result = FlashServiceErrorCodes.ECU_NOT_IN_PROGRAMMING_MODE;
            }

            // Only NoError sends the complete event at 100 percent. Every other code, from either
            // branch, goes to OnErrorTransitToCompleteState.
            if (result == FlashServiceErrorCodes.NoError)
            {
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                    this._description, FlashingStateStatus.FLASHING_STATE_COMPLETE, 100, 100
                    ));
            }
            else
            {
                base.OnErrorTransitToCompleteState(result);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", className, incFnctnNm, null, new ReturnValue { Type = "IActionData", Value = this._outputActionData }), LogLevel.Trace);

            // The state's output data is returned whether or not an error occurred.
            return this._outputActionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> PerformECUReset()
        {
            var incFnctnNm = "PerformECUReset";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", className, incFnctnNm), LogLevel.Trace);

            // A false reset result returns ECU_RESET_NOT_SUCCESSFUL at once, before any waiting or
            // progress update.
            if (!(this._dataService as TELMERIODataService).ECUReset())
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exiting", className, incFnctnNm, null, new ReturnValue { Type = "StateMachineErrorCodes", Value = FlashServiceErrorCodes.ECU_RESET_NOT_SUCCESSFUL }), LogLevel.Error);

                return FlashServiceErrorCodes.ECU_RESET_NOT_SUCCESSFUL;
            }

            // A fixed 10 s wait follows a successful reset, so this path takes at least 10 s
            // before polling even starts.
            await Task.Delay(10000);

            var startPercentage = 20.0;
            var startTime = DateTime.Now;
            var delay = 200;
            var timeout = 10000.0;
            // Spreads 70 points of progress over the polls that fit in the timeout. 10000 / 200 =
            // 50 polls, so each poll adds 70 / 50 = 1.4, taking progress from 20 toward 90.
            var percentage = (70.0) / (timeout / delay);

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                    this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, startPercentage, 100
                    ));

            string strMsg = "Inside Checking State 2";

            // Polls IsControllerInBootState about every 200 ms until it reports false or 10 s of
            // wall-clock time pass. Leaving on timeout is not treated as an error here; only the
            // logged message differs.
            while ((DateTime.Now - startTime).TotalMilliseconds <= timeout)
            {
                if (!((BaseServices.Services.DataService)(this._dataService as TELMERIODataService)).IsControllerInBootState())
                {
                    strMsg = "Inside Checking State 3";
                    break;
                }

                await Task.Delay(delay);

                startPercentage += percentage;
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                    this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, startPercentage, 100
                    ));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, strMsg, className, incFnctnNm), LogLevel.Trace);

            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(
                    this._description, FlashingStateStatus.FLASHING_STATE_INPROGRESS, 90, 100
                    ));

            // A failed switch to the default session is only logged, and the method still goes on
            // to refresh the connection.
            if (!((EltaNia.Services.UDSDataService)(this._dataService as TELMERIODataService)).SetSession(SessionType.Default))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", className, incFnctnNm), LogLevel.Trace);
            }

            FlashServiceErrorCodes ret;
            // The method's result is decided by the connection refresh alone: success gives
            // NoError, anything else gives ECU_CONNECTION_FAILED.
            if ((await (this.commService as CommService).RefreshConnection(true)).IsSuccess)
            {
                ret = FlashServiceErrorCodes.NoError;
            }
            else
            {
                ret = FlashServiceErrorCodes.ECU_CONNECTION_FAILED;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", className, incFnctnNm, null, new ReturnValue { Type = "StateMachineErrorCodes", Value = ret }), LogLevel.Trace);

            return ret;
        }
    }
}
