/*
 * Flashes an ECU by building a five-state machine and running it against a loaded Intel Hex file.
 * The constructor swaps in the ELFA-specific data service that every state receives.
 * PrepareForFlashing must be called first: it stores the connection config, builds the states and
 * starts the machine at the first state. Reflash then loads the file, runs the machine on a worker
 * task and fires the completion event. LoadFlashFile and BuildFlashingStates override base steps;
 * DoReflash blocks until the machine's run finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
using ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;

namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Implementation of IECUFlashService
    /// 
    /// Responsible for holding Flashing states for ECU, and kicking off statemachine
    /// </summary>
    public class ELFA3_V3_1ECUFlashService : ZenvivanECUFlashService
    {
        private string _className;

        #region Construction
        /// <summary>
        /// constructor for the ELFA3_V3_1ECUFlashService class
        /// </summary>
        /// <param name="ecuFlashServiceContext"></param>
        /// <param name="unitGroup"></param>
        public ELFA3_V3_1ECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup) : base(ecuFlashServiceContext)
        {
            // Update the DataService to the ELFA specific Data Service
            _dataService = new ELFA3_V3_1DataService(_commService, _commService.MetadataService, unitGroup, null);
            // The data service is replaced before any state is built, so every state gets this
            // instance; the checking state casts _dataService to ELFA3_V3_1DataService and depends
            // on this swap.
            _className = nameof(ELFA3_V3_1ECUFlashService);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Prepare for flashing process
        /// </summary>
        /// <param name="ecuFlashConnectionConfig"></param>
        /// <returns>Result of the Preparation along with List of Flashing Steps</returns>
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            string methodName = nameof(PrepareForFlashing);

            // Trace
            if (MsgLogger.Instance.CanLogMsg(LogLevel.ALLUNITS))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "Start", _className, methodName, null, null, null), LogLevel.ALLUNITS);
            }
            // Assigned on every path of the try/catch below, so one End trace and one return serve
            // both success and failure.
            IFlashingPreparationResult retVal;

            // Attempt to prepare for the flashing event states
            try
            {
                // Collect State info for the flashing sequence
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;

                // Build Flashing State Machine
                if (BuildFlashingStates())
                {
                    // Set up our Finite State Machine at the first state
                    _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);

                    // Return success
                    retVal = new FlashingPreparationResult(new ECUFlashServiceResult(true, FlashServiceErrorCodes.None, null),
                                                           GetFlashingSteps());
                }
                else
                {
                    // Our machine failed to build correctly
                    retVal = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.FlashingPreparationFailed, _commService.MetadataService.TranslationMetadata),
                                                           null);
                }
            }
            catch
            {
                // Our machine failed to build correctly
                retVal = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.FlashingNotSupported, _commService.MetadataService.TranslationMetadata),
                                                       null);
            }
            // Trace
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "End", _className, methodName, null, new ReturnValue { Type = "FlashingPreparationResult", Value = retVal }, null), LogLevel.ALLUNITS);
            // On success the result carries the flashing steps; on either failure the steps are
            // null and the result carries the translation metadata instead.
            return retVal;
        }

        /// <summary>
        /// Reflash the ECU. Begin the statemachine and manage the overall reflash.
        /// </summary>
        /// <param name="flashFilePath"></param>
        /// <returns></returns>
        public async override Task<IActionData> Reflash(string flashFilePath)
        {
            string methodName = nameof(Reflash);

            // Trace
            if (MsgLogger.Instance.CanLogMsg(LogLevel.ALLUNITS))
            {
                List<Common.Models.Argument> argumentsArray = new List<Common.Models.Argument>();
                argumentsArray.Add(new Common.Models.Argument { Name = "flashFilePath", Value = flashFilePath, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "Start", _className, methodName, argumentsArray, null, null), LogLevel.ALLUNITS);
            }

            // Stays null only if the load succeeds and the machine run itself yields null.
            IActionData actionData = null;

            // A failed load skips the state machine entirely, so no ECU communication starts for
            // an unreadable file.
            if (LoadFlashFile(flashFilePath))
            {
                // DoReflash blocks on the machine's Run result, so it is pushed to a worker task
                // to keep this caller free while the whole state sequence runs.
                actionData = await Task.Factory.StartNew(() => DoReflash());
            }
            else
            {
                // Reports the file failure in the same action data shape the state machine would
                // return, so callers read Status in both cases.
                actionData = new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FlashFileErrors };
            }

            // Fired on both the success and the file-error path, so listeners always learn that
            // the reflash attempt ended.
            FireReflashCompletedEvent();

            // Trace
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "End", _className, methodName, null, new ReturnValue { Type = "IActionData", Value = actionData }, null), LogLevel.ALLUNITS);
            return actionData;
        }
        #endregion

        #region Protected Methods
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            string methodName = nameof(LoadFlashFile);

            // Trace
            if (MsgLogger.Instance.CanLogMsg(LogLevel.ALLUNITS))
            {
                List<Common.Models.Argument> argumentsArray = new List<Common.Models.Argument>();
                argumentsArray.Add(new Common.Models.Argument { Name = "flashFilePath", Value = flashFilePath, Type = "string" });
                argumentsArray.Add(new Common.Models.Argument { Name = "forceStart", Value = forceStart, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "Start", _className, methodName, argumentsArray, null, null), LogLevel.ALLUNITS);
            }

            // Set up the Intel Hex flash file reader
            _flashFileReader = new FlashFileReaderProvider().GetIntelHexFileReader();

            // The Intel Hex reader is assigned just above on every call, before the base loader
            // runs, so each load starts with a new reader instance.
            bool retVal = base.LoadFlashFile(flashFilePath, forceStart);

            // Trace
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "End", _className, methodName, null, new ReturnValue { Type = "bool", Value = retVal }, null), LogLevel.ALLUNITS);
            return retVal;
        }

        /// <summary>
        /// Construct states for the flashing event
        /// </summary>
        protected override bool BuildFlashingStates()
        {
            string methodName = nameof(BuildFlashingStates);

            // Trace
            if (MsgLogger.Instance.CanLogMsg(LogLevel.ALLUNITS))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "Start", _className, methodName, null, null, null), LogLevel.ALLUNITS);
            }

            // Exceptions are caught here and turned into false, so PrepareForFlashing reports
            // FlashingPreparationFailed for build errors rather than FlashingNotSupported.
            try
            {
                // States are built from last to first because each constructor takes its possible
                // next states, which must already exist. The finish state also takes the comm
                // service, unlike the other four.
                ECUFlashFinishState ecuFlashFinishState = new ECUFlashFinishState(_commService, _dataService, ProgressType.MAJOR,
                                                              _commService.MetadataService.TranslationMetadata.Get("ECUFlashFinishState", MetadataServices.Metadata.TargetMetadataType.TranslationToken), null);

                // The checking state's only successor is the finish state; it reaches it both
                // after a good reset and through its error transition.
                ECUFlashCheckingState ecuFlashCheckingState = new ECUFlashCheckingState(_dataService, ProgressType.MINOR,
                                                              _commService.MetadataService.TranslationMetadata.Get("ECUFlashCheckingState", MetadataServices.Metadata.TargetMetadataType.TranslationToken),
                                                              new List<IState> { ecuFlashFinishState });

                // Every state before finish lists the finish state as a second successor, so any
                // step can end the run early.
                ECUFlashInstallState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.MINOR,
                                                      _commService.MetadataService.TranslationMetadata.Get("ECUFlashInstallState", MetadataServices.Metadata.TargetMetadataType.TranslationToken),
                                                      new List<IState> { ecuFlashCheckingState, ecuFlashFinishState });

                ECUFlashSecureLogonState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.MINOR,
                                              _commService.MetadataService.TranslationMetadata.Get("ECUFlashSecureLogonState", MetadataServices.Metadata.TargetMetadataType.TranslationToken),
                                              new List<IState> { ecuFlashInstallState, ecuFlashFinishState });

                // Receives _ecuFlashConnectionConfig at construction, which is why
                // PrepareForFlashing stores the config before calling this method. Only this state
                // and the finish state are MAJOR progress steps; the three in between are MINOR.
                ECUFlashInitializationState ecuFlashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.MAJOR,
                                                                                                         _commService.MetadataService.TranslationMetadata.Get("ECUFlashInitializationState", MetadataServices.Metadata.TargetMetadataType.TranslationToken),
                                                                                                         new List<IState> { ecuFlashSecureLogonState, ecuFlashFinishState });

                // Add the States to the machine for Flashing process
                _ecuFlashStates.Clear();
                // The list is cleared first so repeated preparation does not stack states. The
                // initialization state must stay at index 0 because PrepareForFlashing starts the
                // machine at _ecuFlashStates[0]. The list order follows the transition chain,
                // initialization, secure logon, install, checking and finish, which is presumably
                // what GetFlashingSteps reports.
                _ecuFlashStates.Add(ecuFlashInitializationState);
                _ecuFlashStates.Add(ecuFlashSecureLogonState);
                _ecuFlashStates.Add(ecuFlashInstallState);
                _ecuFlashStates.Add(ecuFlashCheckingState);
                _ecuFlashStates.Add(ecuFlashFinishState);

                // Trace
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ALLUNITS, "End", _className, methodName, null, new ReturnValue { Type = "bool", Value = true }, null), LogLevel.ALLUNITS);
                return true;
            }
            catch (Exception ex)
            {
                // Logged at ERROR level without the CanLogMsg guard used for the trace messages,
                // so construction failures are always written.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _className, methodName, null, null, ex), LogLevel.ERROR);
                return false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Start the state machine.
        /// </summary>
        private IActionData DoReflash()
        {
            // Uses the machine created by PrepareForFlashing, so a successful preparation must
            // come first. The cast requires that machine to be an auto-transition FSM, and .Result
            // blocks this worker thread until the last state returns its action data.
            return ((DiagnosticFrameworkAutoTransitionFSM)_ecuFlashFiniteStateMachine).Run().Result;
        }
        #endregion
    }
}
