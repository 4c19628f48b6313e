/*
 * Restores previously saved ECU parameters as one step in a flashing state machine. ExecuteAction
 * first runs the base state action, then calls PrepareForRestoring to open an extended UDS session
 * and security access, then PerformRestore to write each saved value, and finally saves the
 * changes to the data service. Each step runs only if the step before it returned NO_ERROR. The
 * values come from GetParametersToRestore, which walks back through PreviousState links to the
 * save state. Progress events move from 0 through 5, 10, 20, up to 90 per parameter, 95, and 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;
using Applications.Core;
using EltaNia.Services;
using GTIS5Services.Services.Features;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    /// <summary>
    /// ECU flashing state for restoration of previous saved parameters
    /// </summary>
    public class ECUFlashParametersRestoreState : ECUFlashBaseState
    {
        /// <summary>
        /// List of restored parameters ids
        /// </summary>
        private readonly List<string> mRestoredParametersIDsList;

        /// <summary>
        /// Class name for log, used in each log line for easier debug
        /// </summary>
        private readonly string cstrClassName = Reflection.GetClassName();

        /// <summary>
        /// Metadata language service, used for getting the saved state description
        /// </summary>
        private readonly IMetadataService mMetadataService;

        #region Constructor

        /// <summary>
        /// Base constructor
        /// </summary>
        /// <param name="dataService">Reference to the data service layer</param>
        /// <param name="metadataService">Reference to metadata service</param>
        /// <param name="progressType">Indicates to which progress bar this state will write its progress</param>
        /// <param name="description">Description of the state</param>
        /// <param name="possibleNextStates">List of possible next states</param>
        public ECUFlashParametersRestoreState(IDataService dataService,
                                              IMetadataService metadataService,
                                              ProgressType progressType,
                                              string description = "",
                                              List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            // Starts empty for each instance; PerformRestore appends to it, and ExecuteAction
            // hands it to RestoringParametersResultData on success.
            this.mRestoredParametersIDsList = new List<string>();
            mMetadataService = metadataService;
        }

        /// <summary>
        /// Executes the current action
        /// </summary>
        /// <param name="inputActionData">Input action data which need to be processed by this state</param>
        /// <returns>Output action data which was calculated by this state</returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            const string strMethodName = nameof(ExecuteAction);

            // Check log level to avoid building the arguments list without reason
            if (MsgLogger.Instance.CanLogMsg(LogLevel.BUS_DEBUG))
            {
                List<Argument> parameters = new List<Argument>
                {
                    new Argument()
                    {
                        Name = nameof(inputActionData),
                        Value = inputActionData,
                        Type = "IActionData"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method entry",
                    cstrClassName, strMethodName, parameters), LogLevel.BUS_DEBUG);
            }

            // Trigger event to inform other layers of the current start execution
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Start, 0, 100));

            // The base state action runs before any UDS work, and its returned IActionData is
            // discarded. Only its side effects matter here.
            await Task.Factory.StartNew(() =>
            {
                // Execute the base state action
                return base.ExecuteAction(inputActionData).Result;
            });

            // Every branch below assigns errorCode, including the catch, so it is always set
            // before the checks after the try.
            FlashServiceErrorCodes errorCode;

            try
            {
                // PrepareForRestoring is awaited inside a pool task that blocks on .Result. The
                // session and security result decides whether any parameter is written.
                errorCode = await Task.Factory.StartNew(() => 
                {
                    // Prepare for new parameters restoring via UDS
                    return PrepareForRestoring().Result;
                });

                // PerformRestore runs directly on this context, not inside a task, and only after
                // the session and security access succeeded.
                if (errorCode == FlashServiceErrorCodes.NO_ERROR)
                {
                    // Perform parameters restore via UDS
                    errorCode = PerformRestore();
                }

                if (errorCode == FlashServiceErrorCodes.NO_ERROR)
                {
                    // The data service is cast to GTIS5DataService so SaveChanges can be called.
                    // If the cast yields null, the resulting exception is caught below and becomes
                    // GENERIC_FAILURE.
                    bool success = await Task.Factory.StartNew(() =>
                    {
                        // Apply restored parameters to data service
                        return (_dataService as GTIS5DataService).SaveChanges(1000).Result;
                    });

                    // A false result from SaveChanges becomes FLASH_PARAMS_RESTORE_FAIL. The 95%
                    // Done event below is still raised in that case, before the error path runs.
                    errorCode = success ? FlashServiceErrorCodes.NO_ERROR : FlashServiceErrorCodes.FLASH_PARAMS_RESTORE_FAIL;

                    // Trigger event to inform other states of the current end execution
                    // Restoring params is done, go to 95%
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                              FlashingStateStatus.Done,
                                                                              95,
                                                                              100));
                }
            }
            catch
            {
                // Any exception from the save step or the awaited tasks ends up here. Errors
                // inside PrepareForRestoring and PerformRestore are caught there and returned as
                // codes instead.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exception while restoring parameters.",
                    cstrClassName, strMethodName), LogLevel.DEBUG);

                // Any exception overrides the error code, even one set by an earlier step.
                errorCode = FlashServiceErrorCodes.GENERIC_FAILURE;
            }

            // Only a full success raises the final 100% event, and only that event carries result
            // data.
            if (errorCode == FlashServiceErrorCodes.NO_ERROR)
            {
                // The result carries the strings collected by PerformRestore from each non-null
                // Write return.
                RestoringParametersResultData resultData = new RestoringParametersResultData(
                                                                    FlashServiceErrorCodes.NO_ERROR,
                                                                    mRestoredParametersIDsList);

                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                           FlashingStateStatus.Done,
                                                                           100,
                                                                           100,
                                                                           resultData));
            }
            else
            {
                // Every non-success code, from any step, leaves through the error transition with
                // that code.
                OnErrorTransitToCompleteState(errorCode);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit",
                cstrClassName, strMethodName, null,
                new ReturnValue() { Type = "IActionData", Value = _outputActionData }), LogLevel.BUS_DEBUG);
            // Returns the shared _outputActionData field, not anything computed in this method.
            return _outputActionData;
        }

        /// <summary>
        /// Prepares app and device for a new parameter restore via UDS 
        /// </summary>
        /// <returns>Error code of the preparation, NO_ERROR in case of success</returns>
        private async Task<FlashServiceErrorCodes> PrepareForRestoring()
        {
            const string strMethodName = nameof(PrepareForRestoring);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Called from base.ExecuteAction",
                cstrClassName, strMethodName), LogLevel.BUS_DEBUG);

            // The whole preparation runs on a pool thread. All failures inside it are turned into
            // a returned code, so this task does not fault.
            return await Task.Run(() =>
            {
                // Set Session
                FlashServiceErrorCodes restoreError = FlashServiceErrorCodes.NO_ERROR;
                try
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                               FlashingStateStatus.InProgress,
                                                                               5,
                                                                               100));

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Setting session",
                        cstrClassName, strMethodName), LogLevel.BUS_DEBUG);

                    // GTIS5DataService is used through its UDSDataService type. If _dataService is
                    // not a GTIS5DataService, this is null and the call below throws into the
                    // catch.
                    UDSDataService udsDataService = _dataService as GTIS5DataService;

                    // The extended session must be open before security access is requested, so
                    // security access is attempted only when this returns true.
                    if (udsDataService.SetSession(SessionType.ExtendedSession, 2000, 0, 1000))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Session set, enabling security",
                            cstrClassName, strMethodName), LogLevel.BUS_DEBUG);

                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                                   FlashingStateStatus.InProgress,
                                                                                   10,
                                                                                   100));

                        // Progress reaches 20 only after both the session and security access
                        // succeed. PerformRestore starts counting from 20.
                        if (udsDataService.EnableSecurity(SecurityAccessLevel.Level0x61, 2000))
                        {
                            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                                       FlashingStateStatus.InProgress,
                                                                                       20,
                                                                                       100));
                        }
                        else
                        {
                            // Security access refused: restoring stops here and no parameters are
                            // written.
                            restoreError = FlashServiceErrorCodes.SECURITY_ACCESS_FAIL;
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Error while setting session",
                            cstrClassName, strMethodName), LogLevel.DEBUG);
                        // A failed session is reported with the same code as a failed security
                        // access, so callers cannot tell the two apart by code.
                        restoreError = FlashServiceErrorCodes.SECURITY_ACCESS_FAIL;
                    }
                }
                catch
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exception while preparing for restoring",
                        cstrClassName, strMethodName), LogLevel.DEBUG);
                    // An exception during preparation is also reported as SECURITY_ACCESS_FAIL.
                    restoreError = FlashServiceErrorCodes.SECURITY_ACCESS_FAIL;
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit",
                    cstrClassName, strMethodName, null,
                    new ReturnValue() { Type = "FlashingErrorCodes", Value = restoreError }), LogLevel.BUS_DEBUG);

                return restoreError;
            });
        }

        /// <summary>
        /// Handles the restoring of previous parameters
        /// </summary>
        /// <returns>Error code of the restore, NO_ERROR in case of success</returns>
        private FlashServiceErrorCodes PerformRestore()
        {
            const string strMethodName = nameof(PerformRestore);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Called from base.ExecuteAction",
                cstrClassName, strMethodName), LogLevel.BUS_DEBUG);
            FlashServiceErrorCodes restoreError = FlashServiceErrorCodes.NO_ERROR;
            try
            {
                // The save state is matched by this translated text, so the lookup must return the
                // same string the save state uses as its Description. Otherwise no state matches
                // and nothing is restored.
                string strSaveStateDescription =
                    mMetadataService.TranslationMetadata.Get(StringIds.ECU_FLASH_PARAMS_SAVE_STATE_DESC);

                // The search starts at this state's immediate predecessor. If that is not an
                // ECUFlashBaseState, the cast gives null and an empty dictionary comes back.
                Dictionary<string, object> parametersDictionaryToRestore = GetParametersToRestore(PreviousState
                    as ECUFlashBaseState, strSaveStateDescription);
                if (parametersDictionaryToRestore != null)
                {
                    // Actual max step cannot be exactly 100 beause there are some additional calls in this step
                    int actualMaxStep = 90;
                    double progress = 20;
                    // Spreads the 20–90 range evenly over the parameters. For example, with 7
                    // parameters incStep is 70 / 7 = 10, so progress reports 30, 40, …, 90. With
                    // zero parameters the loop does not run, so the step value is never used.
                    double incStep = (actualMaxStep - progress) / parametersDictionaryToRestore.Count; 
                    foreach (var param in parametersDictionaryToRestore)
                    {
                        // Zero means the write is made with no ReadWriteFlags set.
                        ReadWriteFlags flags = 0;
                        // Each saved ID is written back with its saved raw value. The string Write
                        // returns is kept only when it is not null.
                        string restorErrorCode = _dataService.Write(param.Key, param.Value, flags);
                        if (restorErrorCode != null)
                        {
                            // The list is not cleared in this method, so strings from every call
                            // on this instance collect in it.
                            mRestoredParametersIDsList.Add(restorErrorCode);
                        }

                        // Update % of flashing progress report
                        progress = progress + incStep;
                        // Raises one progress event per parameter, each carrying the running
                        // percentage.
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                                                   FlashingStateStatus.InProgress,
                                                                                   progress,
                                                                                   100));
                    }
                }
                else
                {   // Restore error: Params list is null
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "error restoring parameters",
                        cstrClassName, strMethodName), LogLevel.DEBUG);
                    // A null dictionary is treated as a generic failure, not as "nothing to
                    // restore".
                    restoreError = FlashServiceErrorCodes.GENERIC_FAILURE;
                }
            }
            catch
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "error restoring parameters",
                    cstrClassName, strMethodName), LogLevel.DEBUG);
                // An exception from the lookup, the walk or any Write stops the loop at that
                // parameter. Earlier writes stay applied.
                restoreError = FlashServiceErrorCodes.GENERIC_FAILURE;
            }

            // Log exit info and method name
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit",
                cstrClassName, strMethodName, null,
                new ReturnValue() { Type = "FlashingErrorCodes", Value = restoreError }), LogLevel.BUS_DEBUG);

            return restoreError;
        }


        /// <summary>
        /// Gets parameters to restore
        /// </summary>
        /// <param name="previousState">Reference to the previous flashing state state in the current flow path</param>
        /// <param name="saveStateDescription">Description of the paramaters to save state</param>
        /// <returns>List of parameters to restore</returns>
        private Dictionary<string, object> GetParametersToRestore(ECUFlashBaseState previousState, string saveStateDescription)
        {
            const string strMethodName = nameof(GetParametersToRestore);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.BUS_DEBUG))
            {
               List<Argument> parameters = new List<Argument>
                {
                    new Argument()
                    {
                        Name = nameof(previousState),
                        Value = previousState,
                        Type = "ECUFlashBaseState"
                    },
                    new Argument()
                    {
                        Name = nameof(saveStateDescription),
                        Value = saveStateDescription,
                        Type = "string"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method entry",
                    cstrClassName, strMethodName, parameters), LogLevel.BUS_DEBUG);
            }

            // The restore source is found by walking back through PreviousState links until a
            // state's Description equals the translated save description. A state is matched by
            // its text and not by its type, so a non-save state with the same description would
            // fail the cast below.
            if (previousState != null && previousState.Description.Equals(saveStateDescription))
            {
                // Mandatory parameters are added first, then optional ones, into one group.
                IParameterGroup savedParams = new ParameterGroup();
                savedParams.AddRange((previousState as ECUFlashParametersSaveState).SavedMandatorySnRParameters);
                savedParams.AddRange((previousState as ECUFlashParametersSaveState).SavedOptionalSnRParameters);
                Dictionary<string, object> mandatoryAndOptionalParameterDictionary = new Dictionary<string, object>();
                // When the save state holds no parameters, an empty dictionary is returned.
                // PerformRestore then writes nothing and still reports NO_ERROR, so the save step
                // still runs.
                if (savedParams.Count > 0)
                {
                    foreach (IParameter param in savedParams)
                    {
                        // Dictionary.Add throws if the same ID appears twice, for example in both
                        // the mandatory and optional lists. PerformRestore catches that as
                        // GENERIC_FAILURE.
                        mandatoryAndOptionalParameterDictionary.Add(param.ID, (param as Parameter).RawValue.Value);
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit",
                        cstrClassName, strMethodName, null,
                        new ReturnValue() { Type = "Dictionary<string, object>",
                                            Value = mandatoryAndOptionalParameterDictionary }), LogLevel.BUS_DEBUG);
                    return mandatoryAndOptionalParameterDictionary;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit, no saved parameters",
                        cstrClassName, strMethodName, null,
                        new ReturnValue()
                        {
                            Type = "Dictionary<string, object>",
                            Value = mandatoryAndOptionalParameterDictionary
                        }), LogLevel.BUS_DEBUG);
                    return mandatoryAndOptionalParameterDictionary;
                }
            }
            else if (previousState != null)
            {
                State previousBaseState = previousState;
                // Recurses one state further back. Each level handles one state, so the depth
                // equals the number of states between this one and the save state. A predecessor
                // that is not an ECUFlashBaseState ends the walk like the end of the chain.
                Dictionary<string, object> PreviousParams = GetParametersToRestore(previousBaseState.PreviousState as
                    ECUFlashBaseState, saveStateDescription);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit",
                    cstrClassName, strMethodName, null,
                    new ReturnValue() { Type = "Dictionary<string, object>", Value = PreviousParams }), LogLevel.BUS_DEBUG);
                return PreviousParams;
            }
            else
            {
                // The start of the chain was reached with no matching save state, so an empty
                // dictionary, not null, is returned.
                Dictionary<string, object> PreviousParams = new Dictionary<string, object>();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.BUS_DEBUG, "Method exit",
                    cstrClassName, strMethodName, null,
                    new ReturnValue() { Type = "Dictionary<string, object>", Value = PreviousParams }), LogLevel.BUS_DEBUG);
                return PreviousParams;
            }
        }
        #endregion Private methods, actions
    }
}
