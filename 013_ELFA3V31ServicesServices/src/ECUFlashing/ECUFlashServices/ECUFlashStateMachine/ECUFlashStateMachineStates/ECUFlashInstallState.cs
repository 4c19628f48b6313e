/*
 * Runs the install step of the flashing state machine, which transfers the flash file's segments
 * to the device. It first raises a Start progress event and lets the base state's action finish,
 * then calls TransferSegments. TransferSegments drives the ELFA3_V3_1DataService transfer and
 * passes each progress report on as an Updated event. The last report decides the outcome: success
 * raises a Completed event, while failure maps the failed step to a FlashServiceErrorCodes value
 * and passes it to OnErrorTransitToCompleteState. In both cases _outputActionData is returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    using global::System;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Threading.Tasks;
    using BaseServices.Services;
    using BaseServices.Services.ECUFlashing.DataServices;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using Common;
    using DiagnosticFrameworkStateMachine;

    /// <summary>
    /// Class internally used by ECUFlashStateMachine
    /// Install state that transfers the segments
    /// </summary>
    public class ECUFlashInstallState : ECUFlashBaseState
    {
        /// <summary>
        /// Holds the name of the declaring type, set once in the constructor and used only to tag
        /// log messages.
        /// </summary>
        private string _sourceClass;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashInstallState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            // NoInlining keeps GetCurrentMethod resolving to this constructor, so
            // DeclaringType.Name yields ECUFlashInstallState rather than a caller's type.
            _sourceClass = MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = "ExecuteAction";

            // Checks the log level first so the message string is only built when detailed debug
            // logging is enabled.
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DbgDetails))
            {
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DbgDetails, "Called", _sourceClass, methodName, null, null, null), LogLevel.DbgDetails);
            }

            // Reports 0 bytes done out of the flash file reader's total size before any transfer
            // work begins.
            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Start, 0, this.FlashFileReader.TotalDataSize, null));

            // The base action runs on a pool task that blocks on its Result there, and it is
            // awaited before the transfer starts, so the base work always completes first.
            Task<IActionData> taskReturn = Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            await taskReturn;

            // The 2500 ms timeout is typed as short, which is enough because it stays below the
            // short maximum of 32767.
            Task<ITransferSegmentsResultDataOM> transferSegmentsTask = Task.Factory.StartNew(() => TransferSegments(2500).Result);
            await transferSegmentsTask;

            FlashServiceErrorCodes _errorCode;
            // This is the last progress report delivered by the data service callback, not a
            // separate final result.
            ITransferSegmentsResultDataOM resultData = transferSegmentsTask.Result;
            if (resultData != null)
            {
                if (resultData.Status)
                {
                    // On success, reports transferred equal to the transfer total, for example
                    // 4096 of 4096.
                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Updated, resultData.TotalDataSizeToTransfer, resultData.TotalDataSizeToTransfer, null));
                    _errorCode = FlashServiceErrorCodes.Success;
                }
                else
                {
                    // The step at which the transfer stopped selects the error code, and any step
                    // not listed here falls back to the generic TransferSegmentsFailed.
                    switch (resultData.Step)
                    {
                        case TransferSegmentsSteps.InvalidElfFile:
                            _errorCode = FlashServiceErrorCodes.InvalidElfFile;
                            break;
                        case TransferSegmentsSteps.TransferRequest:
                            _errorCode = FlashServiceErrorCodes.TransferRequestFailed;
                            break;
                        case TransferSegmentsSteps.TransferData:
                            _errorCode = FlashServiceErrorCodes.TransferDataFailed;
                            break;
                        case TransferSegmentsSteps.TransferExit:
                            _errorCode = FlashServiceErrorCodes.TransferExitFailed;
                            break;
                        default:
                            _errorCode = FlashServiceErrorCodes.TransferSegmentsFailed;
                            break;
                    }
                }
            }
            else
            {
                // A null result means the callback never reported anything, which is treated as a
                // generic transfer failure.
                _errorCode = FlashServiceErrorCodes.TransferSegmentsFailed;
            }

            if (_errorCode == FlashServiceErrorCodes.Success)
            {
                // The Completed event uses the flash file reader's total rather than the
                // transfer's own total.
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Completed, this.FlashFileReader.TotalDataSize, this.FlashFileReader.TotalDataSize, null));
            }
            else
            {
                OnErrorTransitToCompleteState(_errorCode);
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DbgDetails, "Returned", _sourceClass, methodName, null, new ReturnValue() { Type = "IActionData", Value = _outputActionData }, null), LogLevel.DbgDetails);
            // The same field is returned whether the step succeeded or transitioned on error.
            return _outputActionData;
        }

        /// <summary>
        /// Transfers the segments and reports the transfer progress
        /// </summary>
        /// <param name="timeoutMilliSeconds">Timeout for the transfer</param>
        /// <returns>Result of the last reported progress</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<ITransferSegmentsResultDataOM> TransferSegments(short timeoutMilliSeconds)
        {
            string methodName = "TransferSegments";
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DbgDetails))
            {
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DbgDetails, "Called", _sourceClass, methodName, new List<Argument> { new Argument() { Name = "timeoutMilliseconds" , Value = timeoutMilliSeconds, Type = "short" } }, null, null), LogLevel.DbgDetails);
            }

            // The callback captures and overwrites this variable on every report, so once the task
            // ends it holds the final report, or stays null if none arrived.
            ITransferSegmentsResultDataOM resultData = null;

            // Handle the TransferSegments asynchronously and update the progress event on each reported progress
            Task<bool> task = Task.Factory.StartNew(() => (this._dataService as ELFA3_V3_1DataService).TransferSegments(this.FlashFileReader, timeoutMilliSeconds
                                            , (o) =>
                                            {
                                                    // Trigger the progress change event
                                                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description
                                                                                    , FlashingStateStatus.Updated
                                                                                    , o.TransfferedSoFar
                                                                                    , o.TotalDataSizeToTransfer
                                                                                    , null));

                                                    // This is assigned after the event fires, so
                                                    // listeners see each report before it becomes the
                                                    // stored result.
                                                    resultData = o;
                                            }).Result
                                        );
            // The data service's bool return value is not read, and the outcome is carried only by
            // resultData.
            await task;

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DbgDetails, "Returned", _sourceClass, methodName, null, new ReturnValue() { Type = "IResultData", Value = resultData }, null), LogLevel.DbgDetails);

            // Callers tell success from failure through the Status and Step fields of this object.
            return resultData;
        }
    }
}
