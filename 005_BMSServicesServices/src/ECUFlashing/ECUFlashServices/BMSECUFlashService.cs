/*
 * Prepares and runs the BMS bootloader flashing sequence as a chain of five states: initialize,
 * secure logon, install, check and finish. PrepareForFlashing stores the connection config, builds
 * the states into the inherited _ecuFlashStates list and creates the state machine from the first
 * entry, so it must run before Reflash. Reflash loads the file with an Intel hex reader, runs the
 * machine on a task-pool thread and fires the completion event whether or not the load succeeded.
 * Every state except finish can also move to finish, which gives each step a way out on error.
 */
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
using System;
using System.Collections.Generic;
using System.Reflection;
using BMSServices.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using System.Threading.Tasks;
using CommServices;

namespace BMSServices.Services.ECUFlashing.ECUFlashServices
{
    public class BMSECUFlashService : ZenvivanECUFlashService
    {
        #region Members

        /// <summary>
        /// Namespace of the declaring type, passed as the source tag in every log message this
        /// class writes.
        /// </summary>
        private string nsmspace = MethodBase.GetCurrentMethod().DeclaringType.Namespace;

        #endregion

        #region Constructors

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="ecuFlashServiceContext"></param>
        /// <param name="unitGroup"></param>
        public BMSECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup)
            : base(ecuFlashServiceContext)
        {
            // Create the data service
            _dataService = new BMSDataService(ecuFlashServiceContext.CommService,
                                              ecuFlashServiceContext.CommService.MetadataService,
                                              unitGroup);
        }

        #endregion

        /// <summary>
        /// On success the result carries the steps from GetFlashingSteps; on either failure path
        /// the steps are null and the error code tells the build failure apart from an exception.
        /// </summary>
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            string meth = MethodBase.GetCurrentMethod().Name;

            // The argument list is only built when Comm|Low logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Comm | LogLevel.Low))
            {
                List<Argument> lstArguments = new List<Argument>
                {
                    new Argument { Name = "ecuFlashConnectionConfig", Value = ecuFlashConnectionConfig, Type = "ECUFlashConnectionConfig" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodEntry, nsmspace, meth, lstArguments));
            }

            IFlashingPreparationResult rslt;

