/*
 * Builds the vehicle systems supported on each comm type from product metadata, connects them
 * during a vehicle scan, connects or disconnects a single system on request, and produces ECU
 * flash services. GetAllSupportedSystems fills the per-comm-type cache `_supportedVehicleSystems`.
 * The scan, primary and secondary steps only work on systems already in that cache, so it must be
 * built before scanning. Connection outcomes are reported to subscribers of
 * ConnectionStatusChanged through TriggerConnectionStatusChangedEvent. Gateway services come from
 * `_commsGatewayRegistry` by controller. Opened gateways get GatewayConnectionStatusChanged
 * attached, which is removed when the gateway is closed here.
 */
using Applications.Core;
using BaseServices.Services.SystemRecovery;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.Connection
{
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// Returns the systems for a comm type, building them once and caching the list. Later
        /// calls hand back the same cached list object. Because of that, connection status and
        /// SystemService values set on its systems by the scans are visible to every caller holding
        /// the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<IVehicleSystem> GetAllSupportedSystems(CommType commType)
        {
            var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(9572);
            // The argument list is only allocated when trace logging is enabled, so normal runs
            // skip that allocation.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10106), Value = commType, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10126) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _classname, methodName, arguments, null, null), LogLevel.Trace);
            }

            // Cache hit: the list built by an earlier call is returned as it is, including any
            // state the scans wrote into it. An empty build is never cached, so such a comm type
            // is rebuilt on every call.
            if (_supportedVehicleSystems.ContainsKey(commType))
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10146), _classname, methodName, null, new ReturnValue
                    {
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10246), Value = _supportedVehicleSystems[commType]
                    }, null), LogLevel.Trace);
                }

                return _supportedVehicleSystems[commType];
            }

            var vehicleSystems = new List<IVehicleSystem>();
            // Each product becomes one VehicleSystem with a fresh Controller copied from the
            // product's ECU metadata. Its connection fields start disconnected, at the default
            // baud rate and with no VCI channel, which is what the scans select on.
            foreach (var system in _supportedProducts)
            {
                // The translated subtitle is compared with its own mnemonic further down. When the
                // translation service returns the mnemonic unchanged, the description is left
                // empty instead of showing the raw key.
                var systemTitle = _diagnosticFrameworkServices.TranslationMetadataService.Get(system.SubTitleMnemonic, TargetMetadataType.vehicleinfo);
                // Gateway lists and identifier maps are copied into new collections or replaced by
                // empty ones, so later code can iterate them without null checks.
                // SystemIdentifiers keeps only identifiers flagged Readbyidentifier, keyed by
                // name. ToDictionary throws if two of them share a name.
                Controller currentECU = new Controller
                {
                    BaudRate = system.ECU.BaudRate,
                    CANNetwork = system.ECU.CANNetwork,
                    CommunicationGateways = system.ECU.CommunicationGateways?.ToList() ?? new List<CommunicationGateway>(),
                    Identifications = system.ECU.Identifications,
                    RequestCANID = system.ECU.RequestCANID,
                    ResponseCANID = system.ECU.ResponseCANID,
                    SourceAddress = system.ECU.SourceAddress,
                    VariantId = system.ECU.VariantId,
                    SystemStateIdentifications = system.ECU.SystemStateIdentifications,
                    SystemIdentifiers = system.ECU.SystemStateIdentifications?.Identifiers?.Where(s => s.Readbyidentifier)
                                                .ToDictionary(key => key.Name, value => (object)value) ?? new Dictionary<string, object>(),
                    PingRequest = system.ECU.PingRequest,
                    PingResponse = system.ECU.PingResponse,
                    Origin = Origin.Ecu,
                    DefaultSystemProductId = system.ProductId,
                    CommType = commType,
                    SelectedProtocol = system.ECU.Protocol,
                    SystemType = system.ProductCategory,
                    ConnectionStatus = ECUConnectionStatus.Disconnected,
                    SelectedBaudRate = CommsBaudRate.DEFAULTBAUDRATE,
                    VCIChannel = null,
                    SystemId = system.Id,
                    SystemCategory = system.ProductCategory,
                    AddressingMode = system.ECU.AddressingMode,
                    SubsystemAddressMappings = system.ECU.SubsystemAddressMappings
                };
                // The three flags are matched case-insensitively against one literal. Any other
                // text, including an empty string, gives false. Title and description go through
                // the same vehicleinfo translation lookup.
                var systemObject = new VehicleSystem()
                {
                    Id = system.Id,
                    Title = _diagnosticFrameworkServices.TranslationMetadataService.Get(system.TitleMnemonic, TargetMetadataType.vehicleinfo),
                    Description = systemTitle == system.SubTitleMnemonic ? String.Empty : systemTitle,
                    Controller = currentECU,
                    ProductType = system.ProductType,
                    ParentSystemIds = system.ParentSystemIds?.ToList() ?? new List<string>(),
                    SystemCategories = system.SystemCategories?.ToList() ?? new List<string>(),
                    SystemType = system.SystemType,
                    SystemService = null,
                    SupportsSimulator = system.SupportsSimulator.Equals(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10290), StringComparison.InvariantCultureIgnoreCase),
                    IsHidden = system.IsHidden.Equals(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10290), StringComparison.InvariantCultureIgnoreCase),
                    SubSystemConnectionMode = system.SubSystemConnectionMode,
                    IsSystemRecoverySupported = system.IsSystemRecoverySupported.Equals(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10290), StringComparison.InvariantCultureIgnoreCase),
                    SystemRecoverableOn = system.SystemRecoverableOn ?? string.Empty
                };
                vehicleSystems.Add(systemObject);
                // The comparer orders systems with IsSystemPrimary true ahead of false ones, and
                // by Title within each group. For example, primary "Engine" and non-primary "ABS"
                // sort as Engine, ABS. Because the sort runs after every Add, the final order
                // matches a single sort of the full list.
                vehicleSystems.Sort(delegate (IVehicleSystem c1, IVehicleSystem c2)
                {
                    // The title comparison is only used when both systems have the same primary
                    // flag. bool.CompareTo treats false as less than true, so a negative result
                    // means c1 is non-primary and must come after c2.
                    int result = c1.Title.CompareTo(c2.Title);
                    return c1.IsSystemPrimary.CompareTo(c2.IsSystemPrimary) switch
                    {
                        < 0 => 1,
                        > 0 => -1,
                        _ => result,
                    };
                });
            }

            // When no products are configured, an info line is logged and a new empty list is
            // returned without touching the cache.
            if (vehicleSystems.Count <= 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10302), _classname, methodName, null, null, null), LogLevel.Info);

                return new List<IVehicleSystem>();
            }
            // Parent, child and subsystem links are attached before caching, so every later reader
            // of the cache sees the arranged hierarchy.
            ArrangeVehiclesystemHierarchy(ref vehicleSystems);
            // This Add is reached only when the key was absent at the cache check above.
            _supportedVehicleSystems.Add(commType, vehicleSystems);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _classname, methodName, null, new ReturnValue
                {
                    Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10246), Value = _supportedVehicleSystems[commType]
                }, null), LogLevel.Trace);

            return _supportedVehicleSystems[commType];
        }

        /// <summary>
        /// Detects the primary system, then runs the primary scan and then the secondary scan in
        /// sequence. The second scan only starts after the first has finished.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task ScanVehicleSystemAsync(CommType commType, CancellationToken cancellationToken = default)
        {
            // The local async function runs synchronously up to its first incomplete await when it
            // is called at the end of the method. Any exception other than cancellation surfaces
            // through the returned task.
            async Task executeTask()
            {
                var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(9484);
                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(9591), () => new List<Argument>
                {
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10106), Value = commType, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10126) }
                }, _classname, methodName);

                // The screen hears the scan start, the systems it connected, once each, when it ends, or that it was stopped.
                var detected = new List<IVehicleSystem>();
                // Records each system reported as Connected during this scan. Contains stops the
                // same system from being counted twice when several events report it, such as a
                // gateway event and then a service event.
                EventHandler<IConnectionEventArgs> collect = (sender, e) => { if (e.ConnectionStatus == ECUConnectionStatus.Connected && !detected.Contains(e.VehicleSystem)) detected.Add(e.VehicleSystem); };
                // The start status is raised before the collector subscribes, so the result list
                // only reflects connections made by the steps below.
                TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScanningVehicleSystemStarts);
                // The handler is attached for the duration of the three scan steps only. Events
                // are raised synchronously, so the list is complete when those steps return.
                ConnectionStatusChanged += collect;
                try
                {
                    // The detected primary system is what the gateway lookups of the scans match.
                    await ScanAndDetectPrimaryVehicleSystemsAsync(_supportedVehicleSystems.TryGetValue(commType, out var systems) ? systems.Where(s => s.IsSystemPrimary) : Enumerable.Empty<IVehicleSystem>(), cancellationToken);
                    // The primary scan's bool result is not used. The outcome is judged only from
                    // the Connected events collected above.
                    await ScanPrimarySystems(commType, cancellationToken);
                    await ScanSecondarySystems(commType, cancellationToken);
                    // With at least one system collected, the scan reports completion and passes
                    // the list. Otherwise it reports NoSystemFound. Either way the error code is
                    // AllOk.
                    TriggerVehicleSystemScanStatusChangedEvent(detected.Count > 0 ? VehicleSystemScanProgressStatus.SystemScanCompleted : VehicleSystemScanProgressStatus.NoSystemFound, CommsErrorCode.AllOk, detected);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from any of the three steps ends the scan with RequestAborted.
                    // Other exceptions propagate without a final status event.
                    TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.RequestAborted);
                }
                finally
                {
                    // Detaching in finally stops this scan's list from growing through later
                    // connections, whether the scan completed, was cancelled or threw.
                    ConnectionStatusChanged -= collect;
                }
                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(32), () => new List<Argument>
                {
                    { new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10288), Value = methodName, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10296) } }
                }, _classname, methodName);
            }
            return executeTask();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task<bool> ScanPrimarySystems(CommType commType, CancellationToken cancellationToken)
        {
            async Task<bool> executeTask()
            {
                var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10392);

                // Task.Delay(0) returns an already completed task, so this await continues
                // synchronously.
                await Task.Delay(0);
                var isConnectionSuccess = false;
                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10398) + methodName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10444), _classname, methodName);

                if (_supportedVehicleSystems.ContainsKey(commType))
                {
                    // The candidates are a snapshot of the disconnected systems, ordered by
                    // ConnectionPriority. OrderBy is stable, so ties keep the cache order:
                    // primaries first, then by title. Status changes made during the loop do not
                    // alter this list.
                    var SortedSystemBasedOnPriority = _supportedVehicleSystems[commType].Where(sys => sys.Controller.ConnectionStatus == ECUConnectionStatus.Disconnected)
                                                     .OrderBy(item => item.ConnectionPriority).ToList();
                    // Each pass consumes the head of the list. Every path either removes index 0
                    // or breaks out, so the loop ends after at most one pass per candidate.
                    while (SortedSystemBasedOnPriority.Count > 0)
                    {
                        var vehicleSystem = SortedSystemBasedOnPriority[0];

                        // Non-primary candidates are simply dropped here; the secondary scan
                        // connects them.
                        if (vehicleSystem.IsSystemPrimary)
                        {
                            // A null result means the controller has no registered gateway, and
                            // the controller is connected directly below.
                            var gatewayService = _commsGatewayRegistry.GetCommsGatewayService(vehicleSystem.Controller);
                            var isGatewayOpened = false;

                            // Only an existing gateway that is closed is opened here. With no
                            // gateway, or one already open, isGatewayOpened stays false, so a
                            // later failure will not close a gateway this pass did not open.
                            if (gatewayService?.IsOpen == false)
                            {
                                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10452) + methodName, _classname, methodName);

                                // Gateway status changes are forwarded to subscribers while the
                                // gateway is open. The handler is detached where the gateway is
                                // closed.
                                gatewayService.GatewayConnectionStatusChanged += GatewayConnectionStatusChanged;
                                
                                //Need to notify subscribers that connection status update from connection service
                                TriggerConnectionStatusChangedEvent(gatewayService.ConnectionStatus, _commsGatewayRegistry.GetGatewayCommService(gatewayService), vehicleSystem);

                                // Item1 of the returned tuple is the success flag. The
                                // cancellation token is passed through to the gateway.
                                var gatewayResult = await gatewayService.Open(commType, vehicleSystem.Controller, cancellationToken);
                                if (gatewayResult.Item1)
                                {
                                    isGatewayOpened = true;
                                    //gateway connection sucess
                                    MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10498) + methodName, _classname, methodName);
                                    // The gateway is marked complete before Connected is raised,
                                    // so subscribers see a finished gateway connection.
                                    gatewayService.SetConnectionComplete();

                                    TriggerConnectionStatusChangedEvent(ECUConnectionStatus.Connected, _commsGatewayRegistry.GetGatewayCommService(gatewayService), vehicleSystem);
                                }
                                else
                                {
                                    MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10516) + methodName, _classname, methodName);

                                    // gateway connection failed, continue with next core system
                                    TriggerConnectionStatusChangedEvent(ECUConnectionStatus.Disconnected, null, vehicleSystem, CommsErrorCode.CONNECTFAILED);
                                    // When the gateway fails to open, Disconnected with
                                    // CONNECTFAILED is reported for this system and the loop moves
                                    // on to the next primary candidate.
                                    SortedSystemBasedOnPriority.RemoveAt(0);
                                    continue;
                                }
                            }

                            // A comm service is built for the controller only when
                            // ConnectSystemController reports a successful CommsResult. A null
                            // result or a failure leaves connectedService null.
                            IVehicleSystem? vehicle_System = vehicleSystem;
                            MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10552) + vehicle_System?.Id + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10574) + methodName, _classname, methodName);
                            // found a connected core system on the selected comms, try getting connected service
                            var connectedService = (await ConnectSystemController(vehicle_System.Controller, cancellationToken: cancellationToken))?.CommsResult?.IsSuccess == true
                                ? _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(vehicle_System.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode) : null;
                            // On success the tester is stopped and the system service is created
                            // from the controller's SystemType and the current unit group. The
                            // as-cast expects the concrete VehicleSystem built by
                            // GetAllSupportedSystems.
                            if (connectedService != null)
                            {
                                _connectionTesterService.StopTester(connectedService);
                                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10642) + vehicle_System?.Id, _classname, methodName);
                                // add system and ECU details
                                (vehicle_System as VehicleSystem).SystemService = _diagnosticFrameworkServices.FactoryProvider.SystemFactory.Get(vehicle_System.Controller.SystemType, connectedService, AppSettingsHandler.Instance.CurrentSettings.UnitGroup);
                                TriggerConnectionStatusChangedEvent(ECUConnectionStatus.Connected, connectedService, vehicle_System);
                                // Success does not stop the loop. Further primary candidates are
                                // still tried, and those sharing an already open gateway skip the
                                // open step.
                                isConnectionSuccess = true;
                            }
                            else // failed
                            {
                                // The controller connection failed.
                                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10676) + vehicle_System?.Id + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10442), _classname, methodName);

                                // according to current logic, this should rarely happen, only when there is a mismatch in the metadata configuration
                                // close gateway if it is opened
                                if (isGatewayOpened && gatewayService != null)
                                {
                                    // The gateway was opened by this pass, so it is closed again
                                    // and its status handler detached before Disconnected is
                                    // reported.
                                    MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10790) + methodName, _classname, methodName);

                                    if (gatewayService != null && gatewayService.IsOpen)
                                    {
                                        gatewayService.CloseGateway();
                                        gatewayService.GatewayConnectionStatusChanged -= GatewayConnectionStatusChanged;
                                    }
                                    TriggerConnectionStatusChangedEvent(ECUConnectionStatus.Disconnected, gatewayService.VehicleCommService, vehicleSystem);
                                    // This break ends the whole primary scan, leaving the
                                    // remaining candidates untried. If this pass had not opened a
                                    // gateway, the failure simply moves on to the next candidate
                                    // instead.
                                    break;
                                }
                            }
                            SortedSystemBasedOnPriority.RemoveAt(0);
                        }
                        else
                        {
                            SortedSystemBasedOnPriority.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // With no cached list for the comm type, nothing is scanned and false is
                    // returned.
                    MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10872) + methodName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10946), _classname, methodName);
                }

                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10398) + methodName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(32), _classname, methodName);

                // True when at least one primary system connected in this pass.
                return isConnectionSuccess;
            }

            return executeTask();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task ScanSecondarySystems(CommType commType, CancellationToken cancellationToken)
        {
            async Task executeTask()
            {
                // The secondary scan walks the cached non-primary systems that are still
                // disconnected, in ConnectionPriority order, one at a time.
                var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3032);

                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10398) + methodName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10444), _classname, methodName);

                // Connect all other than the core systems, in ConnectionPriority order, as the primary scan connects a core system
                foreach (var vehicleSystem in _supportedVehicleSystems.TryGetValue(commType, out var systems) ? systems.Where(sys => !sys.IsSystemPrimary && sys.Controller.ConnectionStatus == ECUConnectionStatus.Disconnected).OrderBy(item => item.ConnectionPriority).ToList() : new List<IVehicleSystem>())
                {
                    // The same success test and comm service lookup as the primary scan. A failed
                    // system is skipped silently, with no event, and the next one is tried.
                    var connectedService = (await ConnectSystemController(vehicleSystem.Controller, cancellationToken: cancellationToken))?.CommsResult?.IsSuccess == true
                        ? _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(vehicleSystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode) : null;
                    if (connectedService != null)
                    {
                        // The tester is stopped and the system service attached before Connected
                        // is raised, so subscribers receive a system that already has its service.
                        _connectionTesterService.StopTester(connectedService);
                        (vehicleSystem as VehicleSystem).SystemService = _diagnosticFrameworkServices.FactoryProvider.SystemFactory.Get(vehicleSystem.Controller.SystemType, connectedService, AppSettingsHandler.Instance.CurrentSettings.UnitGroup);
                        TriggerConnectionStatusChangedEvent(ECUConnectionStatus.Connected, connectedService, vehicleSystem);
                    }
                }

                // An empty or missing list simply ends the scan after logging.
                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10368) + methodName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(32), _classname, methodName);
            }
            return executeTask();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<ISystemConnectionResult> ConnectSystemAsync(IVehicleSystem system, bool connectThroughGateway, CancellationToken cancellationToken = default)
        {
            async Task<ISystemConnectionResult> executeTask()
            {
                // Connects one system on request and reports its progress to the screen's dialog.
                var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(9484);

                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(32), () => new List<Argument>
                {
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10880), Value = system, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10898) },
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10920), Value = connectThroughGateway, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(1374) },
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10288), Value = methodName, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10296) },
                }, _classname, methodName);

                // The progress of this connection reaches the screen's progress dialog through ConnectionStatusUpdate.
                var progressHandler = _connectionProgressHandler = new ConnectionProgressHandler(system, CommServices.Services.VCIs.VCIServiceRegistry.Instance.ActiveVCI?.Channels.ToList() ?? new List<CommServices.Services.VCIs.IVCIChannel>());
                // The handler is also stored in `_connectionProgressHandler`, replacing the
                // previous one on each call. Its channel list is a snapshot of the active VCI's
                // channels, or empty when no VCI is active.
                progressHandler.ConnectionStatusUpdate += ConnectionProgressHandler_ConnectionStatusUpdate;
                // Initialized is raised before the connection starts, so the dialog opens before
                // any step reports.
                progressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Initialized);
                // The flag alone picks the gateway or the direct connection.
                var connectionResult = await (connectThroughGateway switch
                {
                    true => ConnectSystemController(system, cancellationToken),
                    false => ConnectSystem(system, cancellationToken),
                });
                // A gateway connection cancelled between its steps gives no result; the screen gets the aborted request the direct connection reports.
                if (connectionResult == null && cancellationToken.IsCancellationRequested)
                    progressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.ConnectionRequestAborted, connectionResult = new SystemConnectionResult(CommsErrorCode.CommunicationConnectionOverwritten));
                // The progress handler is detached once the connection attempt has produced its
                // result.
                progressHandler.ConnectionStatusUpdate -= ConnectionProgressHandler_ConnectionStatusUpdate;
                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10940) + methodName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(32), _classname, methodName);

                // The result can be null when the gateway path gives none without cancellation;
                // callers such as GetFlashService test it with a null-conditional.
                return connectionResult;
            }

            return executeTask();
        }

        /// <summary>
        /// Relays recovery status from a recovery source to RecoveryStatusUpdated unchanged,
        /// keeping the original sender.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRecoveryStatusUpdate(object sender, IRecoveryStatusEventArgs eventArgs)
        {
            RecoveryStatusUpdated(sender, eventArgs);
        }

        /// <summary>
        /// A null system is ignored. Otherwise the tester is stopped, the system service closed, an
        /// open gateway closed and its handler detached, and Disconnected is reported with no comm
        /// service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisconnectSystem(IVehicleSystem vehicleSystem)
        {
            if (vehicleSystem != null)
            {
                var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10384);

                if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
                {
                    var arguments = new List<Argument>
                    {
                        new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10420), Value = vehicleSystem }
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _classname, methodName, arguments, null, null), LogLevel.Trace);
                }

                // The system must already have a SystemService of the concrete SystemService type,
                // because the close step below dereferences it.
                var vehicleSystemCommService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(vehicleSystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);

                // stop tester
                _connectionTesterService.StopTester(vehicleSystemCommService);

                // close service
                (vehicleSystem.SystemService as SystemService).CloseService();

                // close gateway
                var gatewayService = _commsGatewayRegistry.GetCommsGatewayService(vehicleSystem.Controller);
                // Only a gateway that is open is closed. The handler is detached together with the
                // close, matching where it was attached when the gateway was opened.
                if (gatewayService != null && gatewayService.IsOpen)
                {
                    gatewayService.CloseGateway();
                    gatewayService.GatewayConnectionStatusChanged -= GatewayConnectionStatusChanged;
                }

                // Disconnected is raised even when no gateway was involved, so subscribers always
                // hear of the disconnect.
                TriggerConnectionStatusChangedEvent(ECUConnectionStatus.Disconnected, null, vehicleSystem);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _classname, methodName, null, null, null), LogLevel.Trace);
            }
        }

        /// <summary>
        /// Returns an ECU flash service for the system. It reuses a connected comm service or
        /// connects first. It returns null when the connection fails or any exception, cancellation
        /// included, is thrown while connecting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<BaseServices.Services.ECUFlashing.ECUFlashServices.IECUFlashService> GetFlashService(IVehicleSystem system, bool connectThroughGateway, CancellationToken cancellationToken = default)
        {
            async Task<BaseServices.Services.ECUFlashing.ECUFlashServices.IECUFlashService> executeTask()
            {
                var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(9484);

                MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(9591), () => new List<Argument>
                {
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10880), Value = system, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10898) },
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10920), Value = connectThroughGateway, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(1374) },
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10288), Value = methodName, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10296) },
                }, _classname, methodName);

                // A comm service that is already connected is reused without reconnecting. The
                // flash service is built straight from it.
                if (system?.SystemService?.CommService != null && system.SystemService.CommService.IsConnected)
                {
                    MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10978) + system.Id + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11018) + system.SystemService.CommService.GetHashCode() + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11228) + methodName,
                        _classname, methodName);

                    return _diagnosticFrameworkServices.FactoryProvider.ECUFlashFactory.Get(system, system.SystemService.CommService, _diagnosticFrameworkServices.FactoryProvider, AppSettingsHandler.Instance.CurrentSettings.UnitGroup);
                }
                else
                {
                    MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11264) + system?.Id + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11304) + system?.SystemService?.CommService?.GetHashCode() + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11480) + methodName,
                        _classname, methodName);

                    // The connection goes through ConnectSystemAsync, so the progress dialog is
                    // driven the same way as for a plain connect.
                    try
                    {
                        // connect the required system
                        var connectionResult = await ConnectSystemAsync(system, connectThroughGateway, cancellationToken);

                        // if connection successful, return the new service
                        if (connectionResult?.IsSuccess == true)
                        {
                            // After a successful connection, the flash service is built from the
                            // system's SystemService comm service, read after connecting.
                            MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11516) + methodName, _classname, methodName);
                            return _diagnosticFrameworkServices.FactoryProvider.ECUFlashFactory.Get(system, system.SystemService.CommService, _diagnosticFrameworkServices.FactoryProvider, AppSettingsHandler.Instance.CurrentSettings.UnitGroup);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including OperationCanceledException, is logged with the
                        // system id and turned into a null result rather than propagated.
                        MsgLogger.Instance.CanLogAndWriteLine(() => j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10478) + system?.Id + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11652), _classname, methodName, () => new List<Argument>
                        {
                            new Argument { Name = nameof(ex), Value = ex, Type = ex.GetType().ToString() }
                        });
                        return null;
                    }
                }

                // Reached when the connection result is null or not successful.
                return null;
            }

            return executeTask();
        }

        /// <summary>
        /// Add or Update gateway service to the registry
        /// </summary>
        /// <param name="gatewayServiceType">comms Gateway service Type</param>
        /// <param name="commsGatewayService">comms gateway service object</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddOrUpdateGatewayService(string gatewayServiceType, ICommsGatewayService commsGatewayService)
        {
            var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10450);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _classname, methodName, null, null, null), LogLevel.Trace);

            // The scans, DisconnectSystem and event raising later look gateways up in this
            // registry by controller.
            _commsGatewayRegistry.AddOrUpdateGatewayService(gatewayServiceType, commsGatewayService);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _classname, methodName, null, null, null), LogLevel.Trace);
        }

        /// <summary>
        /// Links systems across three category levels, chosen by whether a system's
        /// SystemCategories contains the literal for that level. A system can fall into more than
        /// one level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ArrangeVehiclesystemHierarchy(ref List<IVehicleSystem> vehicleSystems)
        {
            //Table level
            List<IVehicleSystem> tableLevelSystems = vehicleSystems.Where(o => (o as VehicleSystem)!.SystemCategories.Contains(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11874))).ToList();

            //Engine module level
            List<IVehicleSystem> engineModuleVehicles = vehicleSystems.Where(o => (o as VehicleSystem)!.SystemCategories.Contains(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11880))).ToList();
            foreach (var systemForEngModule in engineModuleVehicles)
            {
                foreach (var systemForTableLevel in tableLevelSystems)
                {
                    if ((systemForEngModule as VehicleSystem).SystemCategories.Contains((systemForTableLevel as VehicleSystem).SystemCategories[0]))
                    {
                        CommunicationGateway? communicationGateway = ((systemForEngModule as VehicleSystem)!.Controller as MetadataServices.Models.ECU)!.CommunicationGateways?.Where((gateway) =>
                        {
                            var result = false;

                            return result;
                        }).FirstOrDefault();

                        if (communicationGateway != null)
                        {
                            systemForTableLevel.Children.Add(systemForEngModule);
                            systemForEngModule.Parents.Add(systemForTableLevel);
                        }
                    }
                }
            }

            //CEModule level
            List<IVehicleSystem> ceModuleVehicles = vehicleSystems.Where(o => (o as VehicleSystem)!.SystemCategories.Contains(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11888))).ToList();
            // Each CE-module system is added to SubSystems of every system whose Id appears in its
            // ParentSystemIds. The search covers the whole list, not only the table level. A
            // system with two parent ids appears under both parents.
            foreach (var systemForCEModule in ceModuleVehicles)
            {
                foreach (var systemId in (systemForCEModule as VehicleSystem).ParentSystemIds)
                {
                    // Find returns the first system with a matching Id. An id with no match is
                    // logged at trace level and skipped.
                    var systemForTableLevel = vehicleSystems.Find(sysctrl => sysctrl.Id == systemId);
                    if (systemForTableLevel != null)
                    {
                        (systemForTableLevel as VehicleSystem).SubSystems.Add(systemForCEModule);
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10504) + systemForCEModule.Id + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10538), _classname, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10718), null, null, null), LogLevel.Trace);
                    }
                }
            }
        }

        /// <summary>
        /// Handles status changes from gateways opened by the primary scan. Only Connected is
        /// forwarded, and states other than Connected are only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GatewayConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10780);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _classname, methodName, null, null, null), LogLevel.Trace);
            // trigger gateway connection status changed event
            if (e == ECUConnectionStatus.Connected)
            {
                // gateway connection sucess
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10844), _classname, methodName, null, null, null), LogLevel.Info);
                // Forwarded without a comm service or vehicle system. Subscribers therefore
                // receive Connected with a null VehicleSystem, and the gateway lookup in the
                // raiser gets a null controller.
                TriggerConnectionStatusChangedEvent(e, null, null);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(46), _classname, methodName, null, null, null), LogLevel.Info);
        }

        /// <summary>
        /// All connection status events in this file are raised through here. The arguments carry
        /// the status, optional comm service, system, error code, and the gateway registered for
        /// the system's controller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerConnectionStatusChangedEvent(ECUConnectionStatus connectionStatus, ICommService? commService = null, IVehicleSystem? vehicleSystem = null, CommsErrorCode errorCode = CommsErrorCode.COMMSRESULTOK)
        {
            var methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10876);

            // Arguments are only built when trace logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10950), Value = connectionStatus, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(7898) },
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10420), Value = vehicleSystem, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(10986) },
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11018), Value = errorCode, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11040) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _classname, methodName, arguments, null, null), LogLevel.Trace);
            }

            // Handlers run synchronously on the calling thread before this returns, which is why
            // the scan's collector sees events in order. With no subscribers nothing is raised.
            // The gateway lookup receives null when no vehicle system is given.
            ConnectionStatusChanged?.Invoke(this, new ConnectionEventArgs(connectionStatus,
                                                             commService,
                                                             vehicleSystem,
                                                             errorCode,
                                                             _commsGatewayRegistry.GetCommsGatewayService(vehicleSystem?.Controller)));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(26), _classname, methodName, null, null, null), LogLevel.Trace);
        }
    }
}
