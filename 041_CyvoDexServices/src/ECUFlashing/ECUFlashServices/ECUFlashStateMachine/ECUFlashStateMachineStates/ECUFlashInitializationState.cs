/*
 * Runs the first stage of a Raptor reflash: it starts the reflash service, asks it to reflash the
 * file at FlashFileReader.FlashFileFullPath, and blocks until the service reports a state other
 * than Idle, Connecting, PreparingToReflash or Reflashing. RaptorReflashService_ProgressChanged
 * records each reported state in _raptorReflashStatus and sets a manual-reset event once such a
 * state arrives, while ExecuteAction polls that event every 100 ms. The handler is subscribed
 * before Start and removed on both the started and not-started paths. On success the reached state
 * travels onward in a SolmezaSCMFlashStateActionData; a Failed state becomes an error code passed
 * to OnErrorTransitToCompleteState.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.ECUFlashingException;
using BaseServices.Services.ECUFlashing.ECUFlashServices.RaptorServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.FlashParameters;
using CommServices.CommInterfaces;
using CommServices.ProtocolMessages.RawMessage;
using CommServices.ProtocolMessages.RawMessage.Sid7F;
using CommServices.Services.Comms;
using Common;
using Common.Interfaces;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using SelviTia.Interfaces;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.StateMachine;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.StateMachine.PELDEVEXStates;
using TDLib.MetadataServices.MetadataModels.SectionLibrary;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public partial class ECUFlashInitializationState : ECUFlashBaseState
    {
        /// <summary>
        /// Reflash service whose ProgressChanged event this state listens to only while
        /// ExecuteAction is running.
        /// </summary>
        private readonly IRaptorReflashService _raptorReflashService;
        /// <summary>
        /// Last state reported by the service, written by the event handler and read by the wait
        /// loop in ExecuteAction.
        /// </summary>
        private ReflashState _raptorReflashStatus;
        /// <summary>
        /// Starts unsignalled and is set by the handler when a state outside the four in-progress
        /// states arrives; ExecuteAction resets it after waiting so the next run does not find it
        /// already set.
        /// </summary>
        private readonly ManualResetEvent _raptorReflashCompleteSignal = new ManualResetEvent(false);
        /// <summary>
        /// Full name of the declaring type, used as the prefix of every log message from this
        /// class.
        /// </summary>
        private string CLASS_NAME = MethodBase.GetCurrentMethod()?.DeclaringType?.FullName;


        /// <summary>
        /// Stores the reflash service; the remaining arguments go to the base state.
        /// </summary>
        public ECUFlashInitializationState(IRaptorReflashService raptorReflashService, IDataService dataService,
            Controller controller, ProgressType progressType, string description = "",
            List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
            _raptorReflashService = raptorReflashService;
        }

        #region public methods

        /// <summary>
        /// Method associated with ECU flash initialization state
        /// </summary>
        /// <param name="inputActionData">Arguments for initializing the ECU flash operation</param>
        /// <returns>Output action data of the initialization state</returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = default(IActionData))
        {
            var METHOD_NAME = ($"{CLASS_NAME}.{nameof(ExecuteAction)}");

            // The entry trace is built only when the class trace level allows it, but the exit
            // trace at the end is written unconditionally.
            if (MsgLogger.Instance.CanLogMsg((LogLevel) CLASS_TRACE_LEVEL))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {Name = "inputActionData", Value = inputActionData, Type = $"{ARG_TYPE_PARAMETER}"}
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6, ENTERING, CLASS_NAME, METHOD_NAME, args, null, null),
                    LogLevel.L6);
            }
            // Reports the Initialize step as 0 of 100 before any work starts.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                FlashingStateStatus.Initialize, 0d, 100d, null));

            // The base action runs on a pool task and is awaited, so it finishes before the
            // handler is subscribed.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            _raptorReflashService.ProgressChanged += RaptorReflashService_ProgressChanged;
            // Replaces any status left from an earlier run before the service is started.
            _raptorReflashStatus = new ReflashState();
            // Start runs on a pool task; if it yields false, no reflash is attempted and
            // FLASH_OPERATION_FAILED is reported.
            if (await Task.Factory.StartNew(() => _raptorReflashService.Start().Result))
            {
                // Reflash is not awaited; its progress arrives only through the ProgressChanged
                // handler.
                _raptorReflashService.Reflash(FlashFileReader.FlashFileFullPath);
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                    FlashingStateStatus.ERASE_PROCESS, 0d, 100d, null));
                // Any other state ends the wait. For example, Resetting ends it here, and
                // ECUFlashInstallState later keeps waiting from that state.
                while ((ReflashState.Idle == _raptorReflashStatus) ||
                       (ReflashState.Connecting == _raptorReflashStatus) ||
                       (ReflashState.PreparingToReflash == _raptorReflashStatus) ||
                       (ReflashState.Reflashing == _raptorReflashStatus))
                {
                    // The 100 ms timeout makes the loop re-read the status even if no signal
                    // arrives.
                    _raptorReflashCompleteSignal.WaitOne(100);
                }
                _raptorReflashCompleteSignal.Reset();
                _raptorReflashService.ProgressChanged -= RaptorReflashService_ProgressChanged;
                // Only Failed counts as an error; every other state that ends the loop counts as
                // success.
                FlashServiceErrorCodes reflashResult = FlashServiceErrorCodes.SUCCESS;
                if ((ReflashState.Failed == _raptorReflashStatus))
                {
                    // A corrupt flash package maps to ERR_READ_BLOCK_FAILED, and any other failure
                    // maps to FLASH_OPERATION_FAILED.
                    if (_raptorReflashService.IsFlashPackageCorrupt)
                    {
                        reflashResult = FlashServiceErrorCodes.ERR_READ_BLOCK_FAILED;
                    }
                    else
                    {
                        reflashResult = FlashServiceErrorCodes.FLASH_OPERATION_FAILED;
                    }
                }
                if (reflashResult == FlashServiceErrorCodes.SUCCESS)
                {
                    // The reached state is carried forward so that ECUFlashInstallState can use it
                    // as its starting status.
                    _outputActionData = new SolmezaSCMFlashStateActionData
                    {
                        CurrentState = _raptorReflashStatus, Status = reflashResult
                    };
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                        FlashingStateStatus.COMPLETED, 100d, 100d, null));
                }
                else
                {
                    // On failure, no COMPLETED progress is raised and the error code goes to
                    // OnErrorTransitToCompleteState.
                    OnErrorTransitToCompleteState(reflashResult);
                }
            }
            else
            {
                // The handler is removed here as well, because no reflash will send further
                // events.
                _raptorReflashService.ProgressChanged -= RaptorReflashService_ProgressChanged;
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.FLASH_OPERATION_FAILED);
            }
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6, EXITING, CLASS_NAME, METHOD_NAME, null,
                    new ReturnValue {Value = _outputActionData, Type = $"{ARG_TYPE_RETURN}"}, null),
                LogLevel.L6);
            return _outputActionData;
        }

        #endregion public methods


        #region private methods

        /// <summary>
        /// Method to handle the received event
        /// </summary>
        /// <param name="sender"><see cref="RaptorReflashService"/></param>
        /// <param name="e">Raptor Reflash Event Arguments</param>
        private void RaptorReflashService_ProgressChanged(object sender, ReflashEventArgs e)
        {
            // Every event overwrites the stored status, but only a state outside the four
            // in-progress states wakes ExecuteAction.
            string METHOD_NAME = (CLASS_NAME + "." + MethodBase.GetCurrentMethod()?.Name);
            if (MsgLogger.Instance.CanLogMsg((LogLevel) CLASS_TRACE_LEVEL))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {Name = "e", Value = e, Type = CLASS_ARGUMENT}
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6, ENTERING, CLASS_NAME, METHOD_NAME, args, null, null),
                    LogLevel.L6);
            }
            _raptorReflashStatus = e.State;
            // For example, Reflashing leaves the event unset, while Failed or Resetting sets it.
            if ((ReflashState.Idle != _raptorReflashStatus) &&
                (ReflashState.Connecting != _raptorReflashStatus) &&
                (ReflashState.PreparingToReflash != _raptorReflashStatus) &&
                (ReflashState.Reflashing != _raptorReflashStatus))
            {
                _raptorReflashCompleteSignal.Set();
            }
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6, EXITING, CLASS_NAME, METHOD_NAME, null, null, null),
                LogLevel.L6);
        }

        #endregion private methods
    }
}
