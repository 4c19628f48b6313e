/*
 * Restores ECU parameters that an earlier save state in the flashing state machine captured,
 * writing them back into the ECU. ExecuteAction runs the stages in order: PrepareForRestoring
 * opens an extended session, unlocks security and enables superuser. PerformRestore then walks
 * back along PreviousState to find the saved mandatory and optional groups and writes them. Last,
 * SaveChanges on the data service commits the writes. Each stage runs only when the one before
 * returned NoError, and any failure code goes to OnErrorTransitToCompleteState. Optional writes
 * that do not complete get readable names, values and units and are returned in the success
 * result.
 */
#region Using Directives

using EltaNia.Models.Metadata;
using EltaNia.Services;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

#endregion Using Directives

namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// ECUFlashParametersRestoreState class
    /// </summary>
    public partial class ECUFlashParametersRestoreState : ECUFlashBaseState
    {
        #region Private Constants

        /// <summary>
        /// Class name passed to every log message built in this class; it is set in the constructor
        /// because a readonly field can only be assigned there or in its initializer.
        /// </summary>
        private readonly string CLASS_NAME;

        #endregion Private Constants

        #region Private Fields

        /// <summary>
        /// Supplies the translated save-state name used to find the save state, the FnP view
        /// metadata, parameter properties, and the translations of names, enum values and units.
        /// </summary>
        private readonly IMetadataService _metadataService;

        /// <summary>
        /// List of reset a NVM optional parameters
        /// </summary>
        private List<IParameter> _resetNvmOptionalParameters;

        /// <summary>
        /// Connection settings handed to MultiLevelSecurityAccessValidator during the security
        /// unlock in PrepareForRestoring.
        /// </summary>
        private readonly OTISECUFlashConnectionConfig _ecuFlashConnectionConfig;

        #endregion Private Fields

        #region Private DisplayMetadata field

        /// <summary>
        /// FnP view metadata, loaded at the start of RestoreOptionalSnRParameters and read by
        /// GetFnPViewDisplayNameOfUd, so it must be set before any display name is resolved.
        /// </summary>
        private FnPMetadata _uiMetadata;
        /// <summary>
        /// Snapshot of ID to DisplayName for the optional parameters, taken before the restore loop
        /// changes their DisplayName, so view paths are built from the names as they were.
        /// </summary>
        private IReadOnlyDictionary<string, string> _originalDidValuePair;

        #endregion Private DisplayMetadata field

        #region Constructor

        /// <summary>
        /// ECUFlashParametersRestoreState constructor
        /// </summary>
        /// <param name="dataService">The reference to the data service</param>
        /// <param name="description">The state description</param>
        /// <param name="possibleNextStates">The list of possible next states</param>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public ECUFlashParametersRestoreState(IDataService dataService, OTISECUFlashConnectionConfig ecuFlashConnectionConfig,
                                                                IMetadataService metadataService,
                                                                ProgressType progressType,
                                                                string description = "",
                                                                List<IState> possibleNextStates = null) : base(dataService,
                                                                                                               progressType,
                                                                                                               description,
                                                                                                               possibleNextStates)
        {
            // Filled by RestoreOptionalSnRParameters with each optional parameter whose write did
            // not complete; it starts empty, so if nothing fails the success result carries an
            // empty list.
            _resetNvmOptionalParameters = new List<IParameter>();
            CLASS_NAME = nameof(ECUFlashParametersRestoreState);
            _metadataService = metadataService;
            _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
            _originalDidValuePair = new Dictionary<string, string>();
        }

        #endregion Constructor

        #region Overridden Methods

        /// <summary>
        /// ExecuteAction method
        /// </summary>
        /// <param name="inputActionData"></param>
        /// <returns></returns>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The method awaits the base action first, then the chain prepare, restore and save;
            // only the first non-NoError code is kept and acted on.
            string methodName = nameof(ExecuteAction);
            // The argument list is built only when level 6 logging is on, which avoids allocating
            // it otherwise.
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.L6))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "inputActionData", Value = inputActionData, Type = nameof(IActionData) },
                };
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName, argList: arguments), logLevel: LogLevel.L6);
            }
            // Progress starts at 0; the later stages report 5 to 20 for preparation, 20 to 90 for
            // writes, 95 after saving and 100 on success.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.START_STATE, 0, 100));
            // The base action runs on a worker thread and its result is discarded; this state
            // still returns _outputActionData below.
            await Task.Factory.StartNew(() =>
            {
                return base.ExecuteAction(inputActionData).Result;
            });
            FlashServiceErrorCodes errorCode;
            try
            {
                // PrepareForRestoring is blocked on inside a worker task, so ExecuteAction awaits
                // the task without blocking its own caller.
                errorCode = await Task.Factory.StartNew(() => PrepareForRestoring().Result);
                if (errorCode == FlashServiceErrorCodes.NoError)
                {
                    // PerformRestore returns an error only when an exception escapes its steps;
                    // single writes that fail do not change the code.
                    errorCode = PerformRestore();
                    if (errorCode == FlashServiceErrorCodes.NoError)
                    {
                        // SaveChanges reports only true or false, so false maps to
                        // FlashSequence_SaveChangesFailed. The 95% END_STATE event below fires
                        // whether or not the save worked.
                        errorCode = await Task.Factory.StartNew(() => ((TELMERIODataService)_dataService).SaveChanges(1000).Result) ? FlashServiceErrorCodes.NoError : FlashServiceErrorCodes.FlashSequence_SaveChangesFailed;
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.END_STATE, 95, 100));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the three stages, including one from the data-service cast, is
                // logged at level 2 and becomes FlashDownload_InStateProcessingError.
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L2, msg: Common.Logging.MessageCodes.EXCEPTION, className: CLASS_NAME, methodName: methodName, exception: ex), logLevel: LogLevel.L2);
                errorCode = FlashServiceErrorCodes.FlashDownload_InStateProcessingError;
            }
            // Success emits a second END_STATE event at 100 with the result data; failure emits
            // none here and leaves the outcome to OnErrorTransitToCompleteState.
            if (errorCode == FlashServiceErrorCodes.NoError)
            {
                // Carries the optional parameters whose write did not complete (the screen lists
                // them as failed to restore). Mandatory parameters are never reported here.
                var resultData = new RestoringParametersResultData(FlashServiceErrorCodes.NoError, _resetNvmOptionalParameters);
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.END_STATE, 100, 100, resultData));
            }
            else
            {
                // Every failure path, whichever stage produced the code, goes through this single
                // transition.
                OnErrorTransitToCompleteState(errorCode);
            }
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName, returnValue: new ReturnValue { Type = nameof(IActionData), Value = _outputActionData }), logLevel: LogLevel.L6);
            // _outputActionData is not assigned in this method, so the value returned is whatever
            // the base class holds.
            return _outputActionData;
        }

        #endregion Overridden Methods

        #region Private Methods

        /// <summary>
        /// PrepareForRestoring method to switch to extended session and unlock the security access
        /// </summary>
        /// <returns></returns>
        private async Task<FlashServiceErrorCodes> PrepareForRestoring()
        {
            string methodName = nameof(PrepareForRestoring);
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
            // Stays NoError only when the session switch, security unlock, multi-level access and
            // superuser step all succeed.
            var errorCode = FlashServiceErrorCodes.NoError;
            try
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, 5, 100));
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: "Preparing for restoring: switching session and unlocking security.", className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
                // The extended session is required before the security and superuser requests
                // below; if it fails, none of them is sent.
                if (((TELMERIODataService)_dataService).SetSession(SessionType.Extended, 2000, 0, 1000))
                {
                    MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: "Session switched to 'Extended' state.", className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, 10, 100));
                    // A failed level 9 unlock is reported with the same
                    // FlashSequence_SwitchSessionFailed code as a failed session switch.
                    if (((TELMERIODataService)_dataService).EnableSecurity(SecurityAccessLevel.L9, 2000))
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, 15, 100));
                        // The multi-level validator blocks, so it runs on a worker task and is
                        // awaited; any error code it returns is passed on unchanged and skips the
                        // superuser step.
                        errorCode = await Task.Factory.StartNew(MultiLevelSecurityAccess);
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, 18, 100));
                        if (errorCode == FlashServiceErrorCodes.NoError)
                        {
                            // Superuser is the last step; on success progress reaches 20, the
                            // point where the write loop in PerformRestore begins.
                            if (((TELMERIODataService)_dataService).SetSuperuser(800))
                            {
                                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, 20, 100));
                            }
                            else
                            {
                                errorCode = FlashServiceErrorCodes.FlashSequence_SetSuperuserFailed;
                            }
                        }
                    }
                    else
                    {
                        errorCode = FlashServiceErrorCodes.FlashSequence_SwitchSessionFailed;
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L2, msg: "Session switch to 'Extended' state failed.", className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L2);
                    errorCode = FlashServiceErrorCodes.FlashSequence_SwitchSessionFailed;
                }
            }
            catch
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L2, msg: Common.Logging.MessageCodes.UNEXPECTED_EXCEPTION, className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L2);
                // Any exception in the preparation steps also reports
                // FlashSequence_SwitchSessionFailed, the same code as a failed session switch.
                errorCode = FlashServiceErrorCodes.FlashSequence_SwitchSessionFailed;
            }
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName, returnValue: new ReturnValue { Type = nameof(FlashServiceErrorCodes), Value = errorCode }), logLevel: LogLevel.L6);
            return errorCode;
        }

        /// <summary>
        /// PerformRestoring method to process each parameters from metadata
        /// </summary>
        private FlashServiceErrorCodes PerformRestore()
        {
            string methodName = nameof(PerformRestore);
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
            var errorCode = FlashServiceErrorCodes.NoError;
            try
            {
                // The save state is found by comparing state descriptions with this translated
                // name, so both must come from the same translation.
                string saveStateDescription = _metadataService.TranslationMetadata.Get(FlashingConstants.SAVING_STATE_NAME, TargetMetadataType.State);
                // Both lookups start from PreviousState and search back through the chain; if no
                // save state is found, each gets an empty group.
                IParameterGroup msnrParameters = GetParametersToRestore(PreviousState as ECUFlashBaseState, saveStateDescription, SnrType.MSnR);
                // The optional group is empty when the ECU product ID differs from the flash
                // file's, so optional values are written back only when the product is the same.
                IParameterGroup osnrParameters = GetParametersToRestore(PreviousState as ECUFlashBaseState, saveStateDescription, SnrType.OSnR);

                // calculate the progress factor for each 'write' operation
                // we want to reserve 20% for preparation and cleanup operations
                // and 10% for saving changes
                // leaving 70% to be distributed evenly between M.S.N.R and O.S.N.R operations
                // this way we are sure that the progress never reaches 100% unless writes are finished or error occures
                double currentProgressValue = 20;
                // Example: 3 mandatory and 4 optional parameters give 70 / 7 = 10, so progress
                // steps 30, 40 … 90. With both groups empty the division gives infinity, but
                // neither loop runs, so it is never used.
                double progressFactor = 70.0 / (msnrParameters.Count + osnrParameters.Count);

                // Mandatory values are written before optional ones; both loops add to the same
                // currentProgressValue by reference.
                if (msnrParameters.Count > 0)
                {
                    RestoreMandatorySnRParameters(msnrParameters, progressFactor, ref currentProgressValue);
                }
                if (osnrParameters.Count > 0)
                {
                    RestoreOptionalSnRParameters(osnrParameters, progressFactor, ref currentProgressValue);
                }
            }
            catch
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L2, msg: Common.Logging.MessageCodes.UNEXPECTED_EXCEPTION, className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L2);
                // Any exception in lookup or writing, for example from the product ID check or
                // from a duplicate ID when the optional dictionary is built, becomes
                // FlashDownload_InStateProcessingError.
                errorCode = FlashServiceErrorCodes.FlashDownload_InStateProcessingError;
            }
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName, returnValue: new ReturnValue { Type = nameof(FlashServiceErrorCodes), Value = errorCode }), logLevel: LogLevel.L6);
            return errorCode;
        }

        /// <summary>
        /// GetValueToSet method to process parameters based on its data type
        /// </summary>
        /// <param name="parameter">The IParameter parameter to process</param>
        /// <returns>The processed parameter value</returns>
        /// This method get processed parameter based on its data type
        /// and also perform any other modification reueired before
        /// writing operation
        private object GetValueToSet(Parameter parameter)
        {
            string methodName = nameof(GetValueToSet);
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.L6))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "parameter", Value = parameter, Type = nameof(IParameter) }
                };
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName, argList: arguments), logLevel: LogLevel.L6);
            }
            // Starts as the display string; the switch below returns it unchanged when parsing
            // fails or the type needs no conversion.
            object readFromInput = parameter.DisplayValue;
            switch (parameter.Properties.DataType)
            {
                // All integer widths and Double are parsed into one double; conversion to the
                // ECU's own type is left to the data service.
                case ValueDataType.Double:
                case ValueDataType.Int16:
                case ValueDataType.UInt16:
                case ValueDataType.Int32:
                case ValueDataType.UInt32:
                case ValueDataType.Int64:
                case ValueDataType.UInt64:
                case ValueDataType.Int8:
                case ValueDataType.UInt8:
                    double value = 0;
                    // Only leading and trailing spaces and underscores are removed; example " 42_"
                    // gives "42", which parses to 42.0.
                    string resultValue = parameter.DisplayValue.Trim(trimChars: new char[] { ' ', '_' });
                    if (!string.IsNullOrEmpty(value: resultValue))
                    {
                        // The TryParse result is ignored, so text that cannot be parsed, like an
                        // empty value, is written as 0.
                        _ = double.TryParse(s: resultValue, result: out value);
                    }
                    readFromInput = value;
                    break;

                // Reverse lookup: the enum key whose text equals the display value is written. If
                // no text matches or PossibleEnumerations is null, the display string itself is
                // returned.
                case ValueDataType.Enum:
                    if (parameter.PossibleEnumerations != null)
                    {
                        // The loop stops at the first match, so if two keys share the same text,
                        // the one enumerated first wins.
                        foreach (int key in parameter.PossibleEnumerations.Keys)
                        {
                            if (parameter.PossibleEnumerations[key].Equals(parameter.DisplayValue))
                            {
                                readFromInput = key;
                                break;
                            }
                        }
                    }
                    break;

                // A parsed float is returned as float, not double; if parsing fails, the display
                // string is returned unchanged.
                case ValueDataType.Float:
                    float readFloat = 0f;
                    if (float.TryParse(s: parameter.DisplayValue, result: out readFloat))
                    {
                        readFromInput = readFloat;
                    }
                    break;

                // Strings, undefined and all other types are written as the display text.
                case ValueDataType.Undefined:
                case ValueDataType.String:
                default:
                    break;
            }
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName, returnValue: new ReturnValue { Type = nameof(readFromInput), Value = readFromInput }), logLevel: LogLevel.L6);
            return readFromInput;
        }

        /// <summary>
        /// Get the restoring parameters
        /// </summary>
        /// <param name="previousState">The previous state</param>
        /// <param name="saveStateDescription">The save state description</param>
        /// <param name="snrType">The SnR type</param>
        /// <returns>List of restoring parameters</returns>
        private IParameterGroup GetParametersToRestore(ECUFlashBaseState previousState, string saveStateDescription, SnrType snrType)
        {
            string methodName = nameof(GetParametersToRestore);
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.L6))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "previousState", Value = previousState, Type = nameof(ECUFlashBaseState) },
                    new Argument { Name = "saveStateDescription", Value = saveStateDescription, Type = VariableDataType.STRING },
                    new Argument { Name = "snrType", Value = snrType, Type = nameof(SnrType) }
                };
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName, argList: arguments), logLevel: LogLevel.L6);
            }
            // Recursive search back through the chain: the first state whose description equals
            // the saving name is treated as an ECUFlashParametersSaveState and provides the group.
            if (previousState != null && previousState.Description.Equals(saveStateDescription))
            {
                IParameterGroup parameterGroup = new ParameterGroup();
                if (snrType == SnrType.MSnR)
                {
                    // The mandatory group is returned whatever the ECU product ID is.
                    parameterGroup = (previousState as ECUFlashParametersSaveState).SavedMandatorySnRParameters;
                }
                else
                {
                    // The product ID is read live from the ECU so that optional values are
                    // restored only onto the same product the flash file is for.
                    var prdoductId = _dataService.Read(FlashingConstants.PID, ReadWriteFlags.None, true);

                    // Both a failed read and a different product ID leave the empty group from
                    // above, so no optional parameters are written.
                    if (prdoductId.ReadStatus.Status == Status.Success &&
                        prdoductId.DisplayValue == ((TELMERIOFlashFileReader)FlashFileReader).ProductId)
                    {
                        parameterGroup = (previousState as ECUFlashParametersSaveState).SavedOptionalSnRParameters;
                    }
                }
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName, returnValue: new ReturnValue { Type = nameof(IParameterGroup), Value = parameterGroup }), logLevel: LogLevel.L6);
                return parameterGroup;
            }
            else if (previousState != null)
            {
                // Steps one state further back; the search ends at the first matching state or
                // when PreviousState is no longer an ECUFlashBaseState.
                return GetParametersToRestore(previousState.PreviousState as ECUFlashBaseState, saveStateDescription, snrType);
            }
            // Reached when the chain ends without a save state; the empty group makes
            // PerformRestore skip that kind of parameter.
            var parameterGroupRv = new ParameterGroup();
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName, returnValue: new ReturnValue { Type = nameof(IParameterGroup), Value = parameterGroupRv }), logLevel: LogLevel.L6);
            return parameterGroupRv;
        }

        /// <summary>
        /// Restore the mandatory SnR parameters
        /// </summary>
        /// <param name="msnrParameters">The mandatory SnR parameters</param>
        /// <param name="progressFactor">The progress factor to use to calculate the progress</param>
        /// <param name="currentProgressValue">The current progress value</param>
        private void RestoreMandatorySnRParameters(IParameterGroup msnrParameters, double progressFactor, ref double currentProgressValue)
        {
            string methodName = nameof(RestoreMandatorySnRParameters);
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.L6))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "msnrParameters", Value = msnrParameters, Type = nameof(IParameterGroup) },
                    new Argument { Name = "progressFactor", Value = progressFactor, Type = VariableDataType.DOUBLE },
                    new Argument { Name = "currentProgressValue", Value = currentProgressValue, Type = VariableDataType.DOUBLE }
                };
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName, argList: arguments), logLevel: LogLevel.L6);
            }
            // Each write result is logged only; unlike the optional pass, a failed mandatory write
            // is not collected or reported, and the loop goes on.
            IParameterOperationResult parameterOperationResult = null;
            foreach (IParameter parameter in msnrParameters)
            {
                // Byte-array values are written raw; all others pass through GetValueToSet, which
                // turns display text into a number or enum key.
                if (parameter.DataType == ValueDataType.ByteArray)
                {
                    // Mandatory byte-array writes use ReadWriteFlags.None, while the optional pass
                    // uses OmitRequestResponseData for the same case.
                    parameterOperationResult = _dataService.WriteEx(id: parameter.ID, value: parameter.RawValue, flags: ReadWriteFlags.None);
                }
                else
                {
                    parameterOperationResult = _dataService.WriteEx(id: parameter.ID, value: GetValueToSet(parameter: parameter as Parameter), flags: ReadWriteFlags.None);
                }
                // Progress rises by one share per parameter, whether or not the write succeeded.
                currentProgressValue += progressFactor;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, currentProgressValue, 100));
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: $"Writing parameter: {parameter.ID} -> Status: {parameterOperationResult}", className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
            }
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
        }

        /// <summary>
        /// Restore the optional SnR parameters
        /// </summary>
        /// <param name="osnrParameters">The optional SnR parameters</param>
        /// <param name="progressFactor">The progress factor to use to calculate the progress</param>
        /// <param name="currentProgressValue">The current progress value</param>
        private void RestoreOptionalSnRParameters(IParameterGroup osnrParameters, double progressFactor, ref double currentProgressValue)
        {
            string methodName = nameof(RestoreOptionalSnRParameters);
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.L6))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "osnrParameters", Value = osnrParameters, Type = nameof(IParameterGroup) },
                    new Argument { Name = "progressFactor", Value = progressFactor, Type = VariableDataType.DOUBLE },
                    new Argument { Name = "currentProgressValue", Value = currentProgressValue, Type = VariableDataType.DOUBLE }
                };
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.ENTER_METHOD, className: CLASS_NAME, methodName: methodName, argList: arguments), logLevel: LogLevel.L6);
            }

            // Loaded once per call and kept in _uiMetadata so GetFnPViewDisplayNameOfUd can search
            // the view tree for each failed parameter.
            _uiMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<FnPMetadata>(MetadataFnPFeatures.OVERALL_FUNCTIONALITY_VIEW);
            // Built before the loop because the loop rewrites DisplayName; ToDictionary throws on
            // a duplicate ID, which ends the restore through PerformRestore's catch.
            _originalDidValuePair = osnrParameters.ToDictionary(e => e.ID, e => e.DisplayName);

            foreach (var parameter in osnrParameters)
            {
                IParameterOperationResult parameterOperationResult = null;
                // Optional byte arrays are written with OmitRequestResponseData; other types use
                // the converted display value, as in the mandatory pass.
                if (parameter.DataType == ValueDataType.ByteArray)
                {
                    parameterOperationResult = _dataService.WriteEx(id: parameter.ID, value: parameter.RawValue, flags: ReadWriteFlags.OmitRequestResponseData);
                }
                else
                {
                    parameterOperationResult = _dataService.WriteEx(id: parameter.ID, value: GetValueToSet(parameter: parameter as Parameter), flags: ReadWriteFlags.None);
                }

                // Only writes that do not report Completed get display name, value or unit resolved
                // and are added to the failed-to-restore list, so the user can set them by hand.
                if (parameterOperationResult?.OperationStatus != Status.Completed)
                {
                    //set display name and value for O.SnR parameters
                    var parameterProperty = _metadataService.SystemMetadata.GetParameterProperties<ParameterProperties>(id: parameter.ID);
                    // A failed parameter with no metadata properties is not added to the failed
                    // list, so it is left out of the result.
                    if (parameterProperty != null)
                    {
                        // Translated name, used when the view tree gives no name.
                        string displayName = _metadataService.TranslationMetadata.Get(mnemonic: parameterProperty.NameMnemonic, targetMetadata: TargetMetadataType.Parameter);
                        // Skips a parameter whose ID is already in the failed list, so each ID
                        // appears there at most once.
                        var _reset_Nvm_OptionalParam = _resetNvmOptionalParameters?.FirstOrDefault(e => e.ID == parameter.ID);
                        if (_reset_Nvm_OptionalParam == null)
                        {
                            (parameter as Parameter).DisplayName = GetFnPViewDisplayNameOfUd(parameter) ?? displayName;
                            //display enumeration value
                            if (parameterProperty.DataType == ValueDataType.Enum)
                            {
                                // The raw value is read as a string; if it is not a string or not
                                // an integer, dRawValue stays 0 and is looked up as key 0.
                                _ = int.TryParse(s: parameter.RawValue.Value as string, result: out int dRawValue);
                                // If no enumeration has that key, the displayed value is the
                                // translated invalid-enum abbreviation instead of a name.
                                EnumInfo enumDesc = parameterProperty.Enumerations?.Find(match: e => e.Key == dRawValue);
                                (parameter as Parameter).DisplayValue = enumDesc != null ? _metadataService.TranslationMetadata.Get(mnemonic: enumDesc.Mnemonic, targetMetadata: TargetMetadataType.Parameter) : _metadataService.TranslationMetadata.Get(mnemonic: FlashingConstants.INVALID_ENUM_ABBREVIATION, targetMetadata: TargetMetadataType.Parameter);
                                _resetNvmOptionalParameters.Add(parameter);
                            }
                            else
                            {
                                (parameter as Parameter).DisplayValue = parameter.RawValue.Value?.ToString();
                                // Non-enum parameters show the raw value as text with a translated
                                // unit; enum parameters get no unit.
                                string unitDisplayName = _metadataService.UnitTranslationMetadata.Get(mnemonic: parameterProperty.UnitMnemonic, targetMetadata: TargetMetadataType.Parameter);
                                (parameter as Parameter).DisplayUnit = unitDisplayName;
                                _resetNvmOptionalParameters.Add(parameter);
                            }
                        }
                    }
                }

                // Progress is advanced after the failure handling, once per parameter, so the last
                // optional write reaches 90.
                currentProgressValue += progressFactor;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.PROGRESS, currentProgressValue, 100));
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: $"Writing parameter: {parameter.ID} -> Status: {parameterOperationResult}", className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
            }
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.L6, msg: Common.Logging.MessageCodes.EXIT_METHOD, className: CLASS_NAME, methodName: methodName), logLevel: LogLevel.L6);
        }

        /// <summary>
        /// Returns the name path of the parameter's ID in the FnP view tree, such as "Group -
        /// Item", searching top-level elements in order and returning the first non-blank path
        /// found; with no match, a null parameter or no elements, it returns the parameter's
        /// current DisplayName, or an empty string.
        /// </summary>
        private string GetFnPViewDisplayNameOfUd(IParameter e)
        {
            if (e is null || _uiMetadata.Elements is null)
            {
                return e?.DisplayName ?? string.Empty;
            }
            else
            {
                // Each top-level element starts a fresh path, so names from one branch never
                // prefix a match in another.
                foreach (FnPElementMetadata ele in _uiMetadata.Elements)
                {
                    var result = GetDisplayNameOfUd(ele, e.ID);

                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        return result;
                    }
                }
            }
            return e?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// Depth-first search below e for the element whose DID equals oId, joining names from
        /// _originalDidValuePair with " - " along the way; example: root "Door", child "Speed"
        /// gives "Door - Speed". Returns null when oId is not in this subtree.
        /// </summary>
        private string GetDisplayNameOfUd(FnPElementMetadata e, string oId, string parentDisplayName = "", IReadOnlyDictionary<string, string> didMapping = null)
        {
            // A DID with no saved optional parameter gets a null name, so the path leaves that
            // level out or ends in a bare " - ".
            _ = _originalDidValuePair.TryGetValue(e.DID, out string alternateDisplayName);

            // Example: parent path "Door" and own name "Speed" give "Door - Speed"; a blank parent
            // gives just "Speed".
            var newDisplayName = string.IsNullOrWhiteSpace(parentDisplayName) ? alternateDisplayName : parentDisplayName + " - " + alternateDisplayName;

            // The match is checked before the children, so a DID found at two depths resolves to
            // the shallower one on the first branch.
            if (e.DID == oId)
            {
                return newDisplayName;
            }

            if (e.ChildElements != null)
            {
                foreach (var child in e.ChildElements)
                {
                    // The first child subtree that yields a non-blank path wins; later siblings
                    // are not searched.
                    var displayName = GetDisplayNameOfUd(child, oId, newDisplayName, _originalDidValuePair);
                    if (!string.IsNullOrWhiteSpace(displayName))
                    {
                        return displayName;
                    }
                }
            }
            // Null means no match in this subtree, and the caller moves on to the next sibling or
            // top-level element.
            return null;
        }

        /// <summary>
        /// MultiLevelSecurityAccess method to perform the security access
        /// </summary>
        /// <returns></returns>
        private FlashServiceErrorCodes MultiLevelSecurityAccess()
        {
            // Blocks on the async validator's result; PrepareForRestoring runs this on a worker
            // task so the blocking stays off its own flow.
            return MultiLevelSecurityAccessValidator.ValidateMLSAccess(_dataService as TELMERIODataService, _ecuFlashConnectionConfig).Result;
        }

        #endregion Private Methods
    }
}
