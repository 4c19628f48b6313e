/*
 * Connects to vehicle system controllers, both to scan for which systems are present and to fully
 * connect a chosen one. Each path gets its low-level controller link from ConnectSystemController,
 * run on a worker task. The primary scan clears _commsGatewayRegistry.PrimarySystem, then tries
 * one system per identifier group and stops at the first result that
 * ValidateAndGetDetectedPrimarySystem accepts. The individual scan tries every system, reports
 * each success through scan status events and closes each successful link again. ConnectSystem
 * then builds the system service, connects subsystems, opens the service and starts the connection
 * tester, reporting each outcome through _connectionProgressHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine.ConnectionSM.ScannerConnectionSM;
using Newtonsoft.Json;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// This class is for Connection service
    /// </summary>
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// Returns the tuple from ValidateAndGetDetectedPrimarySystem for the first group that
        /// yields one, or null when no group does. A busy adapter throws DiagnosticException, and a
        /// cancellation seen between groups throws OperationCanceledException.
        /// </summary>
        private async Task<Tuple<IVehicleSystem, RunLocation>> ScanAndDetectPrimaryVehicleSystemsAsync(
            IEnumerable<IVehicleSystem> primarySystems, CancellationToken cancellationToken)
        {
            const string methodName = "ScanAndDetectPrimaryVehicleSystemsAsync";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                // @formatter:off
                var inputArguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(primarySystems),
                        Value = primarySystems,
                        Type = nameof(IEnumerable<IVehicleSystem>)
                    }
                };
                // @formatter:on
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, "Method called.", _classname, methodName,
                        inputArguments), LogLevel.Debug);
            }

            // Systems sharing identifiers are grouped, so a single connection attempt can stand
            // for all systems in a group.
            var systemGroups = VehicleSystemIdentifierValidator.Instance.GroupSystemsByIdentifiers(primarySystems);

            // Clear detected primary system here.
            _commsGatewayRegistry.PrimarySystem = null;

            foreach (var systemGroup in systemGroups)
            {
                // Only the first system of each group is tried. This indexing throws if a group's
                // list is empty.
                var sysToConnect = systemGroup.Value[0];

                // ConnectSystemController is awaited synchronously via .Result on a thread-pool
                // task, while the outer await keeps the caller asynchronous. A token already
                // cancelled when StartNew runs makes the await throw TaskCanceledException, which
                // derives from OperationCanceledException.
                var connectionResult = await Task.Factory.StartNew(() =>
                    {
                        return ConnectSystemController(sysToConnect.Controller, cancellationToken: cancellationToken)
                                .Result;
                    },
                    cancellationToken);

                // A busy adapter ends the whole scan instead of moving on to the next group. A
                // null result or null CommsResult does not match here and falls through to
                // validation.
                if (connectionResult?.CommsResult?.ErrorCode == CommsErrorCode.CommunicationAdapterIsBusy)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Communication adapter is busy.",
                        _classname, methodName), LogLevel.Error);
                    throw new DiagnosticException(DiagnosticErrorCodes.CommunicationAdapterIsBusy,
                        connectionResult.CommsResult.ErrorCode.ToString());
                }

                // The full candidate list and the current group are both passed in, so validation
                // can match the result against every system, not just the one tried.
                var primarySystem = ValidateAndGetDetectedPrimarySystem(connectionResult, primarySystems, systemGroup);
                if (primarySystem != null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Primary vehicle system is detected.",
                        _classname, methodName,
                        returnValue: new ReturnValue { Value = primarySystem, Type = nameof(Tuple) }), LogLevel.Debug);
                    return primarySystem;
                }

                // Cancellation is only checked after an attempt has finished, so a request made
                // during a connection takes effect once that attempt returns.
                if (cancellationToken.IsCancellationRequested)
                {
                    // @formatter:off
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Scanning is aborted by user.",
                        _classname, methodName), LogLevel.Debug);
                    // @formatter:on

                    throw new OperationCanceledException(cancellationToken);
                }

                // Progress is reported once per group that did not yield a primary system. With
                // three groups and no match, this event fires three times before the method
                // returns null.
                TriggerVehicleSystemScanStatusChangedEvent(
                    VehicleSystemScanProgressStatus.ScanningVehicleSystemInProgress, CommsErrorCode.AllOk);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "No vehicle system is detected.",
                _classname, methodName), LogLevel.Debug);

            return null;
        }

        /// <summary>
        /// Tries every system in order and returns nothing. Detections are reported only through
        /// IndividualVehicleSystemDetected events, and a failed connection simply moves on to the
        /// next system.
        /// </summary>
        private async Task AsyncScanAndDetectIndividualSystems(IEnumerable<IVehicleSystem> individualSystems,
            CancellationToken cancellationToken)
        {
            const string methodName = "AsyncScanAndDetectIndividualSystems";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                // @formatter:off
                var inputArguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(individualSystems), Value = individualSystems
                    }
                };
                // @formatter:on
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, "Method called.", _classname, methodName,
                        inputArguments), LogLevel.Debug);
            }

            foreach (var system in individualSystems)
            {
                var connectionResult = await Task.Factory.StartNew(() =>
                    {
                        return ConnectSystemController(system.Controller, cancellationToken: cancellationToken).Result;
                    },
                    cancellationToken);

                // The comparison with true treats a null result or null CommsResult the same as a
                // failure.
                if (connectionResult?.CommsResult?.IsSuccess == true)
                {
                    // A comm service for the same controller and language is obtained here so the
                    // connection can be closed once the detection is reported.
                    var commService =
                        _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(system.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode);
                    // A successful result can carry a code other than AllOk. Such a system is not
                    // reported as detected, but its connection is still closed.
                    if (connectionResult.CommsResult.ErrorCode == CommsErrorCode.AllOk)
                    {
                        TriggerVehicleSystemScanStatusChangedEvent(
                            VehicleSystemScanProgressStatus.IndividualVehicleSystemDetected, CommsErrorCode.AllOk,
                            new List<IVehicleSystem>() { system });
                    }

                    commService.CloseConnection();
                }

                // Checked after each system, whether it connected or not, so the connection just
                // opened is already closed before cancellation throws.
                if (cancellationToken.IsCancellationRequested)
                {
                    // @formatter:off
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Scanning is aborted by user.",
                        _classname, methodName), LogLevel.Error);
                    // @formatter:on

                    throw new OperationCanceledException(cancellationToken);
                }

                TriggerVehicleSystemScanStatusChangedEvent(
                    VehicleSystemScanProgressStatus.ScanningIndividualSystemInProgress, CommsErrorCode.AllOk);
            }
        }

        /// <summary>
        /// Every outcome is returned as an ISystemConnectionResult and signalled to
        /// _connectionProgressHandler if one is set. Exceptions are caught and converted into
        /// results rather than propagated. The steps run in a fixed order: controller link, comm
        /// service, system service, cancellation check, subsystems, OpenService.
        /// </summary>
        public async Task<ISystemConnectionResult> ConnectSystem(IVehicleSystem system, CancellationToken cancellationToken)
        {
            const string methodName = "ConnectSystem";
            ICommService systemCommService = null;

            try
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
                {
                    // @formatter:off
                    var inputArguments = new List<Argument>
                    {
                        new Argument {Name = nameof(system), Value = system}
                    };
                    // @formatter:on
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Method called.",
                        _classname, methodName, inputArguments), LogLevel.Debug);
                }


                // Runs on a thread-pool task like the scans. The cancellation token given to
                // StartNew can raise OperationCanceledException, which the first catch handles.
                var connectionResult = await Task.Factory.StartNew(() => { return ConnectSystemController(system.Controller, cancellationToken: cancellationToken).Result;
                    },
                    cancellationToken);

                // A null result is reported as UnknownError. At this point no comm service exists,
                // so there is nothing to close.
                if (connectionResult == null)
                {
                    // @formatter:off
                    // This case is not normal. No result returned from ConnectSystemController method.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "No connection result is returned.",
                        _classname, methodName), LogLevel.Debug);
                    var result = new SystemConnectionResult(CommsErrorCode.UnknownError);
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.FailedToConnect, result);
                    return result;
                    // @formatter:on
                }

                // The controller's error code and any detected identifiers are passed back, so the
                // caller can see what was found even though the connection failed.
                if (!connectionResult.CommsResult.IsSuccess)
                {
                    ISystemConnectionResult systemConnectionResult =
                        new SystemConnectionResult(connectionResult.CommsResult.ErrorCode);
                    (systemConnectionResult as SystemConnectionResult).DetectedIdentifiers =
                        connectionResult.DetectedIdentifiers;
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(
                        ConnectionProgressStatus.FailedToConnect, systemConnectionResult);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Failed to connect to the controller.",
                        _classname, methodName,
                        returnValue: new ReturnValue { Value = systemConnectionResult, Type = nameof(ISystemConnectionResult) }), LogLevel.Debug);
                    return systemConnectionResult;
                }

                // A result can count as a success yet say the connection was overwritten. That
                // case is reported as an aborted request, not as a failure.
                if ((int) connectionResult.CommsResult.ErrorCode == (int) CommsErrorCode.CommunicationConnectionOverwritten)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Connection is overwritten.",
                        _classname, methodName), LogLevel.Debug);
                    ISystemConnectionResult systemConnectionResult = new SystemConnectionResult(connectionResult.CommsResult.ErrorCode);
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(
                        ConnectionProgressStatus.ConnectionRequestAborted, systemConnectionResult);
                    return systemConnectionResult;
                }

                // Connecting is only signalled once the controller link has succeeded with a code
                // that is not overwritten.
                _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Connecting);

                // Assigned here, not at declaration, so that both catch blocks close it once it
                // exists. An exception before this point leaves it null and nothing is closed.
                systemCommService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(system.Controller,
                    AppSettingsHandler.Instance.CurrentSettings.LanguageCode);

                // The service type comes from the controller's SystemType, and measurement units
                // come from the current settings.
                var systemServiceInstance = _diagnosticFrameworkServices.FactoryProvider.SystemFactory.Get(
                    system.Controller.SystemType, systemCommService, AppSettingsHandler.Instance.CurrentSettings.UnitGroup);

                if (systemServiceInstance == null)
                {
                    // @formatter:off
                    // This case is only happening if we fail to create one of the service layers.
                    // This is a fatal error and there is nothing we can do in the software level
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Failed to create the system service.",
                        _classname, methodName), LogLevel.Error);
                    // The controller connection opened above is closed before returning, so a
                    // failed service creation leaves no open link.
                    var result = new SystemConnectionResult(CommsErrorCode.CannotCreateSystemService);
                    systemCommService.CloseConnection();
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.FailedToConnect, result);
                    return result;
                    // @formatter:on
                }

                // @formatter:off
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation before subsystems are connected is reported with
                    // CommunicationConnectionOverwritten and ConnectionRequestAborted, the same
                    // pair the OperationCanceledException catch uses.
                    systemCommService?.CloseConnection();
                    ISystemConnectionResult systemConnectionResult = new SystemConnectionResult(CommsErrorCode.CommunicationConnectionOverwritten);
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.ConnectionRequestAborted, systemConnectionResult);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Scanning is aborted by user.", _classname, methodName), LogLevel.Debug);
                    return systemConnectionResult;
                }
                // @formatter:on

                // @formatter:off
                var subSystemConnectionResults =
                    await ConnectSubsytemControllers(system, cancellationToken);

                // If the factory returns a type other than SystemService, the as cast gives null.
                // The call then throws NullReferenceException, which the general catch turns into
                // UnknownError.
                var connectServiceResult = (systemServiceInstance as SystemService).OpenService(system.Controller, subSystemConnectionResults);
                // On success, the controller's own error code and detected identifiers replace
                // those in the service result. The system keeps the service instance for later
                // use.
                if (connectServiceResult.IsSuccess)
                {
                    (system as VehicleSystem).SystemService = systemServiceInstance;
                    (connectServiceResult as SystemConnectionResult).ErrorCode =
                        connectionResult.CommsResult.ErrorCode;
                    (connectServiceResult as SystemConnectionResult).DetectedIdentifiers =
                        connectionResult.DetectedIdentifiers;
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Connected,
                        connectServiceResult);
                    // The tester pings the controller from now on and reports a lost connection (DisconnectSystem stops it).
                    _connectionTesterService.StartTester(systemCommService);
                }
                else
                {
                    // On failure, the main link and every subsystem link still reported as
                    // connected are closed, so no partial connection remains.
                    systemCommService.CloseConnection();
                    foreach (var commService in subSystemConnectionResults.Values)
                    {
                        if (commService.IsConnected)
                        {
                            commService.CloseConnection();
                        }
                    }

                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.FailedToConnect,
                        connectServiceResult);
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Method returned.",
                    _classname, methodName,
                    returnValue: new ReturnValue { Value = connectServiceResult, Type = nameof(ISystemConnectionResult) }), LogLevel.Debug);
                // This is the same result object passed to the Connected or FailedToConnect event,
                // so the caller and event listeners see identical data.
                return connectServiceResult;
                // @formatter:on
            }

            catch (OperationCanceledException ex)
            {
                // Reached through cancellation thrown by StartNew, ConnectSystemController or
                // subsystem connection. It closes whatever comm service exists and reports an
                // aborted request.
                systemCommService?.CloseConnection();
                ISystemConnectionResult connectionResult = new SystemConnectionResult(CommsErrorCode.CommunicationConnectionOverwritten);
                _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.ConnectionRequestAborted, connectionResult);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Connection request is aborted.", _classname, methodName, returnValue: new ReturnValue { Value = connectionResult, Type = nameof(ISystemConnectionResult) }, exception: ex), LogLevel.Error);
                return connectionResult;
            }

            catch (Exception exception)
            {
                // Any other exception, including one surfacing from a blocked .Result, closes the
                // comm service if it was created and is reported as UnknownError with
                // FailedToConnect.
                systemCommService?.CloseConnection();
                ISystemConnectionResult connectionResult = new SystemConnectionResult(CommsErrorCode.UnknownError);
                _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.FailedToConnect,
                    connectionResult);
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, "Unexpected error.", _classname, methodName,
                        exception: exception), LogLevel.Error);
                return connectionResult;
            }
        }

    }
}
