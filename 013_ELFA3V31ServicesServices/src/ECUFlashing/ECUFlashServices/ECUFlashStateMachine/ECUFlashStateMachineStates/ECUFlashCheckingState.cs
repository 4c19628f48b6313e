using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;

namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Previous state is Install State. This state checks the programming dependencies and resets the ECU.
    /// </summary>
    public class ECUFlashCheckingState : ECUFlashBaseState
    {
        /// <summary>
        /// Holds the type name used in this state's trace lines.
        /// </summary>
        private string _className;

        #region Construction
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dataService"></param>
        /// <param name="progressType"></param>
        /// <param name="description"></param>
        /// <param name="possibleNextStates"></param>
        public ECUFlashCheckingState(BaseServices.Services.IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
            _className = nameof(ECUFlashCheckingState);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// ExecuteAction implementation for this state. Runs the base action, checks the programming
        /// dependencies and then resets the ECU.
        /// </summary>
        /// <param name="inputActionData"></param>
        /// <returns></returns>
        public async override Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // Starts as None and is set to one failure code only. The first failure stops the
            // remaining steps.
            FlashServiceErrorCodes result;
            string methodName = nameof(ExecuteAction);

            // Trace
            if (MsgLogger.Instance.CanLogMsg(LogLevel.ALLUNITS))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "Start", _className, methodName, null, null, null), LogLevel.ALLUNITS);
            }

            // Update the Percent Complete
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kStarted, 0, 100, null));

            // The base action runs first on a worker task and is awaited, so its work finishes
            // before the dependency check starts.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            result = FlashServiceErrorCodes.None;

            // Update the Percent Complete
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kExecuted, 0, 100, null));

            // ECU Activation Routine for complete dependency is required if the feature was enabled.
            if ((_dataService as ELFA3_V3_1DataService).CheckProgrammingDependencies(new byte[] { 0xFF, 0x01 }, -1) == true)
            {
                // Update the Percent Complete
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kExecuted, 40, 100, null));

                // Reset the ECU
                if ((_dataService as ELFA3_V3_1DataService).ECUReset(0x01, 500) == false)
                {
                    // A failed reset leaves progress at 40 percent and reports ResetEcuFailed.
                    result = FlashServiceErrorCodes.ResetEcuFailed ;
                }
                else
                {
                    // Update the Percent Complete
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kExecuted, 90, 100, null));
                }
            }
            else
            {
                result = FlashServiceErrorCodes.DependencyCheckFailed;
            }

            // Update the Percent Complete
            if (result == FlashServiceErrorCodes.None)
            {
                // Progress reaches 100 percent only when both the check and the reset succeed.
                // Otherwise the error path reports the code instead.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kCompleted, 100, 100, null));
            }
            else
            {
                // Report any errors that were encountered during this process.
                OnErrorTransitToCompleteState(result);
            }

            // Trace
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "End", _className, methodName, null, new ReturnValue { Type = "IActionData", Value = _outputActionData }, null), LogLevel.ALLUNITS);
            // Returns the shared output data on both paths, including any error recorded by
            // OnErrorTransitToCompleteState.
            return _outputActionData;
        }
        #endregion
    }
}
