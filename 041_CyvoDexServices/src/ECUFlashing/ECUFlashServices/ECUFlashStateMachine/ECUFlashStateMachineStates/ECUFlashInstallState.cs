/*
 * Continues a Raptor reflash after the initialization state by waiting while the reflash service
 * reports Resetting or VerifyingECU. It reads Status from the incoming action data; any value
 * other than SUCCESS goes straight to OnErrorTransitToCompleteState with no waiting. On SUCCESS it
 * uses the incoming CurrentState as the starting status, subscribes to ProgressChanged, and polls
 * a manual-reset event every 100 ms. The handler updates the status under a lock, forwards each
 * progress percentage, and sets the event once any state other than Resetting or VerifyingECU
 * arrives. A final Failed state becomes ERR_ECU_VERIFY_FAILED; any other final state is passed on
 * as success.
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

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public partial class ECUFlashInstallState : ECUFlashBaseState
    {
        /// <summary>
        /// Full name of the declaring type, used as the log message prefix.
        /// </summary>
        private string CLASS_NAME = MethodBase.GetCurrentMethod()?.DeclaringType?.FullName;
        /// <summary>
        /// The handler is attached to this service only while ExecuteAction waits.
        /// </summary>
        private readonly IRaptorReflashService _raptorReflashService;
        /// <summary>
        /// Written both by the handler and by the start-state assignment, each time under
        /// _raptorReflashStatusLock.
        /// </summary>
        private ReflashState _raptorReflashStatus;
        /// <summary>
        /// Set by the handler on a state that ends the wait; also tested with a zero timeout to see
        /// whether such an event arrived before the start state was applied.
        /// </summary>
        private readonly ManualResetEvent _raptorReflashCompleteSignal = new ManualResetEvent(false);
        /// <summary>
        /// Orders the handler's status write against the start-state assignment, so that neither
        /// overwrites a newer terminal state from the other.
        /// </summary>
        private readonly object _raptorReflashStatusLock = new object();

        /// <summary>
        /// Stores the reflash service; the remaining arguments go to the base state.
        /// </summary>
        public ECUFlashInstallState(IRaptorReflashService raptorReflashService, IDataService dataService,
            ProgressType progressType, string description = "", List<IState> possibleNextStates = null) : base(
            dataService, progressType, description, possibleNextStates)
        {
            _raptorReflashService = raptorReflashService;
        }

        #region virtual methods

        /// <summary>
        /// Method associated with ECU flash install state
        /// </summary>
        /// <param name="inputActionData">Arguments for flashing the ECU</param>
        /// <returns>Output action data of the flashing state</returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = default(IActionData))
        {
            var METHOD_NAME = ($"{CLASS_NAME}.{nameof(ExecuteAction)}");

            // The entry trace depends on the trace level, but the exit trace is always written.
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
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                FlashingStateStatus.Initialize, 0d, 100d, null));

            // The base action is awaited on a pool task before the incoming status is read.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // Status comes from the previous state; the initialization state sets SUCCESS when its
            // reflash ended in any state other than Failed.
            FlashServiceErrorCodes result = (inputActionData as ECUFlashStateActionData).Status;
            if (result == FlashServiceErrorCodes.SUCCESS)
            {
                // On success the input must be SolmezaSCMFlashStateActionData; its CurrentState
                // decides whether any waiting is needed. If the state is already past Resetting
                // and VerifyingECU, the loop is skipped.
                ReflashState startState = (inputActionData as SolmezaSCMFlashStateActionData).CurrentState;
                // Subscribed before the start state is applied; if a terminal event has already
                // arrived, its newer state is kept.
                _raptorReflashCompleteSignal.Reset();
                _raptorReflashService.ProgressChanged += RaptorReflashService_ProgressChanged;
                // For example, if the start state is Resetting and a VerifyingECU event arrives
                // first, the event is not set, so Resetting is written; both states keep the loop
                // waiting.
                lock (_raptorReflashStatusLock)
                {
                    if (!_raptorReflashCompleteSignal.WaitOne(0))
                    {
                        _raptorReflashStatus = startState;
                    }
                }

                // Any other status ends the wait at once, including a start state that is already
                // past these two.
                while ((ReflashState.Resetting == _raptorReflashStatus) ||
                       (ReflashState.VerifyingECU == _raptorReflashStatus))
                {
                    // The 100 ms timeout rechecks the status even without a signal.
                    _raptorReflashCompleteSignal.WaitOne(100);
                }

                // The event is cleared so the next run begins unsignalled.
                _raptorReflashCompleteSignal.Reset();
                _raptorReflashService.ProgressChanged -= RaptorReflashService_ProgressChanged;
                // Only Failed is treated as a verify error; for example, any other final state
                // yields SUCCESS.
                result = (ReflashState.Failed == _raptorReflashStatus)
                    ? FlashServiceErrorCodes.ERR_ECU_VERIFY_FAILED
                    : FlashServiceErrorCodes.SUCCESS;
                if (result == FlashServiceErrorCodes.SUCCESS)
                {
                    // The final state is passed on in the same action data type this state
                    // received.
                    _outputActionData = new SolmezaSCMFlashStateActionData
                    {
                        CurrentState = _raptorReflashStatus, Status = result
                    };
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                        FlashingStateStatus.COMPLETED, 100d, 100d, null));
                }
                else
                {
                    OnErrorTransitToCompleteState(result);
                }
            }
            else
            {
                // A non-success status from the previous state is forwarded unchanged.
                OnErrorTransitToCompleteState(result);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6, EXITING, CLASS_NAME, METHOD_NAME, null,
                    new ReturnValue {Value = _outputActionData, Type = $"{ARG_TYPE_RETURN}"}, null),
                LogLevel.L6);
            return _outputActionData;
        }

        #endregion virtual methods

        #region private methods
        /// <summary>
        /// Every event records the state and raises progress; only states other than Resetting and
        /// VerifyingECU end the wait.
        /// </summary>
        private void RaptorReflashService_ProgressChanged(object sender, ReflashEventArgs e)
        {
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
            lock (_raptorReflashStatusLock)
            {
                _raptorReflashStatus = e.State;
                // Progress is raised inside the lock, using the event's percentage out of 100; for
                // example, a ProgressPercent of 40 is reported as 40 of 100.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                    FlashingStateStatus.ERASE_PROCESS, (double) e.ProgressPercent, 100d, null));
                if ((_raptorReflashStatus != ReflashState.Resetting) &&
                    (_raptorReflashStatus != ReflashState.VerifyingECU))
                {
                    _raptorReflashCompleteSignal.Set();
                }
            }
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6, EXITING, CLASS_NAME, METHOD_NAME, null, null, null),
                LogLevel.L6);
        }
        #endregion private methods
    }
}
