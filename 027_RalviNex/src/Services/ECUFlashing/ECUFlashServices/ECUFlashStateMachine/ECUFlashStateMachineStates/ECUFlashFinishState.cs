/*
 * Ends an ECU flashing run. It reports progress, runs the base state action and reads the ECU's
 * identifiers. It matches those identifiers against the supported ECU products to get a system id.
 * It then returns the ECU to the default session, optionally prompts a key cycle, and tears down
 * the data and communication services. The close status decides the path. On OK the caller's
 * action data gets the identification result and detected id. Otherwise the error completion path
 * runs and the base output data carries that same pair.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        private const string LOG_CATEGORY = "ECUFlash";
        /// <summary>
        /// Metadata source queried for supported products when the detected identifiers must be
        /// matched against ECU validation identifiers.
        /// </summary>
        private readonly IApplicationMetadataService _activityList;
        private readonly ICommService _iCommService;
        /// <summary>
        /// Supplies the SystemId returned on a mild identification match and is passed to the
        /// identifier validator.
        /// </summary>
        protected Controller _controller;

        // Used in Logging functions
        private string _className = nameof(ECUFlashFinishState);
        /// <summary>
        /// Stores the controller, communication service and metadata service used later by
        /// ExecuteAction and its helpers; everything else goes to the base state.
        /// </summary>
        public ECUFlashFinishState(Controller controller, ICommService commService, IDataService dataService, IApplicationMetadataService applicationMetadataService, ProgressType progressType, string description = "", List<DiagnosticFrameworkStateMachine.IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)

        {
            _controller = controller;
            _iCommService = commService;
            _activityList = applicationMetadataService;
        }

        // function to end the flashing procedure
        public override async Task<DiagnosticFrameworkStateMachine.IActionData> ExecuteAction(DiagnosticFrameworkStateMachine.IActionData inputActionData = null)
        {
            const string sMethodName = nameof(ExecuteAction);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> args = new List<Argument>() {
                    new Argument { Name = nameof(inputActionData), Value = inputActionData, Type = nameof(ECUFlashStateActionData) },
                 };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, args), LogLevel.Verbose);
            }
            // Fallback status used only when the input is null or not ECUFlashStateActionData, so
            // closing then behaves as after a successful flash.
            var status = FlashServiceErrorCodes.OK;
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgressFirstStageNoProgressBar));
            // The base action runs on a worker task and its result is awaited but discarded; the
            // input data object continues to be used.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // attempt to identify the variant of the current ECU
            List<String> detectedIdentifiers = null;
            // Identification runs before the connection is closed, because CloseConnection tears
            // the communication service down.
            var identificationResult = VehicleSystemIdentifierValidator.Instance.IdentifySystem(_controller, _iCommService, out detectedIdentifiers, true);
            var detectedSystemId = DetectSystem(identificationResult, detectedIdentifiers);
            // The returned code is the close outcome, not the incoming flash status. A flash that
            // failed with FAILED_CHECK_ECU_INTEGRITY but closed cleanly yields OK here, and the
            // input data keeps its own Status.
            var result = await Task.Factory.StartNew(() => CloseConnection((inputActionData as ECUFlashStateActionData)?.Status ?? status).Result);

            if (result == FlashServiceErrorCodes.OK)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed));
                // A null input gets fresh data with Status OK, so the caller always receives an
                // object carrying ConnectionResult.
                if (inputActionData is null) inputActionData = new ECUFlashStateActionData { Status = result };
                (inputActionData as ECUFlashStateActionData).ConnectionResult = new Tuple<SystemIdentifierMatchResult, String>(identificationResult, detectedSystemId);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, null, new ReturnValue { Type = nameof(ECUFlashStateActionData), Value = inputActionData }), LogLevel.Verbose);
                return inputActionData;
            }

            // If failure during verification => Just cleanup & close connection and return
            OnErrorTransitToCompleteState(result);
            if (_outputActionData is null) _outputActionData = new ECUFlashStateActionData();
            (_outputActionData as ECUFlashStateActionData).ConnectionResult = new Tuple<SystemIdentifierMatchResult, String>(identificationResult, detectedSystemId);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, LOG_CATEGORY, _className, sMethodName, null, new ReturnValue { Type = nameof(ECUFlashStateActionData), Value = _outputActionData }), LogLevel.Info);
            return _outputActionData;
        }

        // detect the ECU variant with supplied identifiers
        private string DetectSystem(SystemIdentifierMatchResult systemIdentificationResult, List<string> detectedIdentifiers)
        {
            const string sMethodName = nameof(DetectSystem);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> args = new List<Argument>() {
                                new Argument { Name = nameof(systemIdentificationResult), Value = systemIdentificationResult, Type = nameof(SystemIdentifierMatchResult) },
                                new Argument { Name = nameof(detectedIdentifiers), Value = detectedIdentifiers, Type = nameof(List<string>) },
                             };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, args), LogLevel.Verbose);
            }
            // If we know that there was a MILD match -> Return the matching system id that will be validated in previous state
            if (systemIdentificationResult == SystemIdentifierMatchResult.MILD_MATCH)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, null,
                    new ReturnValue { Type = nameof(String), Value = _controller?.SystemId ?? "" }), LogLevel.Verbose);
                return _controller?.SystemId;
            }

            // Only products whose category is exactly "ECU" are searched, in the order the
            // metadata service returns them.
            var supportedProducts = _activityList.GetSupportedProducts().Where(a => a.ProductCategory.Equals("ECU")).ToList();

            string systemId = "";

            foreach (var product in supportedProducts)
            {
                // Only identifiers of type VALIDATION, compared case-insensitively, take part;
                // products lacking any link in this chain are skipped.
                var ecuIdentifiers = product.ECU?.Identifications?.Identifiers?.Where(a => a.Type.ToUpper() == "VALIDATION").ToList();
                if (ecuIdentifiers != null)
                {
                    foreach (var ecuIdentifier in ecuIdentifiers)
                    {
                        // Substring match: detected "ABC123-X" matches identifier value "ABC123".
                        // FirstOrDefault yields null on no match, so systemId can end up null
                        // rather than "".
                        systemId = detectedIdentifiers.FirstOrDefault(a => a.Contains(ecuIdentifier.Value));
                        if (!string.IsNullOrWhiteSpace(systemId))
                        {
                            // The first product with any matching validation identifier wins; its
                            // Id replaces the detected string.
                            systemId = product.Id;
                            break;
                        }
                    }
                }
                // Repeats the inner assignment so the outer loop also stops at the first matching
                // product.
                if (!string.IsNullOrWhiteSpace(systemId))
                {
                    systemId = product.Id;
                    break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, null,
                new ReturnValue { Type = nameof(String), Value = systemId }), LogLevel.Verbose);
            // Returns "" only when no product was examined; after a non-matching identifier it
            // returns null.
            return systemId;
        }

        // function to close the communication interface
        private async Task<FlashServiceErrorCodes> CloseConnection(FlashServiceErrorCodes errorCode)
        {
            const string sMethodName = nameof(CloseConnection);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> args = new List<Argument>() {
                    new Argument { Name = nameof(errorCode), Value = errorCode, Type = nameof(FlashServiceErrorCodes) },
                 };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, args), LogLevel.Verbose);
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));

            var status = FlashServiceErrorCodes.OK;
            try
            {
                (_dataService as TELMERIODataService).SetSession(SessionType.DEFAULT_SESSION, (short)2000, 0, 1000);
                // The key-cycle prompt is shown only after success or these two failures; any
                // other incoming error goes straight to teardown.
                if (errorCode == FlashServiceErrorCodes.OK || errorCode == FlashServiceErrorCodes.FAILED_UNINSTALL_SOFTWARE || errorCode == FlashServiceErrorCodes.FAILED_CHECK_ECU_INTEGRITY)
                {
                    if (!await Task.Factory.StartNew(() => KeyCycleService.Instance.ShowKeyCycle(
                    (_dataService as DataService).CommService,
                    (uint)30,
                    _dataService.GetKeyCycleTimeParameterDIDs()).Result))
                    {
                        // A declined or failed key cycle is recorded but teardown still proceeds.
                        status = FlashServiceErrorCodes.FAILED_STOP_TESTERPRESENT;
                    }
                }

                // Teardown and close are each issued twice, in alternating order.
                _dataService.Teardown();
                _iCommService.CloseConnection();
                _dataService.Teardown();
                _iCommService.CloseConnection();
            }
            catch
            {
                // ignore all exceptions, closing interface connection will throw an exception in obcuflashing
                status = FlashServiceErrorCodes.FAILED_CLOSE_CONNECTION;
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LOG_CATEGORY, _className, sMethodName, null,
                new ReturnValue { Type = nameof(FlashServiceErrorCodes), Value = status }), LogLevel.Verbose);
            return status;
        }
    }
}
