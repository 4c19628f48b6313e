/*
 * Connects a vehicle system's controllers. The main controller is connected either directly or
 * after a comms gateway is opened for it, and subsystem controllers get direct connections over
 * the parent controller's VCI channel. A given controller can also be scanned on an explicitly
 * supplied channel. Each method runs the underlying connection call on a task from
 * Task.Factory.StartNew and blocks on its Result inside that task. Exceptions in the two connect
 * methods are caught and logged, so callers receive null or a partly filled map rather than an
 * exception.
 */
using Applications.Core;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.Connection
{
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// Returns a map from subsystem Id to the comm service built for its controller. Every
        /// subsystem gets an entry, even one that is not opened or whose service is null. For
        /// example, subsystems A (Direct) and B (any other mode) yield {A: svcA, B: svcB}, but only
        /// A's connection is opened. A repeated Id makes Add throw, which ends the loop and returns
        /// the entries added so far.
        /// </summary>
        public async Task<Dictionary<string, ICommService>> ConnectSubsytemControllers(IVehicleSystem system, CancellationToken cancellationToken)
        {
            string methodName = nameof(ConnectSubsytemControllers);
            Dictionary<string, ICommService> subsystemICommMap = new Dictionary<string, ICommService>();

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace)) MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, Resources.MethodsInput, this._classname, methodName, new List<Argument>
            {
                new Argument {Name="system", Value= system}
            }), LogLevel.Trace);

            try
            {

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, "system.SubSystems " + system.SubSystems?.Count, this._classname, methodName, null), LogLevel.Trace);
                // When SubSystems is null, the lifted comparison is false, so an empty map is
                // returned.
                if (system.SubSystems?.Count > 0)
                {
                    // Each element is cast to the concrete VehicleSystem. An element of another
                    // type throws, which the catch below handles.
                    foreach (VehicleSystem subsystem in system.SubSystems)
                    {
                        MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, "SubsystemConnectionMode: " + subsystem.SubSystemConnectionMode, this._classname, methodName, null), LogLevel.Trace);
                        ICommService subICommSvc = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(subsystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);
                        // for now only direct mode are possible
                        if (subsystem.SubSystemConnectionMode == "Direct" && subICommSvc != null)
                        {
                            // The subsystem reuses whatever channel the system controller holds at
                            // call time, so it travels over the same VCI link as its parent.
                            subsystem.Controller.VCIChannel = system.Controller.VCIChannel;
                            // The open result is only logged. A failed open still leaves the
                            // service in the map, so callers cannot tell from the map whether the
                            // subsystem is connected.
                            ICommsResult subSystemOpenConnectionResult = await Task.Factory.StartNew(() => subICommSvc.OpenConnection(subsystem.Controller, false, cancellationToken).Result, cancellationToken);
                            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, $"subSystemOpenConnectionResult: {subSystemOpenConnectionResult.IsSuccess}, ID : {subSystemOpenConnectionResult.ConnectionID}, ERROR: {subSystemOpenConnectionResult.ErrorCode}", this._classname, methodName, null), LogLevel.Trace);
                        }
                        subsystemICommMap.Add(subsystem.Id, subICommSvc);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and the partially built map is still returned below.
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Error, Resources.MethodsException, this._classname, methodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, Resources.MethodsOutput, this._classname, methodName), LogLevel.Trace);
            return subsystemICommMap;
        }

        /// <summary>
        /// Returns null if an exception is thrown. Returns a failure result if the gateway opens
        /// unsuccessfully. Otherwise returns the ConnectSystem result, with or without a gateway.
        /// </summary>
        public async Task<ISystemConnectionResult> ConnectSystemController(IVehicleSystem system, CancellationToken cancellationToken)
        {
            string methodName = nameof(ConnectSystemController);
            ISystemConnectionResult result = null;

            try
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace)) MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, Resources.MethodsInput, this._classname, methodName, new List<Argument>
                {
                    new Argument {Name="system", Value= system}
                }), LogLevel.Trace);

                // No gateway service for this controller means the system is connected directly in
                // the else branch.
                ICommsGatewayService commsGateway = _commsGatewayRegistry.GetCommsGatewayService(system.Controller);

                if (commsGateway != null)
                {
                    _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Scanning);

                    ICommsResult gatewayOpenResult = await Task.Factory.StartNew(() =>
                    {
                        // The comm service is built for the registry's primary system controller,
                        // not for the passed system. A null service is only logged and is still
                        // handed to OpenGateway.
                        ICommService commService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(_commsGatewayRegistry.PrimarySystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);
                        if (commService == null)
                        {
                            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, "Failed to establish ICommService on EV-Gateway.", this._classname, methodName), LogLevel.Trace);
                        }
                        // Each call adds another subscription to this event, and nothing in this
                        // method removes it.
                        commsGateway.GatewayConnectionStatusChanged += this.GatewayConnectionStatusChanged;
                        return commsGateway.OpenGateway(commService, _commsGatewayRegistry.PrimarySystem.Controller).Result;
                    }, cancellationToken);

                    // A null open result skips this branch and falls through to ConnectSystem,
                    // just like a success.
                    if (gatewayOpenResult != null && !gatewayOpenResult.IsSuccess)
                    {
                        CommsErrorCode gwDidErrorCode = gatewayOpenResult?.ErrorCode ?? CommsErrorCode.UnableToReadGateway;

                        result = new SystemConnectionResult(gwDidErrorCode);
                        // Listeners learn of the gateway failure through the progress event before
                        // the result is returned.
                        _connectionProgressHandler?.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.FailedToConnect, result);
                        MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, "The job to open gateway service has failed ", this._classname, methodName, null, new ReturnValue { Value = gatewayOpenResult, Type = "boolean" }), LogLevel.Trace);
                        return result;
                    }

                    // The system is connected only after the gateway has opened successfully.
                    result = await Task.Factory.StartNew(() => this.ConnectSystem(system, cancellationToken).Result, cancellationToken);
                }
                else
                {
                    result = await Task.Factory.StartNew(() => this.ConnectSystem(system, cancellationToken).Result, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Error, Resources.MethodsException + "" + methodName, this._classname, methodName, null, null, ex), LogLevel.Error);
            }

            // The final result, which may be null after an exception, is logged on every path that
            // reaches here.
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Error, Resources.MethodsOutput, this._classname, methodName, null, new ReturnValue { Value = result, Type = "boolean" }), LogLevel.Error);

            return result;
        }

        public async Task<ControllerConnectionResult> ConnectSystemControllerOnGivenChannel(Controller controller, IVCIChannel vciDeviceChannel, bool startTesterPresent, bool identifySystem, bool overrideIfUnableToIdentify, CancellationToken cancellationToken)
        {
            // Forwards to ScanAsync, whose parameter order differs: the cancellation token comes
            // before overrideIfUnableToIdentify.
            return await Task.Factory.StartNew(() => this.ScanAsync(controller, vciDeviceChannel, startTesterPresent, identifySystem, cancellationToken, overrideIfUnableToIdentify).Result, cancellationToken);
        }
    }
}
