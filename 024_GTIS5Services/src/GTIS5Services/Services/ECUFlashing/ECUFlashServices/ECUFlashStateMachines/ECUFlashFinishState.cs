/*
 * Finishes an ECU flashing job: it reports the end of the job, runs the base state's action, works
 * out which system is attached and then closes the diagnostic session and connection.
 * ExecuteAction drives this sequence. DetectSystem maps the identifiers read from the vehicle to
 * the Id of a supported module. CloseConnection switches the session, asks for a key cycle when
 * the incoming status allows it, and tears down the data and comm services. The identification
 * result and system Id are attached as ConnectionResult to the returned action data on both the
 * success and the error path. Identification is done before CloseConnection, which closes the comm
 * service that identification is given.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using GTIS5Services.Services.Features;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    using Models = Common.Models;

    /// <summary>
    /// Closing state of the flashing state machine; its result code comes from the cleanup, not
    /// from the status of earlier states.
    /// </summary>
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        /// <summary>
        /// Read in a field initializer, so it resolves to this class's name; used as the class
        /// label in every log message here.
        /// </summary>
        private readonly string _className = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        protected readonly IApplicationMetadataService _applicationMetadataService;
        protected readonly ICommService _commService;
        /// <summary>
        /// Passed to system identification, and its SystemId is the fallback answer when no
        /// identifiers were provided.
        /// </summary>
        protected Controller _controller;

        public ECUFlashFinishState(Controller controller, 
                ICommService commService,
                IDataService dataService,
                IApplicationMetadataService applicationMetadataService,
                ProgressType progressType,
                string description = "",
                List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _controller = controller;
                _commService = commService;
                _applicationMetadataService = applicationMetadataService;
        }

        public override async Task<IActionData> ExecuteAction(
                    IActionData inputActionData = null)
        {
            string methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;

            // The argument list is only built when trace logging is enabled, so the allocation is
            // skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Models.Argument> argList = new List<Models.Argument>()
                {
                    new Models.Argument
                    {
                        Name = "inputActionData",
                        Value = inputActionData,
                        Type = "IActionData",
                    },
                };

                MsgLogger.Instance.WriteLine(
                    Models.Conversions.BuildLogMsg(
                        LogLevel.Trace,
                        "ECUFlashing.ECUFlashServices",
                        _className,
                        methodName,
                        argList),
                    LogLevel.Trace);
            }

            // Progress runs 0 to 100 with no extra payload; STOP_OF_JOB marks the end of the
            // flashing work before cleanup starts.
            TriggerProgressChangedEvent(
                new FlashingProgressEventArgs(
                    _description,
                    FlashingStateStatus.STOP_OF_JOB,
                    0,
                    100,
                    null));

            // The base action is run on a pool thread and awaited, but its returned action data is
            // discarded.
            await Task.Factory.StartNew(() =>
            {
                return base.ExecuteAction(inputActionData).Result;
            });

            List<string> detectedIdentifiers = null;
            // Passing true and reading detectedIdentifiers through the out parameter gives
            // DetectSystem the raw identifiers to match against product metadata.
            SystemIdentifierMatchResult systemIdentifierMatchResult = 
                VehicleSystemIdentifierValidator.Instance.IdentifySystem(_controller, _commService, out detectedIdentifiers, true);

            string systemId = DetectSystem(systemIdentifierMatchResult, detectedIdentifiers);

            // The incoming status defaults to Success when there is no ECUFlashStateActionData; it
            // only decides whether CloseConnection shows the key-cycle prompt.
            FlashServiceErrorCodes errCode = await Task.Factory.StartNew(() =>
            {
                FlashServiceErrorCodes status = FlashServiceErrorCodes.Success;
                ECUFlashStateActionData stateActionData = inputActionData as ECUFlashStateActionData;
                if (stateActionData != null)
                {
                    status = stateActionData.Status;
                }

                // Blocking on Result is acceptable here because this lambda already runs on a pool
                // thread, not the caller's context.
                return CloseConnection(status).Result;
            });

            // errCode is Success unless the key cycle timed out or cleanup threw, so a failing
            // input status can still end on this branch.
            if (errCode == FlashServiceErrorCodes.Success)
            {
                TriggerProgressChangedEvent(
                    new FlashingProgressEventArgs(
                        _description,
                        FlashingStateStatus.COMPLETED,
                        0,
                        100,
                        null));

                // A fresh action data object carries Success as its status, since errCode is
                // Success on this branch.
                if (inputActionData == null)
                {
                    inputActionData = new ECUFlashStateActionData
                    {
                        Status = errCode                        
                    };
                }

                (inputActionData as ECUFlashStateActionData).ConnectionResult = 
                    new Tuple<SystemIdentifierMatchResult, string>(
                        systemIdentifierMatchResult, 
                        systemId);

                // Unlike the argument log, the return-value log is not guarded by CanLogMsg; the
                // level is handed to WriteLine instead.
                MsgLogger.Instance.WriteLine(
                    Models.Conversions.BuildLogMsg(
                        LogLevel.Trace,
                        "ECUFlashing.ECUFlashServices",
                        _className,
                        methodName,
                        null,
                        new ReturnValue
                        {
                            Type = "IActionData",
                            Value = inputActionData
                        }),
                    LogLevel.Trace);

                return inputActionData;
            }
            else
            {
                // Error path: the state machine is sent to its complete state with the cleanup
                // code before the output data is filled in.
                OnErrorTransitToCompleteState(errCode);

                // Ensures there is an object to attach ConnectionResult to, so the caller gets the
                // identification result even on failure.
                if (_outputActionData == null)
                {
                    _outputActionData = new ECUFlashStateActionData();
                }

                (_outputActionData as ECUFlashStateActionData).ConnectionResult =
                    new Tuple<SystemIdentifierMatchResult, string>(
                        systemIdentifierMatchResult,
                        systemId);

                // Logged at Info rather than Trace so failures show up at the usual log level.
                MsgLogger.Instance.WriteLine(
                    Models.Conversions.BuildLogMsg(
                        LogLevel.Info,
                            "ECUFlashing.ECUFlashServices",
                            _className,
                            methodName,
                            null,
                        new ReturnValue
                        {
                            Type = "IActionData",
                            Value = _outputActionData
                        }),
                        LogLevel.Info);

                return _outputActionData;
            }
        }

        /// <summary>
        /// Returns the Id of the first supported module whose hexadecimal identifier appears inside
        /// any detected identifier, or the controller's SystemId when the vehicle reported none.
        /// </summary>
        private string DetectSystem(
                SystemIdentifierMatchResult systemIdentificationResult,
                List<string> detectedIdentifiers)
        {
            string methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Models.Argument> argList = new List<Models.Argument>()
                {
                    new Models.Argument
                    {
                        Name = "systemIdentificationResult",
                        Value = systemIdentificationResult,
                        Type = "SystemIdentifierMatchResult",
                    },
                    new Models.Argument
                    {
                        Name = "detectedIdentifiers",
                        Value = detectedIdentifiers,
                        Type = "List<string>",
                    },
                };

                MsgLogger.Instance.WriteLine(
                    Models.Conversions.BuildLogMsg(
                        LogLevel.Trace,
                        "ECUFlashing.ECUFlashServices",
                        _className,
                        methodName,
                        argList),
                    LogLevel.Trace);
            }

            // With no identifiers there is nothing to match, so the controller's SystemId is
            // returned as is, and it may be null; the log shows null as an empty string.
            if (systemIdentificationResult == SystemIdentifierMatchResult.NO_IDENTIFIERS_PROVIDED)
            {
                MsgLogger.Instance.WriteLine(
                    Models.Conversions.BuildLogMsg(
                        LogLevel.Trace,
                        "ECUFlashing.ECUFlashServices",
                        _className,
                        methodName,
                        null,
                        new ReturnValue
                        {
                            Type = "string",
                            Value = _controller?.SystemId ?? ""
                        }),
                    LogLevel.Trace);

                return _controller?.SystemId;
            }

            // Only products in the MODULE category take part, and their order in the metadata
            // decides which match wins.
            List<SupportedProductProperties> gtis5Supports = _applicationMetadataService.GetSupportedProducts().Where(o => o.ProductCategory.Equals("MODULE")).ToList();
            // Stays empty if no product has hexadecimal identifiers; if identifiers are checked
            // but none match, FirstOrDefault leaves it null, so callers see null or empty for no
            // match.
            string detectedSystem = "";

            foreach (SupportedProductProperties support in gtis5Supports)
            {
                // The type comparison is case-insensitive through ToUpper; products without ECU
                // identification data are skipped.
                List<Identifier> identifiers = support.ECU?.Identifications?.Identifiers?.Where(o => o.Type.ToUpper() == "HEXADECIMAL").ToList();
                if (identifiers != null)
                {
                    foreach (var identifier in identifiers)
                    {
                        // A substring match: a detected identifier "0x1A2B3C" matches a metadata
                        // value "1A2B", so the first detected identifier containing the value
                        // counts.
                        detectedSystem = detectedIdentifiers.FirstOrDefault(o => o.Contains(identifier.Value));
                        if (!string.IsNullOrWhiteSpace(detectedSystem))
                        {
                            // The matched identifier text is replaced by the product Id, which is
                            // what callers receive.
                            detectedSystem = support.Id;
                            break;
                        }
                    }
                }

                // Leaves the outer loop as well once a product matched, so later products cannot
                // override it.
                if (!string.IsNullOrWhiteSpace(detectedSystem))
                {
                    detectedSystem = support.Id;
                    break;
                }
            }        

            MsgLogger.Instance.WriteLine(
                Models.Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    "ECUFlashing.ECUFlashServices",
                    _className,
                    methodName,
                    null,
                    new ReturnValue
                    {
                        Type = "string",
                        Value = detectedSystem
                    }),
                LogLevel.Trace);

            return detectedSystem;
        }

        /// <summary>
        /// Returns Success, ErrorKeyOffTimeout when the user did not complete the key cycle, or
        /// ErrorUnkown when any step in the try block threw.
        /// </summary>
        private async Task<FlashServiceErrorCodes> CloseConnection(
                FlashServiceErrorCodes errorCode)
        {
            string methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Models.Argument> argList = new List<Models.Argument>()
                {
                    new Models.Argument
                    {
                        Name = "errorCode",
                        Value = errorCode,
                        Type = "FlashServiceErrorCodes",
                    },
                };

                MsgLogger.Instance.WriteLine(
                    Models.Conversions.BuildLogMsg(
                        LogLevel.Trace,
                        "ECUFlashing.ECUFlashServices",
                        _className,
                        methodName,
                        argList),
                    LogLevel.Trace);
            }

            // STARTED is reported both before and after cleanup, with the same 0 to 100 range.
            TriggerProgressChangedEvent(
                new FlashingProgressEventArgs(
                    _description,
                    FlashingStateStatus.STARTED,
                    0,
                    100,
                    null));

            FlashServiceErrorCodes cleanupResultCode = FlashServiceErrorCodes.Success;

            // Any exception here, from the session switch, the key cycle or the teardown, is
            // turned into ErrorUnkown and ends the remaining steps in the block.
            try
            {
                (_dataService as GTIS5DataService).SetSession(SessionType.TYPE3, 2000, 0, 1000);

                // The key cycle is only requested when flashing succeeded or merely skipped block
                // or VIN writing; other error codes go straight to teardown.
                if (errorCode == FlashServiceErrorCodes.Success ||
                    errorCode == FlashServiceErrorCodes.SkippedBlocksWritingList ||
                    errorCode == FlashServiceErrorCodes.SkippedVinBlockWriting)
                {
                    // ShowKeyCycle uses the DataService's own CommService with 30 as its argument
                    // and the DIDs from the data service; false means the key was not cycled.
                    bool wasKeyOn = await Task.Factory.StartNew(() =>
                    {
                        return KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService, 30, _dataService.GetKeyCycleTimeParameterDIDs()).Result;
                    });

                    // A key-off timeout is recorded but does not stop the teardown that follows.
                    if (!wasKeyOn)
                    {
                        cleanupResultCode = FlashServiceErrorCodes.ErrorKeyOffTimeout;
                    }
                }

                // Teardown runs before the comm connection is closed; the pair is executed twice
                // in the same order.
                _dataService.Teardown();
                _commService.CloseConnection();

                _dataService.Teardown();
                _commService.CloseConnection();
            }
            catch
            {
                cleanupResultCode = FlashServiceErrorCodes.ErrorUnkown;
            }

            TriggerProgressChangedEvent(
                new FlashingProgressEventArgs(
                    _description,
                    FlashingStateStatus.STARTED,
                    0,
                    100,
                    null));

            MsgLogger.Instance.WriteLine(
                Models.Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    "ECUFlashing.ECUFlashServices",
                    _className,
                    methodName,
                    null,
                    new ReturnValue
                    {
                        Type = "FlashServiceErrorCodes",
                        Value = cleanupResultCode
                    }),
                LogLevel.Trace);

            // The incoming errorCode is never returned; only the cleanup outcome is.
            return cleanupResultCode;
        }
    }
}
