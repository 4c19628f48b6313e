/*
 * Runs the install step of an ECU flashing state machine. It raises a Started progress event, runs
 * the base state's action, then sends the flash file's segments through the data service on a
 * background task, passing each transfer callback on as an InProgress event. The last callback's
 * result decides the outcome: success raises Completed with the file's total size, while a null
 * result or a failed step becomes a flash error code handed to the error transition. Both methods
 * log their arguments when debug logging is on and always log what they return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;

namespace SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashInstallState : ECUFlashBaseState
    {
        private string _fileName = "ECUFlashInstall.cs";
        private const string Subsystem = "ECUFlashing";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashInstallState(IDataService dataService, ProgressType progressType, String description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async override Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            const string _methodName = "ExecuteAction";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Subsystem, _fileName, _methodName, arguments));
            }

            // Progress starts at 0 of the flash file's total size, the same total that the
            // Completed event reports later.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0, FlashFileReader.TotalDataSize));

            // The base action must finish before any segment is sent. Its own result is discarded,
            // and the blocking .Result waits on a pool thread rather than on the caller.
            await Task.Factory.StartNew(() =>
            {
                return base.ExecuteAction(inputActionData).Result;
            });

            var flasherrorCode = FlashServiceErrorCodes.NoError;
            // Task to transfer segments (function calls are blocking)
            var transferSegmentsResult = await Task.Factory.StartNew(() =>
            {
                // The timeout is an Int16, so values above 32767 ms cannot be passed; 2500 fits.
                return TransferSegments(2500).Result;
            });

            // TransferSegments only sets its result inside the progress callback, so null means
            // the service never reported any progress.
            if (transferSegmentsResult == null)
            {
                flasherrorCode = FlashServiceErrorCodes.TransferDataError;
            }
            else if (transferSegmentsResult.Status)
            {
                // On success the bar is pushed to full, using the transfer's own total for both
                // values, before Completed is raised below.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, transferSegmentsResult.TotalDataSizeToTransfer, transferSegmentsResult.TotalDataSizeToTransfer));
            }
            else
            {
                // The step at which the transfer stopped picks the error code. Any step not listed
                // here falls to TransferDataError.
                switch(transferSegmentsResult.Step)
                {
                    case TransferSegmentsSteps.ClearingSPRAMifrefused:
                        flasherrorCode = FlashServiceErrorCodes.RequestIfRefused;
                        break;
                    case TransferSegmentsSteps.EnablingSuppressPositiveResponse:
                        flasherrorCode = FlashServiceErrorCodes.ControlAccessNotEnabled;
                        break;
                    case TransferSegmentsSteps.EnablingNormalCommunicationMessages:
                        flasherrorCode = FlashServiceErrorCodes.NormalCommunicationNotEnabled;
                        break;
                    case TransferSegmentsSteps.Unknown:
                        flasherrorCode = FlashServiceErrorCodes.UnknownError;
                        break;
                    default:
                        flasherrorCode = FlashServiceErrorCodes.TransferDataError;
                        break;
                }
            }

            // The error code is still NoError only when the last result reported a true Status.
            if (flasherrorCode == FlashServiceErrorCodes.NoError)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, FlashFileReader.TotalDataSize, FlashFileReader.TotalDataSize));
            }
            else
            {
                // On failure no Completed event is raised; only the error path runs.
                OnErrorTransitToCompleteState(flasherrorCode);
            }

            ReturnValue arg = new ReturnValue { Type = "IActionData", Value = _outputActionData };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Subsystem, _fileName, _methodName, null, arg));

            // _outputActionData is not set in this class, so the same field is returned on both
            // the success and the error path.
            return _outputActionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<ITransferSegmentsResultDataOM> TransferSegments(Int16 timeoutMilliSeconds)
        {
            const string _methodName = "TransferSegments";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "Int16" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Subsystem, _fileName, _methodName, arguments));
            }

            // This stays null if the callback never fires, which ExecuteAction treats as a
            // transfer error.
            ITransferSegmentsResultDataOM result = null;

            // Transfer segments; the progress callback keeps the latest transfer result
            await Task.Factory.StartNew(() =>
            {
                // The cast to CYLADORDataService yields null for any other IDataService, so this
                // state needs that service type.
                return (_dataService as CYLADORDataService).TransferSegments(FlashFileReader, timeoutMilliSeconds, e =>
                {
                    // Each callback overwrites result. Reports of 1000 and then 2000 bytes leave
                    // the 2000-byte one, so its Status and Step become the final outcome.
                    var transferData = e;
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, transferData.TransfferedSoFar, transferData.TotalDataSizeToTransfer));
                    result = transferData;
                }).Result;
            });

            // This log line is written even when debug logging is off.
            ReturnValue arg = new ReturnValue { Type = "ITransferSegmentsResultDataOM", Value = result };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Subsystem, _fileName, _methodName, null, arg));

            return result;
        }
    }
}