            try
            {
                // This must be stored before BuildFlashingStates, because the initialization state
                // takes _ecuFlashConnectionConfig in its constructor; in the other order it would
                // get the previous or unset config.
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;

                if(BuildFlashingStates())
                {
                    // Index 0 is the initialization state only because BuildFlashingStates adds
                    // the states in that order after clearing the list.
                    _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);

                    rslt = new FlashingPreparationResult(new ECUFlashServiceResult(true, FlashServiceErrorCodes.None), GetFlashingSteps());
                }
                else
                {
                    // Fail with error here
                    // Build failed
                    rslt = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.BuildStatesFailed, _commService.MetadataService.TranslationMetadata), null);
                }
            }
            catch
            {
                // Any exception from building the states or creating the machine ends here and is
                // reported as PrepareForFlashingFailed.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MessageFlags.CommPort, nsmspace, meth));

                rslt = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.PrepareForFlashingFailed, _commService.MetadataService.TranslationMetadata), null);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodExit, nsmspace, meth, null, new ReturnValue { Type = "IFlashingPreparationResult", Value = rslt }));

            return rslt;
        }

        /// <summary>
        /// Uses an Intel hex file reader and loads the flash file through the base implementation.
        /// </summary>
        /// <param name="flashFilePath"></param>
        /// <param name="forceStart"></param>
        /// <returns></returns>
        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            // A new Intel hex reader replaces _flashFileReader on every load, before the base
            // call, so the base implementation parses the file with it.
            _flashFileReader = new FlashFileReaderProvider().GetIntelHexFileReader();

            return base.LoadFlashFile(flashFilePath, forceStart);
        }
        /// <summary>
        /// Loads the flash file and runs the flashing state machine.
        /// </summary>
        /// <param name="flashFilePath"></param>
        /// <returns></returns>
        public async override Task<IActionData> Reflash(string flashFilePath = "")
        {
            string meth = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Comm | LogLevel.Low))
            {
                List<Argument> lstArguments = new List<Argument>
                {
                    new Argument { Name = "flashFilePath", Value = flashFilePath, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodEntry, nsmspace, meth, lstArguments));
            }

            IActionData rslt;

            // The default forceStart value of false is passed to the base load.
            if (LoadFlashFile(flashFilePath))
            {
                // RunStateMachine blocks on the machine's result, so it runs inside StartNew to
                // keep the blocking wait off the caller's thread. Because of
                // ConfigureAwait(false), the event and the exit log after it can run on a pool
                // thread.
                rslt = await Task.Factory.StartNew(() => RunStateMachine()).ConfigureAwait(false);
            }
            else
            {
                // When the file fails to load, the state machine is not run and only the
                // InvalidFlashFilePath status is returned.
                rslt = new ECUFlashStateActionData {Status = FlashServiceErrorCodes.InvalidFlashFilePath};
            }

            // This event fires after both a finished run and a failed load, so listeners must
            // check the returned status.
            FireReflashCompletedEvent();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodExit, nsmspace, meth, null, new ReturnValue { Type = "IActionData", Value = rslt }));

            return rslt;
        }

        /// <summary>
        /// Builds the flashing states and their possible transitions.
        /// </summary>
        /// <returns>bool</returns>
        protected override bool BuildFlashingStates()
        {
            // The states are created from last to first, because each constructor takes its
            // possible next states. For example, install is given checking and finish, and
            // checking is given only finish. Each description is looked up in the translation
            // metadata by identifier.
            string meth = MethodBase.GetCurrentMethod().Name;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.MethodEntry, nsmspace, meth));

            try
            {
                // The finish state is the only one that gets _commService without the connection
                // config, and it reports progress as steps completed.
                IState ecuFlashFinishState = new ECUFlashFinishState(_commService, _dataService, ProgressType.StepsCompleted, _commService.MetadataService.TranslationMetadata.Get("BootLoaderRead.description", MetadataServices.Metadata.TargetMetadataType.Identifier));
                IState ecuCheckingState = new ECUFlashCheckingState(_dataService, ProgressType.Percentage, _commService.MetadataService.TranslationMetadata.Get("BootLoaderValidation.description", MetadataServices.Metadata.TargetMetadataType.Identifier), new List<IState> { ecuFlashFinishState });
                IState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.Percentage, _commService.MetadataService.TranslationMetadata.Get("BootLoaderWrite.description", MetadataServices.Metadata.TargetMetadataType.Identifier), new List<IState> { ecuCheckingState, ecuFlashFinishState });
                IState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.Percentage, _commService.MetadataService.TranslationMetadata.Get("SecurityAccess.description", MetadataServices.Metadata.TargetMetadataType.Identifier), new List<IState> { ecuFlashInstallState, ecuFlashFinishState });
                IState ecuFlashInitializeState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.StepsCompleted, _commService.MetadataService.TranslationMetadata.Get("InitialReset.description", MetadataServices.Metadata.TargetMetadataType.Identifier), new List<IState> { ecuFlashSecureLogonState, ecuFlashFinishState });

                // Clearing first makes a repeated PrepareForFlashing replace the list instead of
                // appending to it, which keeps the initialization state at index 0.
                _ecuFlashStates.Clear();
                _ecuFlashStates.Add(ecuFlashInitializeState);
                _ecuFlashStates.Add(ecuFlashSecureLogonState);
                _ecuFlashStates.Add(ecuFlashInstallState);
                _ecuFlashStates.Add(ecuCheckingState);
                _ecuFlashStates.Add(ecuFlashFinishState);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.Success, nsmspace, meth, null, new ReturnValue { Type = "bool", Value = true }));

                return true;
            }
            catch
            {
                // A false return makes PrepareForFlashing report BuildStatesFailed with no steps.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Comm | LogLevel.Low, MessageFlags.Failure, nsmspace, meth, null, new ReturnValue { Type = "bool", Value = false }));

                return false;
            }
        }

        private IActionData RunStateMachine()
        {
            // This cast throws InvalidCastException if the machine is not a
            // DiagnosticFrameworkAutoTransitionFSM. The call blocks on Result until the run
            // finishes.
            return ((DiagnosticFrameworkAutoTransitionFSM)_ecuFlashFiniteStateMachine).Run().Result;
        }
    }
}
