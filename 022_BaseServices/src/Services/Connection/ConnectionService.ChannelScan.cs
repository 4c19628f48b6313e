/*
 * Opens a diagnostic connection to one controller over a VCI channel and classifies what answered.
 * ScanAsync gets a comm service from the factory and runs OpenConnection on a worker task so the
 * cancellation token can end the wait. It then checks where the controller is running: a
 * bootloader fails the scan and closes the link, an application loader succeeds, and any other
 * location may go on to matching the system against its expected identifiers. Progress statuses go
 * to the connection progress handler when one is set. Cancellation and other exceptions become
 * error codes in the returned ControllerConnectionResult, and the link is closed if it is open.
 */
using Applications.Core;
using BaseServices.Factory;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using MetadataServices.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.Connection
{
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// This method will scan for all probable connections
        /// and uds address to find a communication module
        /// conencted to car bus.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="vciChannel"></param>
        /// <param name="startTesterPresent"></param>
        /// <param name="identifySystem"></param>
        /// <param name="overrideIfUnableToIdentify"></param>
        /// <returns></returns>
        internal async Task<ControllerConnectionResult> ScanAsync(Controller controller, IVCIChannel vciChannel, bool startTesterPresent, bool identifySystem, CancellationToken cancellationToken, bool overrideIfUnableToIdentify = false)
        {
            string logContext = nameof(ScanAsync);

            // The argument list is built only when debug logging is on, so the normal path does
            // not pay for it.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(controller), Value = controller },
                    new Argument { Name = nameof(vciChannel), Value = vciChannel }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LOG_SOURCE, _classname, logContext, arguments), LogLevel.Debug);
            }

            // Until a step sets CommsResult, this result reports failure with UnknownError.
            ControllerConnectionResult connectionResult = new ControllerConnectionResult();
            ICommService commService = null;

            try
            {
                // Signal "Scanning"
                if (_connectionProgressHandler != null)
                {
                    // The channel is handed to the progress handler before the Scanning status is
                    // raised.
                    _connectionProgressHandler.SetScanningInfo(vciChannel);
                    _connectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Scanning);
                }

                // Obtain the comm service, and configure communication
                commService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, false);
                // The channel is attached to the controller before Connect runs, even when the
                // comm service could not be obtained.
                controller.VCIChannel = vciChannel;
                if (commService == null)
                {
                    // Execution continues after this log, so a null comm service makes the Connect
                    // call below throw, which the general catch turns into
                    // ConnectionFailedCauseOfInvalidComMode.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Unable to get connection cognostic.", _classname, logContext), LogLevel.Error);
                }

                // Run this on another thread to provide support for cancellationToken to break out and return from it as this code block
                // initiates and uses different/slow NativeAPI calls
                ICommsResult connectionResult_CommsResult = await Task.Factory.StartNew(() =>
                {
                    // Later steps keep using the controller passed in.
                    return commService.OpenConnection(controller, startTesterPresent, cancellationToken).Result;

                }, cancellationToken);

                // The open result is kept even when it failed, so the caller sees its error code.
                connectionResult.CommsResult = connectionResult_CommsResult;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LOG_SOURCE, _classname, logContext, returnValue: new ReturnValue { Value = connectionResult_CommsResult, Type = nameof(ICommsResult) }), LogLevel.Debug);

                // A failed open returns here at once, skipping identification and the closing
                // debug log.
                if (!connectionResult_CommsResult.IsSuccess)
                {
                    return connectionResult;
                }

                // Signal "Identifying"
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation between connect and identify is reported as a user cancel
                    // and closes the link, as the catch path does.
                    commService.CloseConnection();
                    connectionResult.CommsResult = new CommsResult(CommsErrorCode.ConnectionCancelledByUser);
                    return connectionResult;
                }

                if (_connectionProgressHandler != null)
                {
                    _connectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Identifying);
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Attempting system termination...", _classname, logContext), LogLevel.Debug);
                // The controller's identification state is processed before its run location is
                // read.
                ProcessStateSystemIdentifications(controller, commService);
                RunLocation runLocation = GetControllerRunLocation(controller, commService);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"System run location: {runLocation}", _classname, logContext), LogLevel.Debug);

                // Bootloader ends the scan as a failure and closes the link. ApplicationLoader
                // reports success with SystemInApplication and leaves the link open. Anything else
                // keeps the successful open result and may go on to identification.
                switch (runLocation)
                {
                    case RunLocation.BootLoader:
                        {
                            if (_connectionProgressHandler != null)
                            {
                                _connectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Identified);
                            }

                            connectionResult.CommsResult = new CommsResult(false, CommsErrorCode.SystemInBootloader);

                            commService.CloseConnection();
                            return connectionResult;
                        }
                    case RunLocation.ApplicationLoader:
                        {
                            if (_connectionProgressHandler != null)
                            {
                                _connectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Identified);
                            }

                            // The link stays open here and identification is skipped.
                            connectionResult.CommsResult = new CommsResult(true, CommsErrorCode.SystemInApplication);
                            return connectionResult;
                        }
                    case RunLocation.Unknown:
                    default:
                        {
                            // Gateway and multi-ECU controllers, and controllers without
                            // Identifications, are never matched against identifiers, so their
                            // open result stands.
                            if (identifySystem)
                            {
                                // Identify system
                                if (controller.Identifications != null && controller.CommType != CommType.GATEWAY && controller.CommType != CommType.MULTIECUS)
                                {
                                    List<string> identificationFailureReasons;
                                    // The failure reasons written here reach the caller only on a
                                    // mismatch.
                                    var systemIdentifierMatchResult = VehicleSystemIdentifierValidator.Instance.IdentifySystem(controller, commService, out identificationFailureReasons, overrideIfUnableToIdentify);

                                    if (systemIdentifierMatchResult == SystemIdentifierMatchResult.Mismatched)
                                    {
                                        if (_connectionProgressHandler != null)
                                        {
                                            _connectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.IdentificationFailed);
                                        }

                                        commService.CloseConnection();
                                        connectionResult.CommsResult = new CommsResult(CommsErrorCode.SystemIdentificationFailed);
                                        connectionResult.DetectedIdentifiers = identificationFailureReasons;
                                    }
                                    else if (overrideIfUnableToIdentify && systemIdentifierMatchResult == SystemIdentifierMatchResult.MatchOverrode)
                                    {
                                        if (_connectionProgressHandler != null)
                                        {
                                            _connectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Identified);
                                        }
                                        connectionResult.CommsResult = new CommsResult(true, CommsErrorCode.SystemIdentificationMissmatchOverride);
                                    }

                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"System identification complete.", _classname, logContext), LogLevel.Debug);
                                }
                            }
                            // Leaves the switch for the final log and return. Of these outcomes,
                            // only a mismatch has closed the link.
                            break;
                        }
                }
            }
            catch (OperationCanceledException cancelEx)
            {
                // Closes only a link that is actually open; the comm service may still be null if the
                // factory step threw.
                if (commService?.IsConnected == true)
                {
                    commService.CloseConnection();
                }

                // This is reported as a user cancel, with the same code as the check between
                // connect and identify.
                connectionResult.CommsResult = new CommsResult(CommsErrorCode.ConnectionCancelledByUser);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LOG_SOURCE, _classname, logContext, exception: cancelEx), LogLevel.Error);
            }
            catch (Exception ex)
            {
                if (commService?.IsConnected == true)
                {
                    commService.CloseConnection();
                }

                // Every other exception from the factory, open, run location or identification
                // steps maps to this one code, and the exception itself is only logged.
                connectionResult.CommsResult = new CommsResult(CommsErrorCode.ConnectionFailedCauseOfInvalidComMode);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LOG_SOURCE, _classname, logContext, exception: ex), LogLevel.Error);
            }

            // This is reached by the catch paths and the Unknown/default branch. The earlier
            // returns skip this log.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LOG_SOURCE, _classname, logContext, returnValue: new ReturnValue { Value = connectionResult, Type = nameof(ControllerConnectionResult) }), LogLevel.Debug);
            return connectionResult;
        }
    }
}
