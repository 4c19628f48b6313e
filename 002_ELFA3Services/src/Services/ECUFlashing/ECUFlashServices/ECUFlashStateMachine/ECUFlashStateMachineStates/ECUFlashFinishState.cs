/*
 * Runs the closing step of a flashing state machine, reporting STARTED, IN_PROGRESS and FINISHED
 * progress along the way. ExecuteAction runs the base action, then CloseConnection.
 * CloseConnection either passes an earlier error status through or waits on KeyCycleService. After
 * a completed key cycle it re-identifies the connected system through
 * VehicleSystemIdentifierValidator and labels it with DetectSystem. On every path that throws no
 * exception, the data service is torn down and the comm connection is closed. The outcome travels
 * back as an ECUFlashStateActionData whose Status decides between returning directly and the error
 * transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;
using MetadataServices.Models;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashFinishState: ECUFlashBaseState
    {
        /// <summary>
        /// Cached type name, passed to every log message so entries show the concrete state class.
        /// </summary>
        private readonly string _className;
        private readonly ICommService _commService;
        /// <summary>
        /// Source of SystemId when identification reports MATCH_FOUND, and passed to the identifier
        /// validator.
        /// </summary>
        private readonly Controller _controller;
        /// <summary>
        /// Supplies the supported-product list that DetectSystem searches when no direct match was
        /// found.
        /// </summary>
        private readonly IApplicationMetadataService _applicationMetadataService;

        public ECUFlashFinishState(Controller controller, IDataService dataService, ICommService commService, IApplicationMetadataService applicationMetadataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null) 
            : base(dataService, progressType, description, possibleNextStates)
        {
            _className = GetType().Name;
            _commService = commService;
            _controller = controller;
            _applicationMetadataService = applicationMetadataService;
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = "ExecuteAction";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,LoggingGroup.STANDARD, _className, methodName, null), LogLevel.VERBOSE);
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.STARTED, 0, 100));

            // The base action's result is discarded; it runs on a pool thread and blocks there on
            // Result, so it finishes before the connection is closed.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // The input is cast with 'as', so any input that is not ECUFlashStateActionData
            // reaches CloseConnection as null and is treated like a NO_ERROR input.
            var completeTransited = await Task.Factory.StartNew(() => CloseConnection(inputActionData as ECUFlashStateActionData).Result);
            // Only a non-null result with NO_ERROR counts as success and is returned as is,
            // ConnectionResult included.
            if (completeTransited != null && completeTransited.Status == FlashServiceErrorCodes.NO_ERROR)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.FINISHED, 0, 100));
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.VERBOSE, LoggingGroup.STANDARD, _className, methodName,
                        null, new ReturnValue {Type = "ECUFlashStateActionData", Value = completeTransited}),
                    LogLevel.VERBOSE);
                return completeTransited;
            }
            // Any other status, including key-cycle timeout or an exception caught in
            // CloseConnection, goes through the base error transition before an output is chosen.
            OnErrorTransitToCompleteState(completeTransited.Status);
            if (_outputActionData != null)
            {
                // Only the status is copied from the base's output, so the caller gets no
                // ConnectionResult on this path.
                var output = new ECUFlashStateActionData {Status = (_outputActionData as ECUFlashStateActionData).Status};
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.VERBOSE, LoggingGroup.STANDARD, _className, methodName, null,
                        new ReturnValue {Type = "ECUFlashStateActionData", Value = output}), LogLevel.VERBOSE);
                return output;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,LoggingGroup.STANDARD, _className, methodName, null), LogLevel.VERBOSE);
            return null;
        }

        /// <summary>
        /// Turns an identification result into a system label: the controller's SystemId on a
        /// direct match, otherwise the Id of the first matching SKU product.
        /// </summary>
        private string DetectSystem(SystemIdentifierMatchResult systemIdentificationResult, List<string> detectedIdentifiers)
        {
            var methodName = "DetectSystem";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument>
                {
                    new Argument{ Name = "systemIdentificationResult", Value = systemIdentificationResult, Type = "SystemIdentifierMatchResult"},
                    new Argument {Name = "detectedIdentifiers", Value = detectedIdentifiers, Type = "List<string>"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,LoggingGroup.STANDARD, _className, methodName, argumentList), LogLevel.VERBOSE);
            }
            if (systemIdentificationResult == SystemIdentifierMatchResult.MATCH_FOUND)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,LoggingGroup.STANDARD, _className, methodName, null, new ReturnValue{Type = "string", Value = _controller?.SystemId ?? ""}), LogLevel.VERBOSE);
                // Returns null when there is no controller, although the log just above records an
                // empty string.
                return _controller?.SystemId;
            }
            // Only products whose category is exactly "SKU" (case-sensitive) are candidates; their
            // list order decides which product wins when several match.
            var list = _applicationMetadataService.GetSupportedProducts()
                .Where(x => x.ProductCategory.Equals("SKU")).ToList();

            var matchedIdentifier = "";
            foreach (var supportProduct in list)
            {
                // Identifier type is compared after upper-casing, so "actual" and "Actual" both
                // pass; products without an ECU, identifications or identifiers are skipped.
                var identifiers = supportProduct.ECU?.Identifications?.Identifiers
                    ?.Where(i => i.Type.ToUpper() == "ACTUAL").ToList();

                if (identifiers != null)
                {
                    foreach (var identifier in identifiers)
                    {
                        // Matching is by substring: a detected identifier "ABC-123" matches a
                        // product identifier with Value "ABC", and the label becomes that
                        // product's Id.
                        matchedIdentifier = detectedIdentifiers.FirstOrDefault(e => e.Contains(identifier.Value));
                        if (!string.IsNullOrWhiteSpace(matchedIdentifier))
                        {
                            matchedIdentifier = supportProduct.Id;
                            break;
                        }
                    }
                }
                  
                // Stops at the first product found. If none matches, the method returns "" when no
                // product has ACTUAL identifiers, or null when the last identifier tried found no
                // match.
                if (!string.IsNullOrWhiteSpace(matchedIdentifier))
                {
                    matchedIdentifier = supportProduct.Id;
                    break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,LoggingGroup.STANDARD, _className, methodName, null, new ReturnValue{Type = "string", Value = matchedIdentifier}), LogLevel.VERBOSE);
            return matchedIdentifier;
        }

        /// <summary>
        /// Produces the step's result and always releases the session unless an exception occurs
        /// first.
        /// </summary>
        private async Task<ECUFlashStateActionData> CloseConnection(ECUFlashStateActionData inputActionData)
        {
            var methodName = "CloseConnection";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument>();
                argumentList.Add(new Argument
                    {Name = "inputActionData", Value = inputActionData, Type = "ECUFlashStateActionData"});
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,LoggingGroup.STANDARD, _className, methodName, argumentList), LogLevel.VERBOSE);
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, 0, 100));

            ECUFlashStateActionData outputObject;
            try
            {
                // Only a non-null input carrying an error status is passed through unchanged; a
                // null input or a NO_ERROR input goes on to the key cycle.
                if (inputActionData != null &&
                    (inputActionData == null || inputActionData.Status != FlashServiceErrorCodes.NO_ERROR))
                    outputObject = new ECUFlashStateActionData() { Status = inputActionData.Status };
                else
                {
                    // Blocks a pool thread until the key-cycle prompt reports completion (true) or
                    // not (false).
                    var keyCycle = await Task.Factory.StartNew(() => ShowKeyCycle());
                    if (keyCycle)
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, 0, 100));
                        List<string> detectedSystemIdentifiers = null;
                        // The out list receives the identifiers read from the system and is handed
                        // to DetectSystem for the product search.
                        var match = VehicleSystemIdentifierValidator.Instance.IdentifySystem(_controller,
                            _commService, out detectedSystemIdentifiers, true);

                        var systemLabel = DetectSystem(match, detectedSystemIdentifiers);
                        // ConnectionResult pairs the raw match result with the label, so a caller
                        // can tell a direct match from a product lookup.
                        outputObject = new ECUFlashStateActionData()
                        {
                            Status = FlashServiceErrorCodes.NO_ERROR,
                            ConnectionResult =  new Tuple<SystemIdentifierMatchResult, string>(match, systemLabel)
                        };
                    }
                    else
                    {
                        outputObject = new ECUFlashStateActionData() {Status = FlashServiceErrorCodes.ERROR_WAITING_KEY_CYCLE_TIMEOUT};
                    }
                }
            
                // Runs after both the pass-through and the key-cycle branches, so the session is
                // released even when an earlier error is reported.
                _dataService.Teardown();
                _commService.CloseConnection();
            }
            catch
            {
                // Any exception, including one from teardown or closing, is reduced to
                // ERROR_FROM_FLASH_SERVICE and the details are not logged; if it occurs before
                // teardown, the connection stays open.
                outputObject = new ECUFlashStateActionData(){Status =FlashServiceErrorCodes.ERROR_FROM_FLASH_SERVICE};
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, 0, 100));
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.VERBOSE, LoggingGroup.STANDARD, _className, methodName, null, new ReturnValue()
                    {
                        Type = "ECUFlashStateActionData",
                        Value = outputObject
                    }), LogLevel.VERBOSE);
            return outputObject;
        }

        /// <summary>
        /// Uses the comm service held by the data service rather than _commService, and waits
        /// synchronously for the prompt's result.
        /// </summary>
        private bool ShowKeyCycle()
        {
            return KeyCycleService.Instance
                .ShowKeyCycle((_dataService as DataService).CommService, 100u, null)
                .Result;
        }
    }
}
