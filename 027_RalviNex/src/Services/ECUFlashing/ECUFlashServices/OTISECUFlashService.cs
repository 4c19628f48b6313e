/*
 * Prepares and runs a controller flash by building a chain of state objects and handing the first
 * one to a finite state machine. PrepareForFlashing must run first: it stores the connection
 * config, rebuilds the state list through BuildFlashingStates, and wraps the entry state in the
 * machine. Reflash then loads the file with a fresh TELMERIO reader and runs that machine on a
 * worker task. When the run location is OEM, the chain gains a parameter save step before secure
 * logon and a restore step after checking. IsOptionalSaveAndRestoreSupported compares an
 * identifier read from a calibration file with one the caller passes in.
 */
using Applications.Core;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
using MetadataServices.Metadata;
using RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ECUFlashStateActionData = BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates.ECUFlashStateActionData;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Flash service for one controller family. It picks the TELMERIO flash file reader and data
    /// service, and builds a factory-only save and restore path around the common erase, install
    /// and verify steps.
    /// </summary>
    public class OTISECUFlashService : AcceleraECUFlashService
    {
        #region Private members

        /// <summary>
        /// Class label written into every log line this class produces.
        /// </summary>
        protected string _className = nameof(OTISECUFlashService);

        /// <summary>
        /// Built from the working directory and passed only to the finish state.
        /// </summary>
        private readonly IApplicationMetadataService _applicationMetadataService;

        /// <summary>
        /// Read only by IsOptionalSaveAndRestoreSupported, to fill calibration metadata from a
        /// calibration file.
        /// </summary>
        private readonly ICalFileDecrypter _speedCalibrationFileDecrypter;
        #endregion
        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OTISECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup) : base(ecuFlashServiceContext)
        {
            // Reads its metadata from the same working directory that the system metadata service
            // below is given.
            _applicationMetadataService = new ApplicationMetadataService(ecuFlashServiceContext.WorkingDirectoryPath);
            // Replaces the data service set by the base constructor, so every state built later
            // talks to the device through this TELMERIO service.
            _dataService = new TELMERIODataService(_commService, _commService.MetadataService, unitGroup, new AcceleraSystemMetadataService(ecuFlashServiceContext.WorkingDirectoryPath, ecuFlashServiceContext.CommService.MetadataService));
            _speedCalibrationFileDecrypter = new SpeedCalibrationFileDecrypter();
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Returns either success with the step list, or failure with a null step list and an error
        /// code. The error code tells a state-building failure apart from any other exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            var methodName = nameof(PrepareForFlashing);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var parameters = new List<Argument>
                {
                    new Argument{Name = nameof(ecuFlashConnectionConfig), Value = ecuFlashConnectionConfig,Type = nameof(ECUFlashConnectionConfig)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_START, _className, methodName, parameters));
            }

            IFlashingPreparationResult result;
            try
            {
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
                // Without this clear, a second prepare call would append a new chain after the old
                // states, and index 0 would still be the old entry state.
                _ecuFlashStates.Clear();
                if (BuildFlashingStates())
                {
                    // Index 0 is the entry state, because BuildFlashingStates adds states in run
                    // order starting from initialization.
                    _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
                    result = new FlashingPreparationResult(new ECUFlashServiceResult(true), GetFlashingSteps());
                }
                else
                {
                    // BuildFlashingStates returns false only when an exception was thrown while
                    // the chain was built, so this path reports a configuration error.
                    result = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.DEVICE_CONFIGURATION_ERROR, _commService.MetadataService.TranslationMetadata), null);
                }
            }
            catch
            {
                // Catches exceptions outside the state building, such as from creating the machine
                // or listing the steps.
                result = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.UNEXPECTED_ERROR, _commService.MetadataService.TranslationMetadata), null);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_END, _className, methodName, returnValue: new ReturnValue { Type = nameof(IFlashingPreparationResult), Value = result }));
            return result;
        }

        /// <summary>
        /// Depends on the machine built by PrepareForFlashing; this method only loads the file and
        /// runs that machine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> Reflash(string flashFilePath = "")
        {
            var methodName = nameof(Reflash);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var parameters = new List<Argument>
                {
                    new Argument{Name = nameof(flashFilePath), Value = flashFilePath,Type = Constants.TYPE_STRING},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_START, _className, methodName, parameters));
            }

            IActionData result = null;
            // A failed load skips the machine entirely and returns only an INVALID_FLASH_FILE
            // status.
            if (LoadFlashFile(flashFilePath))
            {
                // RunStateMachine blocks until the machine ends, so it runs on a worker task and
                // the awaiting caller's thread is not held.
                result = await Task.Factory.StartNew(() => RunStateMachine());
            }
            else
            {
                result = new ECUFlashStateActionData() { Status = FlashServiceErrorCodes.INVALID_FLASH_FILE };
            }
            // Raised on both the run path and the invalid-file path, after the result is known.
            FireReflashCompletedEvent();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_END, _className, methodName, returnValue: new ReturnValue { Type = nameof(IActionData), Value = result }));
            return result;
        }
        #endregion
        #region Protected Functions

        /// <summary>
        /// Overrides the loader only to swap in the reader; forceStart and the path go to the base
        /// loader unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            var methodName = nameof(LoadFlashFile);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var parameters = new List<Argument>
                {
                    new Argument{Name = nameof(flashFilePath), Value = flashFilePath,Type = Constants.TYPE_STRING},
                    new Argument{Name = nameof(forceStart), Value = forceStart,Type = Constants.TYPE_BOOL}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_START, _className, methodName, parameters));
            }
            // A new TELMERIO reader is set before every load, so the base loader never parses with
            // a reader left from an earlier file type.
            _flashFileReader = new AcceleraFlashFileReaderProvider().GetTELMERIOFlashFileFileReader();
            bool result = base.LoadFlashFile(flashFilePath, forceStart);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_END, _className, methodName, returnValue: new ReturnValue { Type = Constants.TYPE_BOOL, Value = result }));
            return result;
        }

        /// <summary>
        /// Each state takes a list of states it can move on to: the next step first, then state_0,
        /// the finish state. The states themselves choose which one to take. States are built from
        /// last to first because each constructor needs its successors to exist already. Returns
        /// true once a whole chain is in _ecuFlashStates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool BuildFlashingStates()
        {
            var methodName = nameof(BuildFlashingStates);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_START, _className, methodName));
            try
            {
                // The finish state comes first because every other state names it as a successor.
                // Its successor list is null because it ends the chain.
                var state_0 = new ECUFlashFinishState(_controller, _commService, _dataService, _applicationMetadataService, ProgressType.TARGETED, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__INSTALL_FINISHED, TargetMetadataType.PageMessage), null);

                // A null connection config throws here and ends in the catch below. For a config
                // that is not an OTISECUFlashConnectionConfig, the as casts in the branches pass
                // null to the states.
                if (_ecuFlashConnectionConfig.CurrentRunLocation == RunLocation.OEM)
                {
                    // OEM run order is initialization, parameters save, secure logon, erase,
                    // install, checking, parameters restore, finish. The restore step is reachable
                    // only from checking.
                    var state_1 = new ECUFlashParametersRestoreState(_dataService, _ecuFlashConnectionConfig as OTISECUFlashConnectionConfig, _commService.MetadataService, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__RESTORING_SETTINGS, TargetMetadataType.PageMessage), new List<IState> { state_0 });
                    var state_2 = new ECUFlashCheckingState(_commService, _dataService, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__VERIFYING, TargetMetadataType.PageMessage), new List<IState> { state_1, state_0 });
                    var state_3 = new ECUFlashInstallState(_dataService, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__INSTALLING_CAL, TargetMetadataType.PageMessage), new List<IState> { state_2, state_0 });
                    var state_4 = new ECUFlashEraseMemoryState(_dataService, ProgressType.TARGETED, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__ERASING_MEMORY, TargetMetadataType.PageMessage), new List<IState> { state_3, state_0 });
                    var state_5 = new ECUFlashSecureLogonState(_dataService, _ecuFlashConnectionConfig as OTISECUFlashConnectionConfig, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__PARAM_SAVE, TargetMetadataType.PageMessage), new List<IState> { state_4, state_0 });
                    // The optional save-and-restore flag from the connection config decides
                    // nothing here; it is handed to the save state as is.
                    var state_6 = new ECUFlashParametersSaveState(_dataService, _commService.MetadataService, _ecuFlashConnectionConfig.SaveAndRestoreOptionalParameters, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__CLEAR_SAVE, TargetMetadataType.PageMessage), new List<IState> { state_5, state_0 });
                    var state_7 = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig as OTISECUFlashConnectionConfig, ProgressType.TARGETED, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__PREPARING, TargetMetadataType.PageMessage), new List<IState> { state_6, state_0 });
                    // States are added in run order, so PrepareForFlashing can take index 0 as the
                    // entry state.
                    _ecuFlashStates.Add(state_7);
                    _ecuFlashStates.Add(state_6);
                    _ecuFlashStates.Add(state_5);
                    _ecuFlashStates.Add(state_4);
                    _ecuFlashStates.Add(state_3);
                    _ecuFlashStates.Add(state_2);
                    _ecuFlashStates.Add(state_1);
                    _ecuFlashStates.Add(state_0);
                }
                else
                {
                    // Order for other locations is initialization, secure logon, erase, install,
                    // checking, finish. There is no save or restore step, so checking moves
                    // straight to finish.
                    var state_1 = new ECUFlashCheckingState(_commService, _dataService, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__VERIFYING, TargetMetadataType.PageMessage), new List<IState> { state_0 });
                    var state_2 = new ECUFlashInstallState(_dataService, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__INSTALLING_CAL, TargetMetadataType.PageMessage), new List<IState> { state_1, state_0 });
                    var state_3 = new ECUFlashEraseMemoryState(_dataService, ProgressType.TARGETED, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__ERASING_MEMORY, TargetMetadataType.PageMessage), new List<IState> { state_2, state_0 });
                    var state_4 = new ECUFlashSecureLogonState(_dataService, _ecuFlashConnectionConfig as OTISECUFlashConnectionConfig, ProgressType.GENERAL, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__PARAM_SAVE, TargetMetadataType.PageMessage), new List<IState> { state_3, state_0 });
                    var state_5 = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig as OTISECUFlashConnectionConfig, ProgressType.TARGETED, _commService.MetadataService.TranslationMetadata.Get(TranslationCodes.MSGID_WIZ_PAGE_MSG__PREPARING, TargetMetadataType.PageMessage), new List<IState> { state_4, state_0 });
                    _ecuFlashStates.Add(state_5);
                    _ecuFlashStates.Add(state_4);
                    _ecuFlashStates.Add(state_3);
                    _ecuFlashStates.Add(state_2);
                    _ecuFlashStates.Add(state_1);
                    _ecuFlashStates.Add(state_0);
                }

                // Reached only after every state of the chosen branch has been added.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_END, _className, methodName, returnValue: new ReturnValue { Type = Constants.TYPE_BOOL, Value = true }));
                return true;
            }
            catch
            {
                // All adds come after the constructors, so if a constructor throws, no state of
                // this build is in the list. The caller then turns false into a configuration
                // error.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.PRIMARY_EXCEPTION_MSG, _className, methodName, returnValue: new ReturnValue { Type = Constants.TYPE_BOOL, Value = false }));

                return false;
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: the file decrypts, the dictionary is non-null,
        /// it holds the identifier key with a non-empty value, and the file's identifier is
        /// non-empty and equal to it under ordinal string comparison. For example, "A1" in both
        /// gives true; a null dictionary or a missing key gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsOptionalSaveAndRestoreSupported(string calFilePath, Dictionary<string, string> compatibilityCheckParameters = null)
        {
            var methodName = nameof(IsOptionalSaveAndRestoreSupported);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var parameters = new List<Argument>
                {
                    new Argument{Name = nameof(calFilePath), Value = calFilePath,Type = Constants.TYPE_STRING},
                    new Argument{Name = nameof(compatibilityCheckParameters), Value = compatibilityCheckParameters,Type = Constants.TYPE_DICTIONARY_STRING_T}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_START, _className, methodName, parameters));
            }
            bool result = false;

            // A ref argument must be a variable of exactly the parameter's type, so the new object
            // is held as the interface.
            var calibrationMetadata = (ICalibrationMetadata)new XCalibrationMetadata();

            var success = _speedCalibrationFileDecrypter.PopulateCalibrationMetadata(calFilePath, ref calibrationMetadata);
            // The identifier is read even when populating failed; the success test comes first in
            // the condition below.
            var optionalParameterId = calibrationMetadata.GetMetadata(Constants.CALMETADATA_ECUCRASHOPTIONALPARAMETER);
            // Checking for null before TryGetValue lets the default null dictionary return false
            // instead of throwing.
            if (success && compatibilityCheckParameters != null && compatibilityCheckParameters.TryGetValue(Constants.COMPATIBILITYCHECKPARAMETER_OPTIONALPARAMETERIDENTIFIER, out var compatibilityOptionalParameterId) && !string.IsNullOrEmpty(compatibilityOptionalParameterId)
                && !string.IsNullOrEmpty(optionalParameterId) && compatibilityOptionalParameterId == optionalParameterId)
            {
                result = true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_END, _className, methodName, returnValue: new ReturnValue { Type = Constants.TYPE_BOOL, Value = result }));
            return result;
        }
        #endregion
        #region Private functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IActionData RunStateMachine()
        {
            // Run is reached through the auto-transition machine type. Result blocks this worker
            // thread until the machine ends, and an exception from Run surfaces wrapped in an
            // AggregateException.
            return ((DiagnosticFrameworkAutoTransitionFSM)_ecuFlashFiniteStateMachine).Run().Result;
        }
        #endregion
    }
}
