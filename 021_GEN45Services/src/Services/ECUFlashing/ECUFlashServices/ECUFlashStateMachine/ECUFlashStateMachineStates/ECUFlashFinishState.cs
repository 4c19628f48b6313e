/*
 * Finishes a flashing run. It first runs the base state action, then optionally key-cycles the
 * ECU, reopens the connection and identifies which system now answers. Finally it tears down the
 * data service and closes the communication connection. ExecuteAction drives the sequence.
 * CloseConnection does the reconnect-and-identify work and maps each outcome to a flash error
 * code. DetectSystem turns the identification result into a product id. A zero status from
 * CloseConnection reports completion; any other status is passed to OnErrorTransitToCompleteState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common.Models;
using CommServices.Services.Comms;
using Common;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Applications.Core;
using BaseServices.Services.DialogService;
using static GEN45Services.LogTags;
using FlashStateActionData = BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates.ECUFlashStateActionData;

namespace GEN45Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        private readonly IApplicationMetadataService _applicationMetadataService;
        private readonly ICommService _commService;
        /// <summary>
        /// Its SystemId is returned on a full identification match, and it is handed to the system
        /// identifier validator after reconnecting.
        /// </summary>
        protected Controller _controller;
        /// <summary>
        /// Used only as the class-name field in log messages.
        /// </summary>
        private string _className;

        #region Constructor
        public ECUFlashFinishState(Controller controller, ICommService commService, IDataService dataService, IApplicationMetadataService applicationMetadataService, ProgressType progressType,
                                    string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _className = nameof(ECUFlashFinishState);
            _controller = controller;
            _commService = commService;
            _applicationMetadataService = applicationMetadataService;
        }
        #endregion

        #region Execute Action Methods
        /// <summary>
        /// Returns CloseConnection's result on a zero status. Otherwise it returns a status-only
        /// copy of the base output data, or null when there is none.
        /// </summary>
        public async override Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var MethodName = nameof(ExecuteAction);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAILED))
            {
                var msgParams = new List<Argument>();
                msgParams.Add(new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodEnter, _className, MethodName, msgParams), LogLevel.DETAILED);
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Initialize));
            // The base action runs to completion on a worker task before any connection handling,
            // and its result is discarded.
            await Task.Factory.StartNew(() =>
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName), LogLevel.DETAILED);
                return base.ExecuteAction(inputActionData).Result;
            }).ConfigureAwait(false);

            // The `as` cast turns input of any other type into null, which CloseConnection treats
            // like a successful flash and so still attempts the key cycle and reconnect.
            var returnValue = await Task.Factory.StartNew(() =>
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName), LogLevel.DETAILED);
                return CloseConnection(inputActionData as ECUFlashStateActionData).Result;
            }).ConfigureAwait(false);
            // CloseConnection assigns returnValue on every branch and in its catch, so it never
            // returns null here.
            if (returnValue.Status == 0)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName, null, new ReturnValue { Type = nameof(FlashStateActionData), Value = returnValue }), LogLevel.DETAILED);
                return returnValue;
            }

            OnErrorTransitToCompleteState(returnValue.Status);

            // Only Status is copied into a fresh object, so any ConnectionResult on the base
            // output is not returned.
            if (_outputActionData != null)
            {
                var status = (_outputActionData as ECUFlashStateActionData).Status;
                var outputValue = new ECUFlashStateActionData() { Status = status };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName, null, new ReturnValue { Type = nameof(FlashStateActionData), Value = outputValue }), LogLevel.DETAILED);
                return outputValue;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName), LogLevel.DETAILED);
            return null;
        }
        #endregion

        #region IdentifySystem

        /// <summary>
        /// Detects the system ID
        /// </summary>
        private string DetectSystem(SystemIdentifierMatchResult systemIdentificationResult, List<string> detectedIdentifiers)
        {
            var MethodName = nameof(DetectSystem);
            var id = "";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAILED))
            {
                var msgParams = new List<Argument>();
                msgParams.Add(new Argument { Name = "systemIdentificationResult", Value = systemIdentificationResult, Type = nameof(SystemIdentifierMatchResult) });
                msgParams.Add(new Argument { Name = "detectedIdentifiers", Value = detectedIdentifiers, Type = nameof(detectedIdentifiers) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodEnter, _className, MethodName, msgParams), LogLevel.DETAILED);
            }

            // With a full match, no product lookup is done. A null controller yields null here,
            // while the log records an empty string.
            if (systemIdentificationResult == SystemIdentifierMatchResult.FullMatch)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName, null, new ReturnValue { Type = "SystemId", Value = _controller?.SystemId ?? "" }), LogLevel.DETAILED);
                return _controller?.SystemId;
            }

            // Only products whose ProductCategory is exactly "Powertrain" (case-sensitive) are
            // searched, in the order the metadata service returns them.
            var products = _applicationMetadataService.GetSupportedProducts().Where(x => x.ProductCategory.Equals("Powertrain")).ToList();
            id = string.Empty;

            foreach (var product in products)
            {
                // The identifier type is compared upper-cased, so any casing of the part-number
                // type qualifies. A null ECU, Identifications or Identifiers list skips the
                // product.
                var detectedSystemIds = product.ECU?.Identifications?.Identifiers?.Where(x => x.Type.ToUpper() == "AUR_PARTNUMBER")?.ToList();
                if (detectedSystemIds != null)
                {
                    foreach (var item in detectedSystemIds)
                    {
                        // Matching ignores case. For example, a detected "ab12" matches a product
                        // value "AB12", and id then becomes that product's Id. Without a match,
                        // FirstOrDefault sets id to null.
                        id = detectedIdentifiers.FirstOrDefault(e => e.Equals(item.Value, StringComparison.InvariantCultureIgnoreCase));
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            id = product.Id;
                            break;
                        }
                    }
                }
                // Stops at the first product with a match. If nothing matches, the result is an
                // empty string or null, depending on whether any part-number identifier was tried.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    id = product.Id;
                    break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName, null, new ReturnValue { Type = "SystemId", Value = id }), LogLevel.DETAILED);
            return id;
        }


        #endregion

        /// <summary>
        /// Closes the open controller connection 
        /// </summary>
        /// <returns> returns the status of the connection close</returns>
        private async Task<ECUFlashStateActionData> CloseConnection(ECUFlashStateActionData inputActionData)
        {
            var MethodName = nameof(CloseConnection);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DETAILED))
            {
                var msgParams = new List<Argument>();
                msgParams.Add(new Argument { Name = "inputActionData", Value = inputActionData, Type = nameof(FlashStateActionData) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodEnter, _className, MethodName, msgParams), LogLevel.DETAILED);
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Abort));
            ECUFlashStateActionData returnValue = null;
            try
            {
                // Reconnect and identification happen only after a successful flash or when no
                // input data was given.
                if (null == inputActionData || inputActionData?.Status == FlashServiceErrorCodes.FlashSuccess)
                {
                    // Exceptions from the key cycle are rethrown by the await and land in the
                    // catch below as FlashFailed.
                    var keyCyleDone = await Task.Factory.StartNew(() => KeyCycleWhenNeededAndPossible()).ConfigureAwait(false);

                    if (keyCyleDone)
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Abort));
                        // The service must be the concrete CommService. Any other implementation
                        // throws an invalid cast, which is caught and reported as FlashFailed.
                        var connectionStatus = await ((CommService)_commService).RefreshConnection(true).ConfigureAwait(false);

                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Abort));
                        if (connectionStatus.IsSuccess)
                        {
                            List<string> detectedIdentifiers = null;
                            // detectedIdentifiers is filled by the validator and then searched by
                            // DetectSystem when the match is not full.
                            var systemIdentificationResult = VehicleSystemIdentifierValidator.Instance.IdentifySystem(_controller, _commService, out detectedIdentifiers, true);
                            var systemId = DetectSystem(systemIdentificationResult, detectedIdentifiers);
                            // The result carries both the match kind and the detected system id,
                            // so callers can tell a full match from a product lookup.
                            returnValue = new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FlashSuccess, ConnectionResult = new Tuple<SystemIdentifierMatchResult, string>(systemIdentificationResult, systemId) };
                        }
                        else
                        {
                            returnValue = new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FlashConnectionInitFailed };
                        }
                    }
                    else
                    {
                        returnValue = new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FlashKeyCyleFailed };
                    }
                }
                else
                {
                    // An earlier flash failure is passed through unchanged, without a key cycle or
                    // reconnect.
                    returnValue = new ECUFlashStateActionData { Status = inputActionData.Status};
                }
            }
            catch
            {
                // Any exception in the reconnect-and-identify sequence becomes a generic
                // FlashFailed status.
                returnValue = new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FlashFailed };
            }

            // Runs after the try/catch, so cleanup is not skipped by a handled failure.
            _dataService.Teardown();
            _commService.CloseConnection();
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Abort));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DETAILED, MethodExit, _className, MethodName, null, new ReturnValue { Type = nameof(FlashStateActionData), Value = returnValue }), LogLevel.DETAILED);
            return returnValue;
        }

        private bool KeyCycleWhenNeededAndPossible()
        {
            // Blocks on the key-cycle service, passing the data service's comm service, the value
            // 30 and the key-cycle time parameter DIDs. It returns whether the key cycle was done.
            return KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService, 30, _dataService.GetKeyCycleTimeParameterDIDs()).Result;
        }
    }
}
