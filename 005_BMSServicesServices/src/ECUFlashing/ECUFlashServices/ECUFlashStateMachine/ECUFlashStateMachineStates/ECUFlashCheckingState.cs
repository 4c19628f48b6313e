/*
 * Runs the validation step of BMS flashing: it raises Executing, runs the base state action on a
 * pool thread, then checks programming dependencies and resets the ECU through the BMS data
 * service. Progress goes to 40 after the dependency check and 90 after the reset, then Completed
 * at 100. If either call fails, the matching error code goes to OnErrorTransitToCompleteState
 * instead. Either way it returns _outputActionData.
 */
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;

namespace BMSServices.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashCheckingState : ECUFlashBaseState
    {
        /// <summary>
        /// Namespace of the declaring type, used as the source tag in this state's log messages.
        /// </summary>
        private string nsmspace = MethodBase.GetCurrentMethod().DeclaringType.Namespace;

        public ECUFlashCheckingState(IDataService dataService, ProgressType progressType,
            string description = "", List<IState> possibleNextStates = null) : base(dataService, progressType, description,
            possibleNextStates)
        {
        }


        /// <summary>
        /// Runs the base action, then checks the programming dependencies and resets the ECU.
        /// </summary>
        /// <param name="inputActionData"></param>
        /// <returns></returns>
        public async override Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string meth = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Comm | LogLevel.Low))
            {
                List<Argument> lstArguments = new List<Argument>
                {
                    new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodEntry, nsmspace, meth, lstArguments));
            }

            // Listeners see Executing before any work starts.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing));

            // The base action runs inside StartNew and blocks on its Result there; its returned
            // value is discarded.
            await Task.Factory.StartNew(() =>
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodExit, nsmspace, meth));
                return base.ExecuteAction(inputActionData).Result;
            }).ConfigureAwait(false);

            // The code stays None only if both the dependency check and the reset succeed.
            FlashServiceErrorCodes errorCode = FlashServiceErrorCodes.None;
            
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executed));

            // The cast throws InvalidCastException unless the injected data service is a
            // BMSDataService.
            if (((BMSDataService) _dataService).CheckProgrammingDependencies(-1))
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executed, 40));

                // The reset is only attempted after the dependency check has passed.
                if(!((BMSDataService)_dataService).ECUReset(500))
                {
                    errorCode = FlashServiceErrorCodes.ECUFlashFailedToReset;
                }
                else
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executed, 90));
                }
            }
            else
            {
                errorCode = FlashServiceErrorCodes.CheckProgrammingDenpendenciesFailed;
            }

            if(errorCode == FlashServiceErrorCodes.None)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 100));
            }
            else
            {
                // On error the 100 percent Completed event is not raised, and the error code is
                // handed to the base to move to the complete state.
                OnErrorTransitToCompleteState(errorCode);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodExit, nsmspace, meth, null, new ReturnValue { Type = "IActionData", Value = _outputActionData }));

            return _outputActionData;
        }
    }
}
