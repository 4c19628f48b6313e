/*
 * Ends a flashing run and closes the ECU link. It reports started, runs the shared base-state
 * action on a pool thread, then closes the connection using the status carried in the input action
 * data. Closing switches to the extended session, asks the user to key-cycle only if flashing
 * ended without error, then tears down the data service and closes the comm link. A clean close
 * reports executed and returns the input data unchanged. Any error code goes to the base error
 * transition, and the base output data is returned.
 */
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using ELFA3_V3_1Services.ELFA3_V3_1;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        /// <summary>
        /// The comm link that CloseConnection shuts after the data service is torn down.
        /// </summary>
        private readonly ICommService _commService;
        private readonly string _instanceName;

        public ECUFlashFinishState(ICommService commService, IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = default(List<IState>)) : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
            _instanceName = GetType().Name;
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = "Finish...";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.kDebug))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.kDebug, "Executing", _instanceName, methodName, (List<Argument>)null, (ReturnValue)null, (Exception)null), LogLevel.kDebug);
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kStarted, 0.0, 100.0, (IResultData)null));
            // Runs the base action on a pool thread that blocks on .Result, and discards the
            // action data it returns.
            await Task.Factory.StartNew<IActionData>(() => BaseExecuteAction(inputActionData).Result);
            FlashServiceErrorCodes errorCode = await Task.Factory.StartNew<FlashServiceErrorCodes>(() =>
            {
                // Stays kNoError when the input is null or not ECUFlashStateActionData, so a
                // missing status counts as a successful flash and leads to the key-cycle prompt.
                FlashServiceErrorCodes status = FlashServiceErrorCodes.kNoError;
                if (inputActionData is ECUFlashStateActionData ecuFlashStateActionData)
                    status = ecuFlashStateActionData.Status;
                return CloseConnection(status).Result;
            });
            if (errorCode == FlashServiceErrorCodes.kNoError)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kExecuted, 0.0, 100.0, (IResultData)null));
                // On success the caller's input data is returned rather than _outputActionData,
                // and the exit log entry is skipped.
                return inputActionData;
            }
            OnErrorTransitToCompleteState(errorCode);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.kDebug, "Exiting", _instanceName, methodName, (List<Argument>)null, new ReturnValue()
            {
                Type = "IActionData",
                Value = (object)_outputActionData
            }, (Exception)null), LogLevel.kDebug);
            return _outputActionData;
        }

        private async Task<FlashServiceErrorCodes> CloseConnection(FlashServiceErrorCodes errorCode)
        {
            string methodName = "CloseConnection...";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.kDebug))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument()
                {
                    Name = "errorCode",
                    Value = (object)errorCode,
                    Type = "FlashServiceErrorCodes"
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.kDebug, "Executing", _instanceName, methodName, args, (ReturnValue)null, (Exception)null), LogLevel.kDebug);
            }
            // Completed is raised here and again at the end, so listeners see it twice per close.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kCompleted, 0.0, 100.0, (IResultData)null));
            FlashServiceErrorCodes result = FlashServiceErrorCodes.kNoError;
            try
            {
                (_dataService as ELFA3_V3_1DataService).SetSession(SessionType.kExtended, 2000, 0u, 1000);
                // A failed key-cycle dialog only changes the result, and teardown and close still
                // run afterwards.
                if (errorCode == FlashServiceErrorCodes.kNoError)
                {
                    if (!await Task.Factory.StartNew<bool>(new Func<bool>(ShowKeyCycleDialog)))
                        result = FlashServiceErrorCodes.kKeyCycleFailed;
                }
                _dataService.Teardown();
                _commService.CloseConnection();
            }
            catch
            {
                // Any exception from the session switch, dialog, teardown or close ends here,
                // replacing a kKeyCycleFailed set earlier.
                result = FlashServiceErrorCodes.kCloseConnectionFailed;
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.kCompleted, 0.0, 100.0, (IResultData)null));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.kDebug, "Exiting", _instanceName, methodName, (List<Argument>)null, new ReturnValue()
            {
                Type = "FlashServiceErrorCodes",
                Value = (object)result
            }, (Exception)null), LogLevel.kDebug);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task<IActionData> BaseExecuteAction(IActionData inputActionData)
        {
            return base.ExecuteAction(inputActionData);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShowKeyCycleDialog()
        {
            // Blocks on the key-cycle service, passing the data service's comm link, 30u and the
            // key-cycle-time DIDs. The data service must be a DataService.
            return KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService, 30u, _dataService.GetKeyCycleTimeParameterDIDs()).Result;
        }
    }
}
