/*
 * Specializes the accelera flash service for a module flashed from Intel HEX files. The
 * constructor replaces the base data service with a CYLADORDataService. PrepareForFlashing stores
 * the connection config, builds a chain of five states and starts a state machine at the
 * initialization state. Reflash loads the flash file through the HEX reader, runs that state
 * machine on a worker task, and raises the reflash-completed event whether or not loading worked.
 * Reflash runs the machine that PrepareForFlashing creates, so PrepareForFlashing has to be called
 * first.
 */
namespace SelreBex.Services.ECUFlashing.ECUFlashServices
{
    using EltaNia.Services.ECUFlashing.ECUFlashServices;
    using Applications.Core;
    using BaseServices.Models;
    using BaseServices.Services.ECUFlashing.ECUFlashMetadata;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using Common;
    using Common.Models;
    using DiagnosticFrameworkStateMachine;
    using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
    using MetadataServices.Metadata;
    using SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>Placeholder for accelera module ECU Flash Service Provider</summary>
    public class MPCMECUFlashService : AcceleraECUFlashService
    {
        /// <summary>The feature id the flash report of this module is asked for by.</summary>
        public const string FEATURE_ID = "SNRFailedParametersDialogContext";

        #region Fields

        /// <summary>
        /// Class tag passed to every log message in this class; it is assigned in the constructor
        /// before the first log call.
        /// </summary>
        private string _methodClassName;

        #endregion // Fields

        #region Constructors

