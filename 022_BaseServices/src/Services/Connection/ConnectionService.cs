/*
 * Sets up and exposes the connection layer. The constructor wires a gateway registry, a connection
 * tester and a recovery service, loads supported product metadata, initializes the VCI registry
 * and hands the gateway registry to the key cycle service. Callers then choose a VCI, list
 * installed ones, ask whether any vehicle system is active or fetch offline feature services.
 * Teardown empties the product and system collections and unloads every VCI. The per-CommType
 * system map is created empty in the constructor and is shared by IsConnectionActive and Teardown.
 * Each method brackets its work with Debug enter and exit log lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Applications.Core;
using BaseServices.Services.DialogService;
using BaseServices.Services.SystemRecovery;
using Common;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common.Models;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace BaseServices.Services.Connection
{
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// Holds the class name, which every log message here uses as its source tag.
        /// </summary>
        private readonly string _classname;
        /// <summary>
        /// Supplies the application metadata service and the factory provider used for offline
        /// feature lookups.
        /// </summary>
        private readonly ConnectionServiceResources
            _diagnosticFrameworkServices;
        /// <summary>
        /// Stays null when there is no metadata service, and is also null if that service returns
        /// none, so readers must null-check it as Teardown does.
        /// </summary>
        private readonly List<SupportedProductProperties> _supportedProducts;
        /// <summary>
        /// Groups vehicle systems by communication type; IsConnectionActive flattens all groups and
        /// Teardown empties them.
        /// </summary>
        private readonly Dictionary<
            CommType, List<IVehicleSystem>> _supportedVehicleSystems;
        private ConnectionProgressHandler _connectionProgressHandler;
        /// <summary>
        /// Created in the constructor and passed to KeyCycleService there, so both work on the same
        /// registry instance.
        /// </summary>
        private readonly CommsGatewayRegistry _commsGatewayRegistry;
        private readonly ConnectionTesterService _connectionTesterService;
        private readonly ISystemRecoverer _systemRecoverer;

        public ConnectionService(VCIDriverType vciDriverType,
            ConnectionServiceResources connectionServiceResources)
        {
            _classname = nameof(ConnectionService);

            const string methodName = nameof(ConnectionService);
            // The argument list is built only when Debug logging is enabled, which avoids the
            // allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var parameters = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(vciDriverType),
                        Value = vciDriverType
                    },
                    new Argument
                    {
                        Name = nameof(connectionServiceResources),
                        Value = connectionServiceResources
                    }
                };

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Debug,
                        nameof(LogLevelDetails.Enter),
                        _classname,
                        methodName,
                        parameters),
                    LogLevel.Debug);
            }

            _diagnosticFrameworkServices = connectionServiceResources;

            _supportedVehicleSystems
                = new Dictionary<CommType, List<IVehicleSystem>>();

            _commsGatewayRegistry = new CommsGatewayRegistry();

            _connectionTesterService = new ConnectionTesterService();

            _systemRecoverer = new SystemRecoveryService();

            // The handlers are attached right after the tester and recoverer are created, so
            // connection-lost and recovery updates raised later reach this instance.
            _connectionTesterService.OnConnectionLost += ConnectionTesterService_OnConnectionLost;
            _systemRecoverer.RecoveryStatusUpdate += OnRecoveryStatusUpdate;

            // Without a metadata service the product list is left null rather than empty.
            if (_diagnosticFrameworkServices.ApplicationMetadataService != null)
            {
                _supportedProducts = _diagnosticFrameworkServices.ApplicationMetadataService.GetSupportedProducts();
                
                if (_supportedProducts == null)
                {
                    MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(
                            LogLevel.Error,
                            "Unable to retrieve the applications metadata",
                            _classname,
                            methodName),
                        LogLevel.Error);
                }
            }
            
            // The VCI registry is a process-wide singleton. It is initialized with the configured
            // working directory and then loads the drivers for the requested type.
            VCIServiceRegistry.Instance.Initialize(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir);

            VCIServiceRegistry.Instance.LoadVCIs(vciDriverType);

            KeyCycleService.Instance.Initialize(_commsGatewayRegistry);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Exit),
                    _classname,
                    methodName),
                LogLevel.Debug);
        }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// there are no subscribers.
        /// </summary>
        public event EventHandler<IConnectionStatusEventArgs>
            ConnectionStatusUpdate = delegate { };
        
        public event EventHandler<IVehicleSystemScanStatusEventArgs>
            VehicleSystemScanStatusChanged = delegate { };

        public event EventHandler<IConnectionEventArgs>
            ConnectionStatusChanged = delegate { };

        public event EventHandler<IRecoveryStatusEventArgs> RecoveryStatusUpdated = delegate { };

        public void Teardown()
        {
            const string methodName = nameof(Teardown);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Enter),
                    _classname,
                    methodName),
                LogLevel.Debug);

            // Uses the null-conditional operator because the product list may never have been
            // loaded.
            _supportedProducts?.Clear();

            // The inner lists are cleared before the map itself, so any other holder of those list
            // references also sees them emptied.
            foreach (var item in _supportedVehicleSystems)
            {
                item.Value.Clear();
            }

            _supportedVehicleSystems.Clear();

            // Unloads every VCI from the singleton registry, which affects all users of that
            // registry and not only this instance.
            VCIServiceRegistry.Instance.UnloadAll();

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Exit),
                    _classname,
                    methodName),
                LogLevel.Debug);
        }

        public void SetActiveVCI(
            IVehicleCommunicationInterface vehicleCommunicationInterface)
        {
            const string methodName = nameof(SetActiveVCI);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Enter),
                    _classname,
                    methodName),
                LogLevel.Debug);

            // Forwards the choice to the singleton registry; this class keeps no field for the
            // active VCI.
            VCIServiceRegistry.Instance.SetActiveVCI(vehicleCommunicationInterface);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Exit),
                    _classname,
                    methodName),
                LogLevel.Debug);
        }

        public List<IVehicleCommunicationInterface> GetInstalledVCIs()
        {
            const string methodName = nameof(GetInstalledVCIs);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Enter),
                    _classname,
                    methodName),
                LogLevel.Debug);

            var installedVCIs
                = VCIServiceRegistry
                    .Instance
                    .GetVehicleCommunicationInterfaces();

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Exit),
                    _classname,
                    methodName,
                    null,
                    new Common.Models.ReturnValue
                    {
                        Value = installedVCIs,
                        Type = nameof(List<IVehicleCommunicationInterface>)
                    }),
                LogLevel.Debug);
            
            return installedVCIs;
        }

        public bool IsConnectionActive()
        {
            const string methodName = nameof(IsConnectionActive);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Enter),
                    _classname,
                    methodName),
                LogLevel.Debug);

            // This case is logged at Error level and treated as having no active connection.
            if (_supportedVehicleSystems == null)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Error,
                        nameof(LogLevelDetails.Normal),
                        _classname,
                        methodName,
                        null,
                        new Common.Models.ReturnValue
                        {
                            Value = false,
                            Type = nameof(Boolean)
                        }),
                    LogLevel.Error);

                return false;
            }

            // True when any system under any CommType reports IsActive. For example, groups {A
            // inactive} and {B active} give true, while an empty map gives false because Any over
            // no elements is false.
            var connectionActive =
                _supportedVehicleSystems
                    .Values
                    .SelectMany(x => x)
                    .Any(x => x.IsActive());

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Exit),
                    _classname,
                    methodName,
                    null,
                    new Common.Models.ReturnValue
                    {
                        Value = connectionActive,
                        Type = nameof(Boolean)
                    }),
                LogLevel.Debug);

            return connectionActive;
        }

        public IFeatureService GetOfflineFeatureService(string featureId)
        {
            const string methodName = nameof(GetOfflineFeatureService);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Enter),
                    _classname,
                    methodName),
                LogLevel.Debug);

            // The lookup is delegated entirely to the offline feature factory by id, and featureId
            // is not checked here.
            var featureService =
                _diagnosticFrameworkServices
                    .FactoryProvider
                    .OfflineFeatureFactory
                    .Get(featureId);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    nameof(LogLevelDetails.Exit),
                    _classname,
                    methodName,
                    null,
                    new Common.Models.ReturnValue
                    {
                        Type = nameof(IFeatureService),
                        Value = featureService
                    }),
                LogLevel.Debug);

            return featureService;
        }
    }
}
