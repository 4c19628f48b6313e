/*
 * Recovers a vehicle system through one of its sub-systems, and connects a system's controller to
 * produce an ECU flash service. Recovery runs its checks in order: a DoIP controller must support
 * the simulator, a VCI must be active, and a matching recoverable sub-system must exist. It then
 * passes that sub-system's comm service to the shared system recoverer. Each early refusal builds
 * a failed result with its own code, raises RecoveryStatusUpdated and returns. Connecting can
 * first open a comms gateway through the registry's primary system, then connects the controller
 * and builds comm and flash services from the factory provider. Both methods log entry and exit at
 * debug level and turn exceptions into logged warnings instead of rethrowing them.
 */
using Applications.Core;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.SystemRecovery;
using BaseServices.SystemRecovery;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using MetadataServices;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.Connection
{
  /// <summary>
  /// Manages the Connection to the controller(s) within a vehicle system
  /// </summary>
  public partial class ConnectionService : IConnectionService, IConnectionEvents {
    /// <summary>
    /// The result is either the recoverer's result or a failed SystemRecoveryResult. Every refusal
    /// code used here is distinct (03, 0C, 0A, 0D, 06, 01 in the low byte), so callers can tell the
    /// causes apart.
    /// </summary>
    public async Task<ISystemRecoveryResult> TryRecoverSystemAsync(IVehicleSystem system, CancellationToken cancellationToken)
    {
        // Stays null until a branch assigns it. Only the recoverer path reaches the final exit log
        // with it.
        ISystemRecoveryResult result = null;
        IVehicleSystem recoverySubSystem = null;
        string methodName = EncryptedStrings.Get(21452);
        // Built only for the entry log below.
        List<Argument> arguments = new List<Argument>
        {
            new Argument
            {
                Name = EncryptedStrings.Get(14552), 
                Value = system, 
                Type = EncryptedStrings.Get(10986)
            }, 
            new Argument
            {
                Name = EncryptedStrings.Get(21498), 
                Value = cancellationToken, 
                Type = EncryptedStrings.Get(21536)
            }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, EncryptedStrings.Get(26), _classname, methodName, arguments), Applications.Core.LogLevel.DEBUG);
        // DoIP controllers are refused unless the system, cast to VehicleSystem, reports
        // SupportsSimulator. This check runs before the try block.
        if ((system != null) && (system.Controller != null) && (system.Controller.CommType == CommType.DoIP) && !(system as VehicleSystem).SupportsSimulator)
        {
            result = new SystemRecoveryResult(false, 0x01010003);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(20988), _classname, methodName, null, new ReturnValue
            {
                Value = result, 
                Type = EncryptedStrings.Get(21574)
            }), Applications.Core.LogLevel.WARN);
            // Pairs the outcome with the controller's VCI channel, as every refusal below also
            // does.
            IRecoveryStatusEventArgs simulatorEventArgs = new RecoveryStatusEventArgs(system.Controller.VCIChannel, result);
            RecoveryStatusUpdated?.Invoke(this, simulatorEventArgs);
            return result;
        }

        // The try covers everything from the VCI check through the recoverer call, so any
        // exception becomes a failed result instead of escaping.
        try
        {
            // Check if a VCI has been selected / connected
            if (VCIServiceRegistry.Instance.ActiveVCI == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(20894), _classname, methodName), Applications.Core.LogLevel.WARN);
                result = new SystemRecoveryResult(false, 0x0101000C);
                IRecoveryStatusEventArgs noVciEventArgs = new RecoveryStatusEventArgs(system.Controller.VCIChannel, result);
                RecoveryStatusUpdated?.Invoke(this, noVciEventArgs);
                return result;
            }

            // Picks the first sub-system that is named by the parent's SystemRecoverableOn and
            // supports recovery. Example: SystemRecoverableOn "B" with sub-systems A and B (B
            // supported) selects B, and the loop stops.
            if (system != null && system.SubSystems != null)
            {
                foreach (IVehicleSystem subSystem in system.SubSystems)
                {
                    // Check if the current sub-system is capable of performing the requested recovery
                    if (!string.IsNullOrWhiteSpace(system.SystemRecoverableOn) &&
                        system.SystemRecoverableOn == subSystem.Id &&
                        subSystem.IsSystemRecoverySupported)
                    {
                        recoverySubSystem = subSystem;
                        break;
                    }
                }
            }

            // Also reached when SubSystems is null or empty.
            if (recoverySubSystem == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(21620), _classname, methodName), Applications.Core.LogLevel.WARN);
                result = new SystemRecoveryResult(false, 0x0101000A);
                IRecoveryStatusEventArgs noSubSystemEventArgs = new RecoveryStatusEventArgs(system.Controller.VCIChannel, result);
                RecoveryStatusUpdated?.Invoke(this, noSubSystemEventArgs);
                return result;
            }

            // Get the required service for the controller's communication type the sub-system is relying on
            ICommService commService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(recoverySubSystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, false);

            // The comm service was built for the sub-system's controller, not the parent's. Only
            // one that implements IRecoverable can be handed to the recoverer.
            if (commService is IRecoverable)
            {
                // The recoverer's result is returned unchanged. This method raises no
                // RecoveryStatusUpdated on this path.
                result = await _systemRecoverer.TryRecoverSystemAsync(commService, cancellationToken);
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(21724), _classname, methodName), Applications.Core.LogLevel.WARN);
                result = new SystemRecoveryResult(false, 0x0101000D);
                IRecoveryStatusEventArgs notRecoverableEventArgs = new RecoveryStatusEventArgs(system.Controller.VCIChannel, result);
                RecoveryStatusUpdated?.Invoke(this, notRecoverableEventArgs);
                return result;
            }
        }
        catch (Exception ex)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(21854), _classname, methodName, null, null, ex), Applications.Core.LogLevel.WARN);
            // An exception while the token is cancelled yields 0x01010006; any other exception
            // yields 0x01010001. Neither path raises RecoveryStatusUpdated.
            if (cancellationToken.IsCancellationRequested)
            {
                return new SystemRecoveryResult(false, 0x01010006);
            }
            return new SystemRecoveryResult(false, 0x01010001);
        }
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, EncryptedStrings.Get(46), _classname, methodName, null, new ReturnValue
        {
            Type = EncryptedStrings.Get(21574), 
            Value = result
        }), Applications.Core.LogLevel.DEBUG);
        return result;
    }

    /// <summary>
    /// Returns a flash service on success. It returns null when the gateway reports failure, the
    /// controller connection does not succeed, the factory gives no flash service, or an exception
    /// occurs before assignment.
    /// </summary>
    public async Task<IECUFlashService> ConnectAsync(IVehicleSystem system, CancellationToken cancellationToken, bool connectThroughGateway)
    {
        string methodName = EncryptedStrings.Get(22110);
        IECUFlashService flashService = null;
        // Initial data logging
        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
        {
            // The argument list is only built when debug logging is enabled.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, EncryptedStrings.Get(26), _classname, methodName, new List<Argument>
            {
                new Argument
                {
                    Name = EncryptedStrings.Get(14552), 
                    Value = system, 
                    Type = EncryptedStrings.Get(10986)
                }, 
                new Argument
                {
                    Name = EncryptedStrings.Get(20848), 
                    Value = connectThroughGateway, 
                    Type = EncryptedStrings.Get(938)
                }
            }), Applications.Core.LogLevel.DEBUG);
        }
        try
        {
            // Try and connect via a comms gateway
            ICommsGatewayService gatewayService = _commsGatewayRegistry.GetCommsGatewayService(system.Controller);
            // The gateway path is taken only when the registry has a gateway for this controller
            // and the caller asked for it. Otherwise the controller is connected directly.
            if (gatewayService != null && connectThroughGateway)
            {
                // Runs on a pool task that blocks on OpenGateway's Result. The token only stops
                // the task from starting, and that cancellation surfaces as an exception in the
                // catch below.
                ICommsResult gatewayResult = await Task.Factory.StartNew(() =>
                {
                    ICommService primaryCommService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(_commsGatewayRegistry.PrimarySystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);
                    // Subscribed before opening, so status changes raised during OpenGateway reach
                    // the handler. The teardown paths below unsubscribe it.
                    gatewayService.GatewayConnectionStatusChanged += GatewayConnectionStatusChanged;
                    return gatewayService.OpenGateway(primaryCommService, _commsGatewayRegistry.PrimarySystem.Controller).Result;
                }, cancellationToken);
                // Only an explicit failure stops here. A null gatewayResult makes the comparison
                // false, so the controller connection is still attempted.
                if (gatewayResult?.IsSuccess == false)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(22144), _classname, methodName), Applications.Core.LogLevel.WARN);
                    return flashService;
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, EncryptedStrings.Get(22210), _classname, methodName), Applications.Core.LogLevel.DEBUG);
            }

            ControllerConnectionResult connectionResult = await Task.Factory.StartNew(() => this.ConnectSystemController(system.Controller, false, true, true, cancellationToken).Result, cancellationToken);
            // A null result or a null CommsResult counts as failure and falls to the gateway
            // teardown branch.
            if (connectionResult?.CommsResult?.IsSuccess == true)
            {
                ICommService commService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(system.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);
                // A missing comm service is only logged. The flash factory is still called with
                // null.
                if (commService == null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(22312), _classname, methodName), Applications.Core.LogLevel.WARN);
                }

                flashService = _diagnosticFrameworkServices.FactoryProvider.ECUFlashFactory.Get(system, commService, _diagnosticFrameworkServices.FactoryProvider, AppSettingsHandler.Instance.CurrentSettings.UnitGroup);

                if (flashService == null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(22354), _classname, methodName), Applications.Core.LogLevel.WARN);
                    // No flash service will own the open connection or gateway, so both are
                    // released here.
                    commService?.CloseConnection();
                    if (gatewayService != null && connectThroughGateway)
                    {
                        gatewayService.CloseGateway();
                        gatewayService.GatewayConnectionStatusChanged -= GatewayConnectionStatusChanged;
                    }
                }
                else
                {
                    // The flash service is announced as CONNECTED and its reflash completion is
                    // routed to this service's handler.
                    TriggerConnectionStatusChangedEvent(ECUConnectionStatus.CONNECTED, commService, system);
                    flashService.OnReflashCompleted += this.HandleOnReflashCompleted;
                }
            }
            else if (gatewayService != null && connectThroughGateway)
            {
                // The controller connection failed after a gateway was opened, so the gateway is
                // closed and its handler detached.
                gatewayService.CloseGateway();
                gatewayService.GatewayConnectionStatusChanged -= GatewayConnectionStatusChanged;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are swallowed. If one occurs after flashService was assigned, that
            // non-null service is still returned.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.WARN, EncryptedStrings.Get(22518), _classname, methodName, null, null, ex), Applications.Core.LogLevel.WARN);
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, EncryptedStrings.Get(46), _classname, methodName, null, new ReturnValue
        {
            Type = EncryptedStrings.Get(22596), 
            Value = flashService
        }), Applications.Core.LogLevel.DEBUG);
        return flashService;
    }
}
}
