/*
 * Runs one flashing step that moves the ECU into a programming session and unlocks level-3
 * security access, reporting progress and turning each failure into a FlashServiceErrorCodes
 * value. ExecuteAction first lets the base state run its action on a worker task. It then calls
 * PrepareForProgramming for the extended session, the reprogramming session and the precondition
 * check. Only if that returns NO_ERROR does it request the programming session and the security
 * unlock. On full success, progress climbs 0, 10, 15, 25, 30, 40, 80, 85, 100, and any error code
 * goes to OnErrorTransitToCompleteState; both paths return _outputActionData.
 */
namespace SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    using BaseServices;
    using BaseServices.Services;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using Common;
    using Common.Models;
    using DiagnosticFrameworkStateMachine;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    
    public class ECUFlashSecureLogonState : ECUFlashBaseState
    {
        #region Private member Declarations
        /// <summary>
        /// Holds the runtime type name, set once in the constructor and passed twice into each
        /// BuildLogMsg call this state makes.
        /// </summary>
        private string stringName;
        /// <summary>
        /// Denominator for every progress event in this state, so a reported value such as 80 reads
        /// as 80 of 100.
        /// </summary>
        private const double ProgressBarMaxValue = 100;
        #endregion

        #region Constructor
        /// <summary>
        /// ECUFlashSecureLogonState object creation
        /// <param name="dataService"></param>
        /// <param name="progressType"></param>
        /// <param name="description"></param>
        /// </summary>
        public ECUFlashSecureLogonState(IDataService dataService,
                                        ProgressType progressType,
                                        string description = "", 
                                        List<IState> possibleNextStates = null)
                                        : base(dataService,
                                               progressType,
                                               description, possibleNextStates)
        {
            // GetType() returns the most derived type, so a subclass of this state would log under
            // its own name.
            stringName = this.GetType().Name;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Method to perform the ECU Pre flashing operations
        /// </summary>
        /// <param name="inputActionData"></param>
        /// <returns></returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = "Async ExecuteAction";
            // The argument list is only built when Debug logging is enabled, which avoids the
            // allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> argumentList = new List<Argument>();
                argumentList.Add(new Argument { Name = nameof(inputActionData), Value = inputActionData, Type = nameof(IActionData) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, stringName, stringName, methodName, argumentList), Applications.Core.LogLevel.Debug);
            }
            // STARTED at 0 of 100 marks the start of this state before any ECU request is sent.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                      FlashingStateStatus.STARTED,
                                                                      0,
                                                                      ProgressBarMaxValue));

            //Wait added as a work around since for some diagnostic state transitions application is expectng an immediate response. Hence state is still transitioning to completed state.
            await Task.Factory.StartNew(() => { return base.ExecuteAction(inputActionData).Result; }).ConfigureAwait(continueOnCapturedContext: false);

            // PrepareForProgramming always ends with the bar at 40, so on success the next event
            // jumps from 40 to 80 once the programming session is accepted.
            var errorCode = PrepareForProgramming();
            if (errorCode == FlashServiceErrorCodes.NO_ERROR)
            {
                // Compute seed and unlock the security
                if ((_dataService as CYLADORDataService).SetSession(SessionType.PROGRAMMING_SESSION, 2000, 0, 1000))
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                              FlashingStateStatus.INPROGRESS,
                                                                              80,
                                                                              ProgressBarMaxValue));
                    // Security access is requested only after the programming session was
                    // accepted, and the 85 event fires only when the unlock succeeds.
                    if ((_dataService as CYLADORDataService).EnableSecurity(SecurityAccessLevel.LEVEL_3, 2000))
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                              FlashingStateStatus.INPROGRESS,
                                                                              85,
                                                                              ProgressBarMaxValue));
                    }
                    else
                    {
                        errorCode = FlashServiceErrorCodes.GET_SEED_ERROR;
                    }
                }
                else
                {
                    // A rejected programming session is reported with the same GET_SEED_ERROR code
                    // as a failed unlock.
                    errorCode = FlashServiceErrorCodes.GET_SEED_ERROR;
                }
            }

            // On success progress is pushed to 100 and then reported Completed at 0, so the next state
            // starts from an empty bar. On failure neither event fires and the error path decides
            // the final state.
            if (errorCode == FlashServiceErrorCodes.NO_ERROR)
			{
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 100, ProgressBarMaxValue));
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed,     0   
                                                                          , ProgressBarMaxValue));
			}
            else
            {
                // Receives the first failure found. A code from PrepareForProgramming takes
                // precedence, because the session and unlock requests are skipped whenever it is
                // not NO_ERROR.
                OnErrorTransitToCompleteState(errorCode);
            }
            // Logs the returned action data whether the step succeeded or failed.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, stringName, stringName, methodName, null, new Common.Models.ReturnValue { Value = _outputActionData, Type = nameof(IActionData) }), Applications.Core.LogLevel.Debug);
            return _outputActionData;
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Moves the ECU into the extended diagnostic session and then into the reprogramming session,
        /// and checks the programming preconditions.
        /// </summary>
        /// <returns></returns>
        private FlashServiceErrorCodes PrepareForProgramming()
        {
            string methodName = "PrepareForProgramming";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, stringName, stringName, methodName, null, null), Applications.Core.LogLevel.Debug);
            // Starts as NO_ERROR and is overwritten by at most one failure code, since each nested
            // request runs only when the previous one succeeded.
            FlashServiceErrorCodes flashStatus = FlashServiceErrorCodes.NO_ERROR;
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 10, ProgressBarMaxValue));
            if ((_dataService as CYLADORDataService).SetSession(SessionType.EXTENDED_DIAGNOSTIC_SESSION, 2000, 0, 1000))
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 15, ProgressBarMaxValue));
                // Requested only after the extended session was entered, and its failure is
                // reported as GET_SEED_ERROR rather than as a session error.
                if ((_dataService as CYLADORDataService).SetSession(SessionType.REPROGRAMMING_SESSION, 2000, 0, 1000))
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 25 , ProgressBarMaxValue));

                    // Unlike the session requests, a failed precondition check does not stop the
                    // 30 event that follows.
                    if (!(_dataService as CYLADORDataService).CheckProgrammingPreconditions(5000))
                    {
                        flashStatus = FlashServiceErrorCodes.CHECK_PROGRAMMING_PRECONDITION_ERROR;
                    }
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 30, ProgressBarMaxValue));
                }
                else
                {
                    flashStatus = FlashServiceErrorCodes.GET_SEED_ERROR;
                }
            }
            else
            {
                flashStatus = FlashServiceErrorCodes.ENTER_EXTENDED_SESSION_ERROR;
            }

            // Sent on every path, so when the extended session fails the bar still goes 0, 10, 40
            // before the caller takes the error path.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 40, ProgressBarMaxValue));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, stringName, stringName, methodName, null, new Common.Models.ReturnValue { Value = flashStatus, Type = nameof(FlashServiceErrorCodes) }), Applications.Core.LogLevel.Debug);
            return flashStatus;
        }

        #endregion
    }
}
