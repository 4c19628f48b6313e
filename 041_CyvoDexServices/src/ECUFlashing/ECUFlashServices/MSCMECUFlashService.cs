/*
 * Runs the MSCM reflash through a Raptor reflash service that is driven by a five-state finite
 * state machine. The constructor replaces the data service with an MSCMDataService built from the
 * comm service, its metadata service and the unit group. PrepareForFlashing creates the Raptor
 * service and calls BuildFlashingStates to chain the states from initialization to finish, then
 * starts the state machine at the first state. Reflash relies on that preparation: it loads the
 * flash file with the RPG reader that LoadFlashFile selects, runs the state machine on a worker
 * task and raises the completion event. PrepareForFlashing and BuildFlashingStates turn exceptions
 * into failure results instead of throwing.
 */
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineActions;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using CyvoDex.Services.Comms;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices;
using System;
using System.Collections.Generic;
using System.Linq;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using System.Threading.Tasks;
using MetadataServices.Metadata;
using BaseServices.Services.ECUFlashing.ECUFlashServices.BinCreationProcess.FlashFileReaders.FlashFileReaderActions;
using Applications.Core;
using EltaNia.Services.ECUFlashing.ECUFlashServices;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// A service to handle ECU flashing process
    /// </summary>
    public partial class MSCMECUFlashService : ZenvivanECUFlashService
    {
        /// <summary>
        /// Source name written into the log messages
        /// </summary>
        private string _logSource;

        /// <summary>
        /// Raptor reflash service to support functionality for MSCM reflash
        /// </summary>
        private IRaptorReflashService _raptorReflashService = null;

        #region Constructor
        /// <summary>
        /// Constructor of <see cref="MSCMECUFlashService"/>
        /// </summary>
        /// <param name="ecuFlashServiceContext"></param>
        /// <param name="unitGroup"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MSCMECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup) : base(ecuFlashServiceContext)
        {
            // The method name constant also serves as the log source for the whole class.
            const string ctorMethodName = "Constructor";
            // None of the methods below reassign _logSource, so their messages carry this same
            // source value.
            _logSource = ctorMethodName;
            // The argument list is built only when trace logging is enabled, so the property reads
            // and list allocation are skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument(){Name = "_vehicleSystem", Value = ecuFlashServiceContext.VehicleSystem, Type = "IVehicleSystem"},
                    new Argument(){Name = "_controller", Value = ecuFlashServiceContext.VehicleSystem.Controller, Type = "IController"},
                    new Argument(){Name = "_commService", Value = ecuFlashServiceContext.CommService, Type = "ICommService"},
                    new Argument(){Name = "_workingDirPath", Value = ecuFlashServiceContext.WorkingDirectoryPath, Type = "string"},
                    new Argument(){Name = "_factoryProvider", Value = ecuFlashServiceContext.FactoryProvider, Type = "IFactoryProvider"},
                    new Argument(){Name = "unitGroup", Value = unitGroup, Type = "UnitGroup"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, ctorMethodName, args, null, null), LogLevel.Trace);
            }

            //MSCM service with its own data service
            _dataService = new MSCMDataService(_commService, _commService.MetadataService, unitGroup);
            // The exit message is written without the CanLogMsg check; the level is passed to
            // WriteLine together with the message.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90798), _logSource, ctorMethodName, null, null, null), LogLevel.Trace);
        }
        #endregion

        #region PrepareForFlashing
        /// <summary>
        /// Prepares for flashing: creates the Raptor reflash service, builds the flashing states
        /// (ECUFlashInitializationState --> ECUFlashEraseMemoryState --> ECUSoftBootState --> ECUFlashInstallState --> ECUFlashFinishState)
        /// and creates the flashing finite state machine starting with the first state.
        /// </summary>
        /// <param name="ecuFlashConnectionConfig"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            const string methodName = "PrepareForFlashing";
            // The result is assigned on each of the three exit paths (success, state-building
            // failure and exception), and each path logs it before returning.
            IFlashingPreparationResult result;

            // As in the constructor, the argument list is built only when trace logging is on.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>();
                {
                    args.Add(new Argument() { Name = "ecuFlashConnectionConfig", Value = ecuFlashConnectionConfig, Type = "ECUFlashConnectionConfig" });
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, methodName, args, null, null), LogLevel.Trace);
            }

            try
            {
                // The config is stored before the Raptor service is created, and it stays stored
                // even if preparation fails later.
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;

                // Over an adapter the flashing system's comm service is an MSCMRawCANCommService.
                // Over the simulator the cast gives null: the Raptor service cannot start and the
                // first step fails.
                _raptorReflashService = new RaptorReflashService(_controller, _dataService, (this._commService as MSCMRawCANCommService), _workingDirPath);

                // BuildFlashingStates catches its own exceptions and returns false, so any failure
                // while building the states shows up here as MethodFlowError, not as GeneralError.
                if (BuildFlashingStates())
                {
                    // Index 0 holds the initialization state because BuildFlashingStates adds it
                    // first. The machine starts there and moves along the successor lists given to
                    // each state.
                    _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
                    // On success the result pairs a true/None service result with the step list
                    // that GetFlashingSteps returns.
                    result = new FlashingPreparationResult(
                                            new ECUFlashServiceResult(true, FlashServiceErrorCodes.None),
                                            GetFlashingSteps());
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90938), _logSource, methodName, null, new ReturnValue() { Value = result, Type = "IFlashingPreparationResult" }, null), LogLevel.Trace);
                    return result;
                }
                
                // Reached when the states could not be built. No step list is returned, and the
                // error is MethodFlowError with translation metadata.
                result = new FlashingPreparationResult(
                                        new ECUFlashServiceResult(false, FlashServiceErrorCodes.MethodFlowError, _commService.MetadataService.TranslationMetadata),
                                        null);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90622), _logSource, methodName, null, new ReturnValue() { Value = result, Type = "IFlashingPreparationResult" }, null), LogLevel.Trace);

                return result;

            }
            catch
            {
                // Exceptions thrown while creating the Raptor service, the state machine or the
                // step list end up here and are reported as GeneralError.
                result = new FlashingPreparationResult(
                                        new ECUFlashServiceResult(false, FlashServiceErrorCodes.GeneralError, _commService.MetadataService.TranslationMetadata),
                                        null);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MTIDNTEVPWA(90694), _logSource, methodName, null, new ReturnValue() { Value = result, Type = "IFlashingPreparationResult" }, null), LogLevel.Error);

                return result;
            }
        }
        #endregion

        #region BuildFlashingStates
        /// <summary>
        /// Build a list of finite state for the need of flashing process finite state machine
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool BuildFlashingStates()
        {
            const string methodName = "BuildFlashingStates";
            // The entry message has no argument list because this method takes no parameters.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, methodName, null, null, null), LogLevel.Trace);

            #region Create flashing states
            try
            {
                // Every state needs the Raptor service. The states are built from last to first
                // because each constructor takes a list of successor states that must already
                // exist. The finish state gets no successors, so the machine ends there. The
                // install state above reports ProgressType.None and can only go to finish.
                if (_raptorReflashService != null)
                {
                    #region 6. Final flashing state
                    // Create flashingFinishState 
                    //The last State
                    var flashingFinishState = new ECUFlashFinishState(
                                                    _commService,
                                                    _raptorReflashService,
                                                    _dataService,
                                                    ProgressType.Determinate,
                                                    _commService.MetadataService.TranslationMetadata.Get("ECU_FLASH_FINILIZE_FLASHING", TargetMetadataType.PROGRAMMING_MESSAGE),
                                                    null);
                    #endregion

                    #region 5. 3rd command flashing state
                    // create flashingState
                    var flashingInstallState = new ECUFlashInstallState(_raptorReflashService,
                                                                    _dataService,
                                                                    ProgressType.None,
                                                                    _commService.MetadataService.TranslationMetadata.Get("ECU_FLASH_INSTALLING", TargetMetadataType.PROGRAMMING_MESSAGE),
                                                                    new List<IState>() { flashingFinishState });
                    #endregion

                    #region 4. 2nd command flashing state
                    // After a soft boot the machine goes either to install or straight to finish.
                    // Every non-final state lists the finish state as an alternative, so any step
                    // can end the run through it.
                    var flashingSoftBootState = new ECUSoftBootState(
                                                                _raptorReflashService,
                                                                _dataService,
                                                                ProgressType.Determinate,
                                                                _commService.MetadataService.TranslationMetadata.Get("ECU_FLASH_SOFTBALTING", TargetMetadataType.PROGRAMMING_MESSAGE),
                                                                new List<IState>() { flashingInstallState, flashingFinishState });
                    #endregion

                    #region 3. erase memory state
                    // The erase state leads to a soft boot or, as the alternative, to finish.
                    var flashingEraseMemoryState = new ECUFlashEraseMemoryState(
                                                                    _raptorReflashService,
                                                                    _dataService,
                                                                    ProgressType.Determinate,
                                                                    _commService.MetadataService.TranslationMetadata.Get("ECU_FLASH_ERASING", TargetMetadataType.PROGRAMMING_MESSAGE),
                                                                        new List<IState>()
                                                                        {
                                                                            flashingSoftBootState,
                                                                            flashingFinishState
                                                                        });
                    #endregion

                    #region 2. flashing preparation state

                    // The initialization state is the only one given the controller. It leads to
                    // erase or to finish.
                    var flashingInitializationState = new ECUFlashInitializationState(_raptorReflashService,
                                                                        _dataService,
                                                                        _controller,
                                                                        ProgressType.Determinate,
                                                                        _commService.MetadataService.TranslationMetadata.Get("ECU_FLASH_PREPARING", TargetMetadataType.PROGRAMMING_MESSAGE),
                                                                        new List<IState>()
                                                                            {
                                                                                flashingEraseMemoryState,
                                                                                flashingFinishState,
                                                                            });

                    #endregion

                    #region Add the built States into states list
                    // The states are added only after all five have been built, so an exception in
                    // any constructor leaves the list untouched. The add order fixes the indexes,
                    // and PrepareForFlashing starts the machine from index 0. The list is appended
                    // to, not cleared, here.
                    _ecuFlashStates.Add(flashingInitializationState);
                    _ecuFlashStates.Add(flashingEraseMemoryState);
                    _ecuFlashStates.Add(flashingSoftBootState);
                    _ecuFlashStates.Add(flashingInstallState);
                    _ecuFlashStates.Add(flashingFinishState);
                    #endregion

                    // Success is logged with a Boolean return value before returning true.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(91034), _logSource, methodName, null, new ReturnValue() { Value = true, Type = "Boolean" }, null), LogLevel.Trace);
                    return true;
                }
                else
                {
                    // With no Raptor service, no state is created and the list stays as it was.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90978), _logSource, methodName, null, new ReturnValue() { Value = false, Type = "Boolean" }, null), LogLevel.Trace);
                    return false;
                }

            }
            catch
            {
                // Exceptions from the translation lookups or the state constructors end here, and
                // the method reports false.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MTIDNTEVPWA(91084), _logSource, methodName, null, new ReturnValue() { Value = false, Type = "Boolean" }, null), LogLevel.Error);
                return false;
            }
            #endregion
        }
        #endregion

        #region Reflash
        /// <summary>
        /// Loads the flash file and runs the flashing finite state machine in the background
        /// </summary>
        /// <param name="flashFilePath">flash file target path</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override async Task<IActionData> Reflash(string flashFilePath = "")
        {
            // The flash file path defaults to an empty string and is passed on unchanged to
            // LoadFlashFile.
            const string methodName = "Reflash";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument() { Name = "flashFilePath", Value = flashFilePath, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, methodName, argList, null, null), LogLevel.Trace);
            }
            
            // The result comes either from the state machine run or from the failure object below.
            // Both paths go on to the completion event.
            IActionData actionData = null;
            // The override picks the RPG flash file reader and then lets the base class load the
            // file. If loading fails, the state machine is never run.
            if (LoadFlashFile(flashFilePath))
            {
                // StartNew runs the state machine on a pool thread and blocks that thread on
                // Run().Result while this method awaits. An exception from Run comes back through
                // the await, and then the completion event below is not raised.
                actionData = await Task<IActionData>.Factory.StartNew(() =>
                {
                    // This needs PrepareForFlashing to have created _ecuFlashFiniteStateMachine
                    // first.
                    return _ecuFlashFiniteStateMachine.Run().Result;
                });
            }
            else
            {
                // The failure result carries ECUFailure and is returned without any state having
                // run.
                actionData = new BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates.ECUFlashStateActionData() { Status = FlashServiceErrorCodes.ECUFailure };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MTIDNTEVPWA(91116), _logSource, methodName, null, new ReturnValue() { Value = actionData, Type = "IActionData" }, null), LogLevel.Error);
            }

            //tell that Reflash method completed
            FireReflashCompletedEvent();

            // The exit trace records the action data handed back to the caller.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, methodName, null, new ReturnValue() { Value = actionData, Type = "IActionData" }, null), LogLevel.Trace);
            return actionData;
        }
        #endregion

        /// <summary>
        /// Load flashfile from path provided, and convert it to byteArrays.
        /// </summary>
        /// <param name="flashFilePath">Path of flash file</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            // forceStart is passed straight through to the base loader.
            const string methodName = "LoadFlashFile";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>();
                {
                    args.Add(new Argument() { Name = "flashFilePath", Value = flashFilePath, Type = "string" });
                    args.Add(new Argument() { Name = "forceStart", Value = forceStart, Type = "Boolean" });
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, methodName, args, null, null), LogLevel.Trace);
            }

            // A new provider is created on each call, and the reader it returns replaces any
            // reader set by an earlier load.
            var flashFileReaderProvider = new ZenvivanFlashFileReaderProvider();
            _flashFileReader = flashFileReaderProvider.GetRPGFlashFileFileReader();
            // The base class does the actual reading with the reader just assigned. Its Boolean
            // result is logged and returned unchanged.
            var loadFlashFile = base.LoadFlashFile(flashFilePath, forceStart);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MTIDNTEVPWA(90696), _logSource, methodName, null, new ReturnValue() { Value = loadFlashFile, Type = "Boolean" }, null), LogLevel.Trace);
            return loadFlashFile;

        }
    }
}