        /// <summary>Constructs the CYLADOR ecu flash service for the Flash Page. Initializes parameters that are needed for all diagnostic services.</summary>
        /// <param name="ecuFlashServiceContext">Input argument for commService.</param>
        /// <param name="unitGroup">Input argument for unitGroup.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MPCMECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup)
            : base(ecuFlashServiceContext)
        {
            // Set before any logging because each enter and exit message below reads this field.
            _methodClassName = $"{nameof(MPCMECUFlashService)}";
            var methodName = $"{nameof(MPCMECUFlashService)}";

            // The guard skips building the argument list when trace output is off; the exit
            // message at the end of the constructor is written without such a check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                // Records each piece of the flash context the service depends on, plus the unit
                // group, so a trace shows what the service was built with.
                var logArgumentList = new List<Argument>
                {
                    new Argument()
                    {
                        Name = $"{nameof(ecuFlashServiceContext.VehicleSystem)}",
                        Value = ecuFlashServiceContext.VehicleSystem,
                        Type = $"{nameof(ecuFlashServiceContext.VehicleSystem)}"
                    },
                    new Argument()
                    {
                        Name = $"{nameof(ecuFlashServiceContext.VehicleSystem.Controller)}",
                        Value = ecuFlashServiceContext.VehicleSystem.Controller,
                        Type = $"{nameof(ecuFlashServiceContext.VehicleSystem.Controller)}"
                    },
                    new Argument()
                    {
                        Name = $"{nameof(ecuFlashServiceContext.CommService)}",
                        Value = ecuFlashServiceContext.CommService,
                        Type = $"{nameof(ecuFlashServiceContext.CommService)}"
                    },
                    new Argument()
                    {
                        Name = $"ecuFlashServiceContext.WorkingDirectoryPath",
                        Value = ecuFlashServiceContext.WorkingDirectoryPath,
                        Type = $"{nameof(System.String)}"
                    },
                    new Argument()
                    {
                        Name = $"ecuFlashServiceContext.FactoryProvider",
                        Value = ecuFlashServiceContext.FactoryProvider,
                        Type = $"{nameof(ecuFlashServiceContext.FactoryProvider)}"
                    },
                    new Argument()
                    {
                        Name = $"unitGroup",
                        Value = unitGroup,
                        Type = $"{nameof(UnitGroup)}"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Method Enter", _methodClassName, methodName, logArgumentList));
            }

            // this overrides the datarecord flash file data service class with the CYLADOR implementation of it
            _dataService = new CYLADORDataService(ecuFlashServiceContext.CommService, ecuFlashServiceContext.CommService.MetadataService, unitGroup);

            // Written after the data service is replaced, so the exit entry marks a fully
            // constructed service.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exited method Exit", _methodClassName, methodName, null));
        }

        #endregion // Constructors

        #region Methods

        /// <summary>Prepares the ECU for the flashing process.</summary>
        /// <param name="ecuFlashConnectionConfig">Connection configuration.</param>
        /// <returns>A result object detailing steps required for the flashing operation.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            // Used only as the method label in this method's log entries.
            var methodName = $"{nameof(MPCMECUFlashService)} {nameof(PrepareForFlashing)}";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var loggingArguments = new List<Argument>();
                loggingArguments.Add(new Argument() { Name = nameof(ecuFlashConnectionConfig), Value = ecuFlashConnectionConfig, Type = "ECUFlashConnectionConfig" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Method Enter", _methodClassName, methodName, loggingArguments));
            }

            IFlashingPreparationResult flashingPreparationResult;

            try
            {
                // Must be stored before BuildFlashingStates runs, because the initialization state
                // is constructed with _ecuFlashConnectionConfig.
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;

                // BuildFlashingStates reports failure by returning false rather than throwing, so
                // that case is handled by the else branch. The catch below handles exceptions from
                // creating the state machine or from GetFlashingSteps.
                if (BuildFlashingStates())
                {
                    // Index 0 is the initialization state because BuildFlashingStates appends it
                    // first; the machine starts there and follows each state's successor list.
                    _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);

                    // On success the result carries the no-error code and the list of flashing
                    // steps; both failure results carry translation metadata and no steps.
                    flashingPreparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(true, FlashServiceErrorCodes.NoneFlashingServiceErrorCode, null), GetFlashingSteps());
                }
                else
                {
                    // The build-states error code marks a build that returned false; the general
                    // code in the catch marks an exception thrown elsewhere during preparation.
                    flashingPreparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.BuildStatesFlashingPreparationErrorCode, _commService.MetadataService.TranslationMetadata), null);
                }
            }
            catch
            {
                flashingPreparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.GeneralBuildStatesFlashingErrorCode, _commService.MetadataService.TranslationMetadata), null);
                // Logged at Error level, unlike the trace entries, so the failure shows even when
                // trace logging is off.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Build States Flashing exception", _methodClassName, methodName, null, new ReturnValue() { Value = flashingPreparationResult, Type = $"{nameof(IFlashingPreparationResult)}" }));
            }

            // Written on every path, including after the catch, so the returned result is always
            // logged.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exited method Exit", _methodClassName, methodName, null, new ReturnValue() { Value = flashingPreparationResult, Type = $"{nameof(IFlashingPreparationResult)}" }));

            return flashingPreparationResult;
        }

        /// <summary>Reflashes the Controller using the service's .HEX flash file.</summary>
        /// <param name="flashFilePath">Optional .HEX flash file full path.</param>
        /// <returns>An action data detailing the result of the reflash 
        /// operation.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async override Task<IActionData> Reflash(string flashFilePath = "")
        {
            var methodName = $"{nameof(MPCMECUFlashService)} {nameof(PrepareForFlashing)}";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var loggingArguments = new List<Argument>();
                loggingArguments.Add(new Argument() { Name = $"{nameof(flashFilePath)}", Value = flashFilePath, Type = $"{nameof(System.String)}" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Method Enter", _methodClassName, methodName, loggingArguments));
            }

            // Overwritten on both branches; the null value is never returned.
            IActionData reflashResultActionData = null;

            // The override selects the Intel HEX reader and then defers to the base loader; Run is
            // started only if loading succeeds.
            if (LoadFlashFile(flashFilePath))
            {
                // Run yields a task whose Result is read inside StartNew, so only the worker
                // thread blocks while the caller awaits. If Run faults, the error comes out of
                // .Result as an AggregateException and is rethrown at the await.
                reflashResultActionData = await Task.Factory.StartNew(() => ((DiagnosticFrameworkAutoTransitionFSM)_ecuFlashFiniteStateMachine).Run()
                                                                                .Result);
            }
            else
            {
                // On a load failure the state machine is not run, and the result only sets the
                // load-file error code as its status.
                reflashResultActionData = new ECUFlashStateActionData()
                { Status = FlashServiceErrorCodes.LoadFileStateFlashingErrorCode };
            }

            // Raised after both branches, so listeners get the event for a failed load as well as
            // for a completed run.
            FireReflashCompletedEvent();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exited method Exit", _methodClassName, methodName, null, new ReturnValue() { Value = reflashResultActionData, Type = $"{nameof(IActionData)}" }));

            return reflashResultActionData;
        }

        /// <summary>Loads a controller .hex flash file.</summary>
        /// <param name="flashFilePath">Optional parameter for the .hex flash file to load.</param>
        /// <param name="forceStart">Optional parameter to bypass starting the actual load
        /// .hex flash file.</param>
        /// <returns><c>true</c> if the load .hex flash file was successful.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            // Used only as the method label in this method's log entries.
            var methodName = $"{nameof(MPCMECUFlashService)} {nameof(PrepareForFlashing)}";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var loggingArguments = new List<Argument>();
                loggingArguments.Add(new Argument() { Name = $"{nameof(flashFilePath)}", Value = flashFilePath, Type = $"{nameof(System.String)}" });
                loggingArguments.Add(new Argument() { Name = $"{nameof(forceStart)}", Value = forceStart, Type = $"{nameof(System.Boolean)}" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Method Enter", _methodClassName, methodName, loggingArguments));
            }

            //the accelera flash file reader loads HLF flash METADATA
            //pcm/ppcm use HEX flash files so we select the Intel HEX file reader here
            _flashFileReader = new FlashFileReaderProvider().GetIntelHexFileReader();

            // The base loader reads the file with whatever _flashFileReader holds. For this reason
            // the HEX reader is assigned before this call, and the base loader would otherwise
            // read the file with the reader set earlier.
            var returnValue = base.LoadFlashFile(flashFilePath, forceStart);

            // The exit entry records the base loader's boolean, which Reflash uses to decide
            // whether to run the state machine.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exited method Exit", _methodClassName, methodName, null, new ReturnValue() { Value = returnValue, Type = $"{nameof(System.Boolean)}" }));

            return returnValue;
        }

        /// <summary>Builds flashing states.</summary>
        /// <returns><c>true</c> if all ECU commands were successfully performed.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool BuildFlashingStates()
        {
            // Used only as the method label in this method's log entries.
            var methodName = $"{nameof(MPCMECUFlashService)} {nameof(BuildFlashingStates)}";

            // Logged without a CanLogMsg guard because there are no arguments to build.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Method Enter", _methodClassName, methodName, null));

            // Each state receives its successors when it is created. For that reason the states
            // are built from last to first: finish has no successors, and every earlier state
            // lists its next step plus the finish state.
            try
            {
                // build flashing state array
                IState ecuFlashFinishState = new ECUFlashFinishState(_commService, _dataService, ProgressType.SingleTime,
                                                                     _commService.MetadataService.TranslationMetadata.Get(ECUFlashMetadataHelper.FLASH_FINISH_STATE_METADATA_ID, TargetMetadataType.View),
                                                                     null);

                // Checking leads only to finish. The StandardTime progress type is used for the
                // three middle states, and SingleTime for initialization and finish.
                IState ecuFlashCheckingState = new ECUFlashCheckingState(_dataService, ProgressType.StandardTime,
                                                                         _commService.MetadataService.TranslationMetadata.Get(ECUFlashMetadataHelper.FLASH_CHECKING_STATE_MSG_ID, TargetMetadataType.View),
                                                                         new List<IState>() { ecuFlashFinishState });

                // Install can go on to checking or jump straight to finish.
                IState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.StandardTime,
                                                                       _commService.MetadataService.TranslationMetadata.Get(ECUFlashMetadataHelper.FLASH_INSTALLING_STATE_MSG_ID, TargetMetadataType.View),
                                                                       new List<IState>() { ecuFlashCheckingState, ecuFlashFinishState });

                // Secure logon can go on to install or jump straight to finish.
                IState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.StandardTime,
                                                                               _commService.MetadataService.TranslationMetadata.Get(ECUFlashMetadataHelper.FLASH_LOGON_STATE_MSG_ID, TargetMetadataType.View),
                                                                               new List<IState>() { ecuFlashInstallState, ecuFlashFinishState });

                // Besides the data service, the initialization state takes the comm service and
                // the stored connection config. This is why PrepareForFlashing assigns the config
                // before calling this method.
                IState ecuFlashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.SingleTime,
                                                                                     _commService.MetadataService.TranslationMetadata.Get(ECUFlashMetadataHelper.FLASH_INITIALIZATION_STATE_MSG_ID, TargetMetadataType.View),
                                                                                     new List<IState>() { ecuFlashSecureLogonState, ecuFlashFinishState });

                // The states are appended in run order, so initialization is index 0. No state is
                // added until all five have been constructed, so a constructor or translation
                // lookup that throws leaves the list unchanged.
                _ecuFlashStates.Add(ecuFlashInitializationState);
                _ecuFlashStates.Add(ecuFlashSecureLogonState);
                _ecuFlashStates.Add(ecuFlashInstallState);
                _ecuFlashStates.Add(ecuFlashCheckingState);
                _ecuFlashStates.Add(ecuFlashFinishState);

                // Reached only after all five states are in the list; PrepareForFlashing then
                // builds the machine from index 0.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exited method Exit", _methodClassName, methodName, null, new ReturnValue() { Value = true, Type = $"{nameof(System.Boolean)}" }));

                return true;
            }
            catch
            {
                // Any exception thrown while fetching translations or constructing states ends
                // here. The failure is logged at Trace level and turned into a false return, which
                // PrepareForFlashing reports with the build-states error code.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exited method Exit with Build Flashing States Error", _methodClassName, methodName, null, new ReturnValue() { Value = false, Type = $"{nameof(System.Boolean)}" }));

                return false;
            }
        }

        #endregion //Methods
    }
}
