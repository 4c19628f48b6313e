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
using GTIS5Services.Services.Features;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    /// <summary>
    /// This state will erase the memory of the target controller by sending required service calls
    /// </summary>
    public class ECUFlashEraseMemoryState : ECUFlashBaseState
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        private string _classNameForLogging;

        /// <summary>
        /// The constructor of the ECUFlashEraseMemoryState which takes the dataServiceInstance and the description as inputs
        /// </summary>
        /// <param name="dataService"> Is accessing the GTIS5 data service </param>
        /// <param name="progressType"></param>
        /// <param name="description"></param>
        /// <param name="possibleNextStates"></param>
        public ECUFlashEraseMemoryState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            // Used only as the source tag in this state's log messages.
            _classNameForLogging = "ECUFlashEraseMemoryState";
        }

        #region IECUFlashingState members

        /// <summary>
        /// This method will perform the erasing action of ECU Memory and transitions to completed state if the erasing action is complete.
        /// Also the current state will make transition based on the actionData which is passed into this method
        /// 
        /// ExecuteAction method must at first notify the ProgressChanged event of the change in state process. By using this.FlashingProgressEvent variable (in ECUFlashingBaseState)
        /// 
        /// ExecuteAction method must then call the method(s) to actually perform ECUErase through the IDataSerivce available in this.GetServiceInstance
        /// 
        /// ResultData of FlashingProgressEventArgs must be of the instance of object EraseMemoryResultData
        /// </summary>
        /// <param name="inputActionData">Specifies the input value based on which the flash state transition for the current flash state should be done</param>
        /// <returns>It returns the result of the processing action of the states</returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The input data is logged on entry so a failed erase can be traced to the data that
            // triggered it.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Performing state action", _classNameForLogging, nameof(ExecuteAction),
new List<Argument> { new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" } }));
            //Update the progress of the Erase memory state as started
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));

            // Run the base state action with the input value
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            //Update the progress of Erase Memory as in progress
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));

            // Erase the memory of the ECU
            if ((_dataService as GTIS5DataService).EraseMemory())
            {
                // Completion is raised with no percentage, unlike the checking state, which
                // reports 100.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed));
            }
            else
            {
                // The only failure reported is EraseMemoryFailed; no detail from the erase call is
                // passed on.
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.EraseMemoryFailed);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Completing state action", _classNameForLogging, nameof(ExecuteAction), null,
new ReturnValue { Type = "IActionData", Value = _outputActionData }));
            // Returns the output data set by the base action or by the error path, which this
            // method never sets itself.
            return _outputActionData;
        }
        #endregion
    }
}
