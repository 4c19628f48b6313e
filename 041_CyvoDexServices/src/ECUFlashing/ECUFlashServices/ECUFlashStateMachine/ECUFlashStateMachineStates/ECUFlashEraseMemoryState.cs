/*
 * Waits, as one step of an ECU flash state machine, for the reflash service to leave its
 * memory-erase phase. After the base step, and only if the incoming status is NONE, ExecuteAction
 * subscribes to the service's progress events, seeds the phase from the input and polls until the
 * phase is no longer EraseMemory. The progress handler and ExecuteAction share the phase, a lock
 * and a manual-reset event. An Error phase becomes ERASING_FAILURE, and any other exit phase is
 * passed on as success.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using SelviTia.Interfaces;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{

    #region Public Classes

    public class ECUFlashEraseMemoryState : ECUFlashBaseState
    {
        #region Members

        private readonly IRaptorReflashService _raptorReflashService;
        /// <summary>
        /// Latest erase phase, written by the progress handler and by the seeding step, and read by
        /// the wait loop.
        /// </summary>
        private ReflashState _currentState;
        /// <summary>
        /// Set only when a reported phase differs from EraseMemory, and reset before subscribing
        /// and after the wait so that an earlier signal cannot end a later wait.
        /// </summary>
        private readonly ManualResetEvent _stateChangedEvent = new ManualResetEvent(false);
        private readonly object _stateLock = new object();
        private string _componentName = nameof(ECUFlashEraseMemoryState);
        #endregion

        #region Constructors
        public ECUFlashEraseMemoryState(IRaptorReflashService raptorReflashService, 
                                    IDataService dataService,
                                    ProgressType progressType,
                                    string description = "", 
                                    List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
            _raptorReflashService = raptorReflashService;
        }

        #endregion

        #region Commands

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = nameof(ExecuteAction);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Info, "Method Called", _componentName, methodName, new List<Argument>{new Argument{Name = "inputActionData", Type = "(IActionData)",Value = inputActionData}}), Applications.Core.LogLevel.Info);
            }
            
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 0, 100.0, null));
            // The base step runs on a thread-pool task that blocks on its Result, so the caller
            // awaits instead of blocking, and the status checked next is read from the input
            // object, not from the return value.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // The input must be a non-null ECUFlashStateActionData, and also a
            // SolmezaSCMFlashStateActionData for the seeding cast, or the casts throw.
            var result = ((ECUFlashStateActionData)inputActionData).Status;
            if (result == FlashServiceErrorCodes.NONE)
            {
                // Subscribed before the state is seeded, so an event raised meanwhile is not lost;
                // the input only seeds the state if no event has already ended erasing.
                _stateChangedEvent.Reset();
                _raptorReflashService.ProgressChanged += new EventHandler<ReflashEventArgs>(RaptorReflashService_ProgressChanged);
                lock (_stateLock)
                {
                    if (!_stateChangedEvent.WaitOne(0))
                    {
                        _currentState = ((SolmezaSCMFlashStateActionData)inputActionData).CurrentState;
                    }
                }
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.SUCCESSFUL, 0, 100.0, null));
                
                // Polls every 100 ms, and a handler signal wakes the wait early, but only the
                // shared phase decides when the loop stops.
                while (_currentState == ReflashState.EraseMemory)
                {
                    _stateChangedEvent.WaitOne(100);
                }
                _stateChangedEvent.Reset();
                _raptorReflashService.ProgressChanged -= new EventHandler<ReflashEventArgs>(RaptorReflashService_ProgressChanged);
                // Only Error fails: for example, a final Error phase gives ERASING_FAILURE and the
                // error transition, while any other non-erase phase gives NONE.
                result = ReflashState.Error == _currentState ? FlashServiceErrorCodes.ERASING_FAILURE : FlashServiceErrorCodes.NONE;
                if (result == FlashServiceErrorCodes.NONE)
                {
                    _outputActionData = new SolmezaSCMFlashStateActionData { CurrentState = _currentState, Status = result };
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.COMPLETED, 100.0, 100.0, null));
                }
                else
                {
                    OnErrorTransitToCompleteState(result);
                }
            }
            else
            {
                OnErrorTransitToCompleteState(result);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Info, "Method Called", _componentName, methodName, null, new ReturnValue{Value = _outputActionData, Type = "(IActionData)"}), Applications.Core.LogLevel.Info);
            return _outputActionData;
        }

        
        private void RaptorReflashService_ProgressChanged(object sender, ReflashEventArgs e)
        {
            var methodName = nameof(RaptorReflashService_ProgressChanged);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Info, "Method Called", _componentName, methodName, new List<Argument>{new Argument{Name = "sender", Type = "(object)",Value = sender},new Argument{Name = "e", Type = "(ReflashEventArgs)",Value = (object)e}}), Applications.Core.LogLevel.Info);
            }
            // The lock keeps this write apart from the seeding check, so the older input phase
            // cannot overwrite a newer reported phase.
            lock (_stateLock)
            {
                _currentState = e.State;
                if (_currentState != ReflashState.EraseMemory)
                {
                    _stateChangedEvent.Set();
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Info, "Method Called", _componentName, methodName, null), Applications.Core.LogLevel.Info);
        }
        #endregion
    }
    #endregion
}
