/*
 * Flashes a control unit by building a fixed chain of six flashing states and running them through
 * a finite state machine. The constructor creates one data service, and every state receives that
 * same instance. PrepareForFlashing stores the connection config, builds the states and creates
 * the machine starting at the first state. Reflash then loads the flash file with a fresh reader
 * and runs the machine on a background task. In this class the machine is only created in
 * PrepareForFlashing, so Reflash depends on PrepareForFlashing having run first.
 */
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;
using PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// This service flashes a ZENVAZA control unit by chaining six states: start, security access,
    /// erase memory, install, check, and finish.
    /// </summary>
    public class PDDIECUFlashService : ZenvivanECUFlashService
    {
        /// <summary>
        /// Passed as both the class and type arguments of every log message this class writes.
        /// </summary>
        private string _className = nameof(PDDIECUFlashService);

        /// <summary>
        /// NoInlining keeps this member as its own stack frame instead of letting it be merged into
        /// its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PDDIECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup) : base(ecuFlashServiceContext)
        {
            string methodName = nameof(PDDIECUFlashService);
            // The argument list is built only when debug logging is enabled, so the context
            // properties are read for logging only in that case.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(ecuFlashServiceContext.VehicleSystem), Value = ecuFlashServiceContext.VehicleSystem, Type = nameof(ecuFlashServiceContext.VehicleSystem) },
                    new Argument { Name = nameof(ecuFlashServiceContext.VehicleSystem.Controller), Value = ecuFlashServiceContext.VehicleSystem.Controller, Type = nameof(ecuFlashServiceContext.VehicleSystem.Controller) },
                    new Argument { Name = nameof(ecuFlashServiceContext.CommService), Value = ecuFlashServiceContext.CommService, Type = nameof(ecuFlashServiceContext.CommService) },
                    new Argument { Name = nameof(ecuFlashServiceContext.WorkingDirectoryPath), Value = ecuFlashServiceContext.WorkingDirectoryPath, Type = nameof(System.String) },
                    new Argument { Name = nameof(ecuFlashServiceContext.FactoryProvider), Value = ecuFlashServiceContext.FactoryProvider, Type = nameof(ecuFlashServiceContext.FactoryProvider) },
                    new Argument { Name = nameof(unitGroup), Value = unitGroup, Type = nameof(UnitGroup) }
                }
                ;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName, argumentList), LogLevel.DEBUG);
            }
            // Built from the comm service, its metadata service and the unit group, this data
            // service is the state shared by all six flashing steps.
            _dataService = new ZENVAZADataService(ecuFlashServiceContext.CommService, ecuFlashServiceContext.CommService.MetadataService, unitGroup);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            string methodName = nameof(PrepareForFlashing);
            IFlashingPreparationResult ecuFlashServiceResult;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentList = new List<Argument>();
                argumentList.Add(new Argument { Name = nameof(ecuFlashConnectionConfig), Value = ecuFlashConnectionConfig, Type = nameof(ECUFlashConnectionConfig) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName, argumentList), LogLevel.DEBUG);
            }
            try
            {
                // Stored before BuildFlashingStates because the initialization state is
                // constructed with this config.
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
                if (BuildFlashingStates())
                {
                    // BuildFlashingStates adds the initialization state first, so index 0 makes
                    // the machine begin at the start step.
                    _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
                    ecuFlashServiceResult = new FlashingPreparationResult(new ECUFlashServiceResult(true, FlashServiceErrorCodes.NONE), GetFlashingSteps());
                }
                else
                {
                    // When the states cannot be built, no flashing steps are returned, only the
                    // failure result.
                    ecuFlashServiceResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.UNABLE_TO_PREPARE_FOR_FLASHING, _commService.MetadataService.TranslationMetadata), null);
                }
            }
            catch
            {
                // BuildFlashingStates catches its own exceptions, so this catch covers machine
                // construction and GetFlashingSteps; any such exception is reported with the
                // FAILED_TO_PARSE_FLASH_FILE code.
                ecuFlashServiceResult = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.FAILED_TO_PARSE_FLASH_FILE, _commService.MetadataService.TranslationMetadata), null);
            }
            // Unlike the entry log, the result log is written without a CanLogMsg check.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName, null, new ReturnValue { Type = nameof(ecuFlashServiceResult), Value = ecuFlashServiceResult }), LogLevel.DEBUG);
            return ecuFlashServiceResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> Reflash(string flashFilePath = "")
        {
            string methodName = nameof(Reflash);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentList = new List<Argument>();
                argumentList.Add(new Argument { Name = nameof(flashFilePath), Value = flashFilePath, Type = nameof(System.String) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName, argumentList), LogLevel.DEBUG);
            }
            IActionData actionData = null;
            // forceStart is passed as true to the base load.
            if (LoadFlashFile(flashFilePath, true))
            {
                // Release runs on a thread-pool task, and awaiting it yields the action data the
                // machine produces.
                actionData = await System.Threading.Tasks.Task.Factory.StartNew(() => { return _ecuFlashFiniteStateMachine.Release(); });
            }
            else
            {
                // If the file fails to load, the machine is not run and the caller gets only this
                // status.
                actionData = new ECUFlashStateActionData { Status = FlashServiceErrorCodes.ERROR_PARSING_FLASH_FILE };
            }
            // Fired on both paths, so listeners hear of completion whether or not the machine ran.
            FireReflashCompletedEvent();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName, null, new ReturnValue { Type = nameof(actionData), Value = actionData }), LogLevel.DEBUG);
            return actionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            string methodName = nameof(LoadFlashFile);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentList = new List<Argument>();
                argumentList.Add(new Argument { Name = nameof(flashFilePath), Value = flashFilePath, Type = nameof(System.String) });
                argumentList.Add(new Argument { Name = nameof(forceStart), Value = forceStart, Type = nameof(Boolean) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName, argumentList), LogLevel.DEBUG);
            }
            // A fresh ZENVAZA reader is assigned on every load before the base class parses the file,
            // so the base load always uses this reader.
            _flashFileReader = new ZenvivanFlashFileReaderProvider().GetZENVAZAFlashFileReader();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName), LogLevel.DEBUG);
            // The base class does the parsing with the reader assigned above, and its result
            // decides whether Reflash runs the machine.
            return base.LoadFlashFile(flashFilePath, forceStart);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool BuildFlashingStates()
        {
            string methodName = nameof(BuildFlashingStates);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName), LogLevel.DEBUG);
            try
            {
                // States are built backwards from finish so each constructor can receive its
                // already-built successors; finish gets null as its successor list. Each title is
                // looked up in the translation metadata by key with the Window target.
                IState finishState = new ECUFlashFinishState(_commService, _dataService, ProgressType.DETERMINATE, _commService.MetadataService.TranslationMetadata.Get("Finish", TargetMetadataType.Window), null);
                // The check step lists only finish as its successor.
                IState ecuFlashCheckingState = new ECUFlashCheckingState(_dataService, ProgressType.INDETERMINATE, _commService.MetadataService.TranslationMetadata.Get("Check", TargetMetadataType.Window), new List<IState> { finishState });
                // The install, erase, security and start steps each list the next step and finish
                // as successors.
                IState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.INDETERMINATE, _commService.MetadataService.TranslationMetadata.Get("Install", TargetMetadataType.Window), new List<IState> { ecuFlashCheckingState, finishState });
                IState ecuFlashEraseMemoryState = new ECUFlashEraseMemoryState(_dataService, ProgressType.DETERMINATE, _commService.MetadataService.TranslationMetadata.Get("Erase_Memory", TargetMetadataType.Window), new List<IState> { ecuFlashInstallState, finishState });
                IState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.INDETERMINATE, _commService.MetadataService.TranslationMetadata.Get("Security_Access", TargetMetadataType.Window), new List<IState> { ecuFlashEraseMemoryState, finishState });
                // Only the start step also receives the comm service and the connection config
                // stored by PrepareForFlashing.
                IState ecuFlashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.DETERMINATE, _commService.MetadataService.TranslationMetadata.Get("Start", TargetMetadataType.Window), new List<IState> { ecuFlashSecureLogonState, finishState });
                // The states are added in run order, start first, which PrepareForFlashing relies
                // on when it reads index 0.
                _ecuFlashStates.Add(ecuFlashInitializationState);
                _ecuFlashStates.Add(ecuFlashSecureLogonState);
                _ecuFlashStates.Add(ecuFlashEraseMemoryState);
                _ecuFlashStates.Add(ecuFlashInstallState);
                _ecuFlashStates.Add(ecuFlashCheckingState);
                _ecuFlashStates.Add(finishState);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName), LogLevel.DEBUG);
                return true;
            }
            catch
            {
                // Any exception while building returns false, which PrepareForFlashing reports as
                // UNABLE_TO_PREPARE_FOR_FLASHING.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _className, methodName), LogLevel.DEBUG);
                return false;
            }
        }
    }
}
