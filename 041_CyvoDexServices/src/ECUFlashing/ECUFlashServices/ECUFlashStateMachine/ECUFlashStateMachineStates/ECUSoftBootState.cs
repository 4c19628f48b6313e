using Applications.Core;

using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;

using Common;
using Common.Models;

using DiagnosticFrameworkStateMachine;

using SelviTia.Interfaces;

using CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Encapsulates the state that represents the Soft Boot ECU Flashing Stage.
    /// It waits until the Raptor reflash service reports that the ECU has left the boot stage.
    /// </summary>
    public class ECUSoftBootState : ECUFlashBaseState
    {
        #region Private data members

        /// <summary>
        /// Tag, provides the context of the information
        /// </summary>
        private readonly string TAG = Localization.TAG_MSCM_REFLASH;

        /// <summary>
        /// Raptor Reflash service
        /// </summary>
        private readonly IRaptorReflashService _raptorReflashService;

        /// <summary>
        /// Reflash State
        /// </summary>
        private ReflashState _reflashState;

        /// <summary>
        /// Event for synchronous wait
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent;

        #endregion Private data members

        #region Constructors

        /// <summary>
        /// ECU Soft Boot State constructor.
        /// </summary>
        /// <param name="dataService">The global Data Service used to exchange data accross different stages in the ECU Flashing workflow.</param>
        /// <param name="description">Description of the State</param>
        /// <param name="possibleNextStates">List of possible states where the Soft Boot Flashing Stage can transition to.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUSoftBootState(IRaptorReflashService raptorReflashService, IDataService dataService, ProgressType progressType,
            string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _manualResetEvent = new ManualResetEvent(false);
            _raptorReflashService = raptorReflashService;
        }

        #endregion
        #region State Methods

        /// <summary>
        /// Executes the Soft Boot logic and waits until the ECU has left the boot stage.
        /// The input carries the status and the current reflash state of the previous stage.
        /// </summary>
        /// <param name="inputActionData">Status and reflash state of the previous stage</param>
        /// <returns>The output action data of this State</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = Localization.NAME_OF_METHOD_EXECUTE_ACTION;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                var arguments = new List<Common.Models.Argument>
                {
                    new Common.Models.Argument { Name = Localization.ACTION_DATA, Value = inputActionData, Type = Localization.IACTION_DATA }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.INFORMATION, Localization.ENTERING, TAG, methodName, arguments));
            }
            // Starting is reported before the input is checked, so it is sent even when the
            // previous stage failed.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                    FlashingStateStatus.Starting, 0, 100));

            // Runs the base action on a pool thread and blocks that thread on Result. A failure
            // there surfaces as an AggregateException.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // The input must be an ECUFlashStateActionData. A null input or a different type makes
            // the as-cast null, and reading Status throws.
            FlashServiceErrorCodes code =
                (inputActionData as ECUFlashStateActionData).Status;
            if (FlashServiceErrorCodes.NoError == code)
            {
                // Relies on the input being a SolmezaSCMFlashStateActionData; with any other type
                // the as-cast yields null and this line throws.
                // The handler is subscribed before the starting state is read from the input, and
                // the input state is taken only if no update has already ended the boot stage.
                _raptorReflashService.ProgressChanged += RaptorReflashService_ProgressChanged;
                lock (_manualResetEvent)
                {
                    if (!_manualResetEvent.WaitOne(0))
                    {
                        _reflashState = (inputActionData as SolmezaSCMFlashStateActionData).CurrentState;
                    }
                }
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                        FlashingStateStatus.Progress, 0, 100));

                // Polls every 100 ms rather than blocking indefinitely, so a state change made by
                // the handler is still seen if Set ran before this loop started or after a
                // previous Reset. Any state other than Boot or Started ends the wait; the loop has
                // no timeout of its own.
                while (_reflashState == ReflashState.Boot || _reflashState == ReflashState.Started)
                {
                    _manualResetEvent.WaitOne(100);
                }
                // Unsubscribed before the result is checked, so later updates from the service
                // cannot change _reflashState after the loop has exited.
                _raptorReflashService.ProgressChanged -= RaptorReflashService_ProgressChanged;
                // Reset so that a later run of this state, which reuses the same event, does not
                // find it already signalled.
                _manualResetEvent.Reset();
                // Only Failed is mapped to an error here; any other state that ends the wait is
                // treated as success.
                if (ReflashState.Failed == _reflashState)
                {
                    code = FlashServiceErrorCodes.FlashingWorkflowFailed_E_RDR;
                }

                if (FlashServiceErrorCodes.NoError == code)
                {
                    _outputActionData = new SolmezaSCMFlashStateActionData
                    {
                        CurrentState = _reflashState,
                        Status = code,
                    };
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                        FlashingStateStatus.Success, 100, 100));

                }
                else
                {
                    OnErrorTransitToCompleteState(code);
                }
            }
            else
            {
                OnErrorTransitToCompleteState(code);
            }
            // This is written unconditionally, unlike the guarded entry log. On the error path it
            // reports whatever _outputActionData held before.
            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.INFORMATION, Localization.LEAVING, TAG, methodName, null,
                        new ReturnValue { Value = _outputActionData, Type = Localization.IACTION_DATA }));

            return _outputActionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaptorReflashService_ProgressChanged(object sender, ReflashEventArgs e)
        {
            var methodName = Localization.NAME_OF_METHOD_INFO;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                var arguments = new List<Common.Models.Argument>
                {
                    new Common.Models.Argument { Name = Localization.INFO, Value = e, Type = Localization.REFLASHEVENTARGS }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.INFORMATION, Localization.ENTERING, TAG, methodName, arguments));
            }
            // Runs on whichever thread the service raises ProgressChanged on, and is read by the
            // polling loop in ExecuteAction.
            lock (_manualResetEvent)
            {
                _reflashState = e.State;
                // Boot and Started are the only states that keep the step waiting, matching the loop
                // condition in ExecuteAction.
                if (_reflashState != ReflashState.Boot && _reflashState != ReflashState.Started)
                {
                    // Unblock the thread waiting on the reset event
                    _manualResetEvent.Set();
                }
            }
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.INFORMATION, Localization.LEAVING, TAG, methodName));
        }

        #endregion
    }
}
