/*
 * Prepares and runs a reflash of an ECU through a chain of five states. PrepareForFlashing reads
 * the flash package, builds the states, creates a state machine that starts at the first state,
 * and keeps the package data. Reflash then passes that data to every state through LoadFlashFile,
 * runs the machine on a separate task and raises the completion event. The connection config, the
 * package data, the state list and the state machine are shared fields set during preparation and
 * read during reflash. A successful PrepareForFlashing is needed before Reflash; otherwise Reflash
 * returns FlashFileDoesNotMatchController without running any state.
 */
namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices
{
    using ELFA3Services.Models;
    using ELFA3Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using BaseServices.Models;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
    using BaseServices.Services.ECUFlashing.MemoryModels;
    using BaseServices.Services.ECUFlashing.Readers;
    using Common;
    using Common.Exceptions;
    using Common.Models;
    using System;
    using System.Collections.Generic;
    using Applications.Core;
    using DiagnosticFrameworkStateMachine;
    using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
    using MetadataServices.Metadata;
    using EltaNia.Services.ECUFlashing.ECUFlashServices;
    using System.Threading.Tasks;
    using ECUFlashStateActionData = BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates.ECUFlashStateActionData;

    /// <summary>
    /// ELFA3 V3.1 ECU Flash Service
    /// </summary>
    public class ELFA3_V3_1ECUFlashService : ZenvivanECUFlashService
    {
        /// <summary>
        /// Used as the class label in every entry, exit and error log message this class builds
        /// with BuildLogMsg.
        /// </summary>
        private readonly string className = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 69, 76, 70, 65, 51, 95, 86, 51, 95, 49, 69, 67, 85, 70, 108,
            97, 115, 104, 83, 101, 114, 118, 105, 99, 101 });
        /// <summary>
        /// Non-null only after PrepareForFlashing has read a package and built the states.
        /// CleanUpFlashPackageReader clears it. LoadFlashFile checks it, so a null value makes
        /// Reflash fail.
        /// </summary>
        private IFlashPackageData flashPackageReader;
        /// <summary>
        /// Built from the working directory in the constructor. Only the finish state receives it.
        /// </summary>
        private readonly IApplicationMetadataService _flashingMetadataService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ecuFlashServiceContext">ECU flash service context</param>
        /// <param name="unitGroup">Unit group</param>
        public ELFA3_V3_1ECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup) : base(ecuFlashServiceContext)
        {
            _flashingMetadataService = new MetadataServices.Metadata.ApplicationMetadataService(ecuFlashServiceContext.WorkingDirectoryPath);
            // This data service is passed to every state built in BuildFlashingStates, so all
            // states share one instance for the life of the service.
            _dataService = new ELFA3_V3_1DataService(ecuFlashServiceContext.CommService, ecuFlashServiceContext.CommService.MetadataService, unitGroup);
        }

        /// <summary>
        /// Prepare for Flashing
        /// </summary>
        /// <param name="ecuFlashConnectionConfig">ECU Flash Connection Config</param>
        /// <returns>Flashing preparation result</returns>
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            string methodName = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 80, 114, 101, 112, 97, 114, 101, 70, 111, 114, 70, 108, 97, 115,
                104, 105, 110, 103 });
            // The argument list for the entry message is only built when trace messages can be
            // logged, so nothing is allocated when tracing is off.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 101, 99, 117, 70, 108, 97, 115,
                    104, 67, 111, 110, 110, 101, 99, 116, 105, 111, 110, 67, 111, 110, 102, 105, 103 }), Value = ecuFlashConnectionConfig,
                    Type = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 69, 67, 85, 70, 108, 97, 115, 104, 67, 111, 110, 110, 101, 99, 116,
                        105, 111, 110, 67, 111, 110, 102, 105, 103 }) } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace,
                    Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 110, 116, 114, 121 }),
                    className,
                    methodName,
                    arguments), LogLevel.Trace);
            }
            IFlashingPreparationResult preparationResult = null;
            // Clears any config and package left from an earlier call. A failed or rejected
            // preparation then cannot leave an old package that Reflash would still accept.
            CleanUpFlashPackageReader();
            try
            {
                // Stored before the null check because BuildFlashingStates reads this field to
                // build the initialization state. A null config is stored as null and leads to the
                // error at the else branch.
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
                if (_ecuFlashConnectionConfig != null)
                {
                    // The package reader gets the package's file list and the controller's system
                    // type. A null result means the package does not fit this controller.
                    IFlashPackageData packageReader = new ELFA3_V3_1FlashPackageReader(ecuFlashConnectionConfig.FilesInFlashPackage, _controller.SystemType).ReadPackage();
                    if (packageReader != null)
                    {
                        // States are built only after the package was read. If building fails, the
                        // package is not kept, so Reflash will fail.
                        if (BuildFlashingStates())
                        {
                            // Index 0 is the initialization state because of the order in which
                            // BuildFlashingStates fills the list.
                            _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
                            preparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(true), GetFlashingSteps());
                            // The package is kept only after the machine and the steps exist, so
                            // LoadFlashFile succeeds only for a fully prepared service.
                            flashPackageReader = packageReader;
                        }
                        else
                        {
                            preparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.GeneralError, _commService.MetadataService.TranslationMetadata), null);
                        }
                    }
                    else
                    {
                        // A package that reads as null and a null config both give
                        // FlashFileDoesNotMatchController.
                        preparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.FlashFileDoesNotMatchController, _commService.MetadataService.TranslationMetadata), null);
                    }
                }
                else
                {
                    preparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.FlashFileDoesNotMatchController, _commService.MetadataService.TranslationMetadata), null);
                }
            }
            catch
            {
                // Any exception during reading or building clears the config and package again and
                // reports NotInitialized instead of propagating.
                CleanUpFlashPackageReader();
                preparationResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.NotInitialized, _commService.MetadataService.TranslationMetadata), null);
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace,
                     Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 120, 105, 116 }),
                     className,
                     methodName,
                     null,
                     new ReturnValue { Type = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 73, 70, 108, 97, 115, 104, 105, 110, 103, 80, 114, 101,
                         112, 97, 114, 97, 116, 105, 111, 110, 82, 101, 115, 117, 108, 116 }), Value = preparationResult }), LogLevel.Trace);
            return preparationResult;
        }

        /// <summary>
        /// Clean up flash package reader
        /// </summary>
        private void CleanUpFlashPackageReader()
        {
            _ecuFlashConnectionConfig = null;
            flashPackageReader = null;
        }

        /// <summary>
        /// Reflash ECU
        /// </summary>
        /// <param name="flashFilePath">Flash file path</param>
        public async override Task<IActionData> Reflash(string flashFilePath = "")
        {
            string methodName = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 82, 101, 102, 108, 97, 115, 104 });
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 102, 108, 97, 115, 104, 70, 105, 108, 101, 80,
                    97, 116, 104 }), Value = flashFilePath, Type = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 115, 116, 114, 105, 110, 103 }) } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace,
                     Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 110, 116, 114, 121 }),
                     className,
                     methodName,
                     arguments), LogLevel.Trace);
            }
            // LoadFlashFile does not use flashFilePath. Success depends only on the package kept
            // by PrepareForFlashing.
            IActionData actionData = null;
            if (LoadFlashFile(flashFilePath))
            {
                // Runs the state machine on a pool task and blocks that task on Run().Result until
                // the whole chain ends. The cast assumes the machine is a
                // DiagnosticFrameworkAutoTransitionFSM; any other type would throw an
                // InvalidCastException when the task is awaited.
                var task = Task.Factory.StartNew(() => ((DiagnosticFrameworkAutoTransitionFSM)_ecuFlashFiniteStateMachine).Run().Result);
                actionData = await task;
            }
            else
            {
                // Also returned when PrepareForFlashing was never called or did not succeed,
                // because the kept package is then null.
                actionData = new ECUFlashStateActionData
                {
                    Status = FlashServiceErrorCodes.FlashFileDoesNotMatchController
                };
            }
            // Raised on both paths, so listeners are notified whether or not the state machine
            // ran.
            FireReflashCompletedEvent();
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace,
                     Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 120, 105, 116 }),
                     className,
                     methodName,
                     null,
                     new ReturnValue { Type = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 73, 65, 99, 116, 105, 111, 110, 68, 97, 116, 97 }),
                         Value = actionData }), LogLevel.Trace);
            return actionData;
        }

        /// <summary>
        /// Build Flashing States
        /// </summary>
        /// <returns>Indicates if the building states were successful</returns>
        protected override bool BuildFlashingStates()
        {
            string methodName = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 66, 117, 105, 108, 100, 70, 108, 97, 115, 104, 105, 110, 103, 83,
                116, 97, 116, 101, 115 });
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace,
                    Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 110, 116, 114, 121 }),
                    className,
                    methodName), LogLevel.Trace);
            try
            {
                // States are built from last to first because each constructor takes the list of
                // its successor states. The finish state gets null because it has no successor.
                IState flashFinishState = new ECUFlashFinishState(_controller, _dataService, _commService, _flashingMetadataService, ProgressType.StepProgress, _commService.MetadataService.TranslationMetadata.Get(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 67, 111, 110, 102, 105, 103, 85, 112, 100, 97, 116, 101, 46, 70, 108, 97, 115, 104, 67, 97, 112, 116, 105, 111, 110 }), TargetMetadataType.Tooltip), null);
                // The checking state can only go on to the finish state.
                IState flashCheckingState = new ECUFlashCheckingState(_dataService, ProgressType.None, _commService.MetadataService.TranslationMetadata.Get(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 67, 111, 110, 102, 105, 103, 85, 112, 100, 97, 116, 101, 46, 72, 101, 97, 100, 101, 114, 46, 83, 116, 101, 112, 51, 46, 67, 97, 112, 116, 105, 111 }), TargetMetadataType.Tooltip), new List<IState> { flashFinishState });
                // Each middle state lists its next step first and the finish state second, so
                // every step can still lead to the finish state.
                IState flashInstallState = new ECUFlashInstallState(_dataService, ProgressType.None, _commService.MetadataService.TranslationMetadata.Get(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 67, 111, 110, 102, 105, 103, 85, 112, 100, 97, 116, 101, 46, 72, 101, 97, 100, 101, 114, 46, 83, 116, 101, 112, 50, 46, 67, 97, 112, 116, 105, 111 }), TargetMetadataType.Tooltip), new List<IState> { flashCheckingState, flashFinishState });
                IState flashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.None, _commService.MetadataService.TranslationMetadata.Get(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 67, 111, 110, 102, 105, 103, 85, 112, 100, 97, 116, 101, 46, 72, 101, 97, 100, 101, 114, 46, 83, 116, 101, 112, 49, 46, 67, 97, 112, 116, 105, 111 }), TargetMetadataType.Tooltip), new List<IState> { flashInstallState, flashFinishState });
                // Only this state gets the connection config, vehicle system and factory provider,
                // so it must be built after PrepareForFlashing has stored the config.
                IState flashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, _vehicleSystem, _factoryProvider, ProgressType.StepProgress, _commService.MetadataService.TranslationMetadata.Get(Common.Models.Conversions.CreateStringFromBytes(new byte[] { 67, 111, 110, 102, 105, 103, 85, 112, 100, 97, 116, 101, 46, 72, 101, 97, 100, 101, 114, 46, 83, 116, 97, 114, 116, 105, 110, 103, 46, 67, 97, 112, 116, 105, 111 }), TargetMetadataType.Tooltip), new List<IState> { flashSecureLogonState, flashFinishState });
                // This order is kept so that index 0 is the start state used by
                // PrepareForFlashing. States from an earlier build are cleared first, so the
                // list holds only the five states built here.
                _ecuFlashStates.Clear();
                // If a constructor above throws, Clear is never reached and the list keeps the
                // states from the earlier build.
                _ecuFlashStates.Add(flashInitializationState);
                _ecuFlashStates.Add(flashSecureLogonState);
                _ecuFlashStates.Add(flashInstallState);
                _ecuFlashStates.Add(flashCheckingState);
                _ecuFlashStates.Add(flashFinishState);
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace,
                     Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 120, 105, 116 }),
                     className,
                     methodName,
                     null,
                     new ReturnValue
                     { Type = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 66, 111, 111, 108 }), Value = true }), LogLevel.Trace);

                return true;
            }
            catch
            {
                // Any exception while building is logged at error level and turned into false.
                // PrepareForFlashing then reports GeneralError.
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Error,
                    Common.Models.Conversions.CreateStringFromBytes(new byte[] { 77, 101, 116, 104, 111, 100, 69, 120, 105, 116, 87, 105, 116, 104, 69, 120, 99,
                        101, 112, 116, 105, 111, 110 }),
                    className,
                    methodName,
                    null,
                    new ReturnValue
                    {
                        Type = Common.Models.Conversions.CreateStringFromBytes(new byte[] { 66, 111, 111, 108 }),
                        Value = false
                    }), LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Load Flash File
        /// </summary>
        /// <param name="flashFilePath">Flash file path</param>
        /// <param name="forceStart">Force to start</param>
        /// <returns>True if load flash file where successful otherwise false</returns>
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            // Both parameters are ignored. The result only shows whether prepared package data
            // exists to be pushed into the states.
            bool loadSuccessful = false;
            if (flashPackageReader != null)
            {
                // Gives the same package data to every state in _ecuFlashStates before the machine
                // runs, so the states must already have been built.
                SetFlashPackageDataToAllStates(flashPackageReader);
                loadSuccessful = true;
            }
            return loadSuccessful;
        }
    }
}
