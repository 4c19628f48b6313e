/*
 * Runs the last state of ECU flashing, reporting progress as Started, then Ongoing twice, then
 * Completed on success. The base action runs first, and then, on a worker thread, the incoming
 * status decides whether a key cycle is requested before the data service is torn down and the
 * comm connection is closed. If finishing returns NoError, the input status is passed on.
 * Otherwise the error goes to OnErrorTransitToCompleteState, and the status is read back from
 * _outputActionData. Every task is blocked on through Result, so each step ends before the next
 * one starts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.DialogService;
using Common;
using Common.Constants;
using Common.Models;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using System.Runtime.CompilerServices;

namespace SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        /// <summary>
        /// Used only to close the connection at the end of FinishFlashing.
        /// </summary>
        private readonly ICommService _commService;
        private string _className = nameof(ECUFlashFinishState);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashFinishState(ICommService commService, IDataService dataService,
            ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
                : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = ErrorLogging.MethodHelper.GetActualAsyncMethodName();

            // The argument list is built only when verbose logging is enabled, so a normal run
            // skips that work.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = "inputActionData",
                        Value = inputActionData,
                        Type = IntrospectionConstants.ActionData
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.VERBOSE, GetType().Name, _className, methodName, arguments), LogLevel.VERBOSE);
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));

            // The base action's returned data is discarded. Awaiting it only guarantees that the
            // base work has finished before flashing is wrapped up.
            await Task.Factory.StartNew(() =>
            {
                return base.ExecuteAction(inputActionData).Result;
            });

            Task<FlashServiceErrorCodes> task = Task.Factory.StartNew(() =>
            {
                FlashServiceErrorCodes stateError = FlashServiceErrorCodes.NoError;
                // Null input, or input of another type, leaves stateError at NoError, so a key
                // cycle is still requested.
                ECUFlashStateActionData actionData = inputActionData as ECUFlashStateActionData;
                if (!ReferenceEquals(actionData, null))
                {
                    stateError = actionData.Status;
                }

                // Blocking here is on a pool thread. FinishFlashing's own try/catch turns failures
                // during the key cycle or shutdown into GeneralDeviceError instead of letting them
                // throw.
                return FinishFlashing(stateError).Result;
            });

            FlashServiceErrorCodes errorCode = await task;

            ECUFlashStateActionData outputState = null;

            // An incoming error also lands here. For example, input Status X skips the key cycle
            // and shuts down, so FinishFlashing returns NoError. The state then reports Completed
            // and passes X on.
            if (errorCode == FlashServiceErrorCodes.NoError)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed));

                // On success, the input status is passed on unchanged; input of another type
                // passes on NoError. With no input, null is returned and an error is logged.
                if (!ReferenceEquals(inputActionData, null))
                {
                    outputState = new ECUFlashStateActionData()
                    {
                        Status = (inputActionData as ECUFlashStateActionData)?.Status ?? FlashServiceErrorCodes.NoError
                    };
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                        LogLevel.ERROR, "Invalid state exit action data, it should be the same as the state enter data",
                            _className, methodName), LogLevel.ERROR);
                }
            }
            else
            {
                // This class never assigns _outputActionData itself, so the error status returned
                // below comes from whatever the base class holds after this call.
                OnErrorTransitToCompleteState(errorCode);

                if (!ReferenceEquals(_outputActionData, null))
                {
                    ECUFlashStateActionData errorData = new ECUFlashStateActionData()
                    {
                        Status = (_outputActionData as ECUFlashStateActionData).Status
                    };

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                        GetType().Name, _className, methodName,
                            null, new ReturnValue() { Value = errorData, Type = IntrospectionConstants.ActionData }), LogLevel.VERBOSE);

                    outputState = errorData;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                        LogLevel.ERROR, "No error action data to be passed over to error exit state",
                            _className, methodName), LogLevel.ERROR);
                }
            }

            return outputState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> FinishFlashing(FlashServiceErrorCodes errorCode)
        {
            string methodName = ErrorLogging.MethodHelper.GetActualAsyncMethodName();

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = "errorCode",
                        Value = errorCode,
                        Type = IntrospectionConstants.EcuFlashingError
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.VERBOSE, GetType().Name, _className, methodName, arguments), LogLevel.VERBOSE);
            }

            // Marks the start of shutdown work, after the Started event from ExecuteAction.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing));

            FlashServiceErrorCodes functionError = FlashServiceErrorCodes.NoError;

            try
            {
                // A key cycle is requested only when earlier states reported no error. With an
                // incoming error, the connection is just closed, and that error is not returned
                // from here.
                if (errorCode == FlashServiceErrorCodes.NoError)
                {
                    Task<bool> task = Task.Factory.StartNew(() =>
                    {
                        return RequestKeyCycle();
                    });

                    await task;

                    bool result = task.Result;

                    if (result == false)
                    {
                        // A false from the key-cycle request becomes UnexpectedEvent. Teardown and
                        // closing still run after it.
                        functionError = FlashServiceErrorCodes.UnexpectedEvent;
                    }
                }

                // The data service is torn down before the connection closes. An exception from
                // the key-cycle request skips both steps.
                _dataService.Teardown();

                _commService.CloseConnection();
            }
            catch
            {
                // The logged value is the one held before the overwrite below, so it is NoError or
                // UnexpectedEvent rather than GeneralDeviceError.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR,
                    GetType().Name, _className, methodName,
                        null, new ReturnValue() { Value = functionError, Type = IntrospectionConstants.EcuFlashingError }), LogLevel.ERROR);

                // Any exception, including one from teardown or closing, ends as
                // GeneralDeviceError. ExecuteAction then routes this to the error branch.
                functionError = FlashServiceErrorCodes.GeneralDeviceError;
            }

            // A second Ongoing event is raised whether or not the try block succeeded.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.VERBOSE, GetType().Name, _className, methodName,
                    null, new ReturnValue() { Value = functionError, Type = IntrospectionConstants.EcuFlashingError }), LogLevel.VERBOSE);

            return functionError;
        }

        /// <summary>
        /// Called on a worker thread from FinishFlashing, this blocks until the key-cycle dialog's
        /// task completes. It passes the comm service held by the data service, the value 30, and
        /// the key-cycle time DIDs from the data service. The returned bool is what FinishFlashing
        /// checks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RequestKeyCycle()
        {
            // Request key cycle
            return KeyCycleService.Instance.ShowKeyCycle(
                (_dataService as DataService).CommService,
                30, _dataService.GetKeyCycleTimeParameterDIDs()).Result;
        }
    }
}
