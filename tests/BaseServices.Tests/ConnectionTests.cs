using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.SystemRecovery;
using BaseServices.SystemRecovery;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Xunit;

// The test classes of this assembly share the adapter stand-in and its registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaseServices.Tests
{
    /// <summary>
    /// Connects a vehicle system over the adapter stand-in: the connection service lists the
    /// interfaces, builds the systems from the application metadata and opens the system's service;
    /// then the gateway flag, disconnect, teardown and recovery through a sub-system.
    /// </summary>
    public class ConnectionTests
    {
        private sealed class EcuSystemService : SystemService
        {
            public EcuSystemService(ICommService comm) : base(comm) { _dataService = new DataTests.EcuDataService(comm); }
        }

        private sealed class Factories : IFactoryProvider, ICommFactory, ISystemFactory
        {
            public ICommService Comm = new DataTests.SimulatedEcuComm();
            public ISystemFactory SystemFactory => this;
            public IMetadataFactory MetadataFactory => null;
            public IFeatureFactory FeatureFactory => null;
            public ICommFactory CommFactory => this;
            public IEcuFlashFactory ECUFlashFactory { get; set; }
            public IOfflineFeatureFactory OfflineFeatureFactory => null;
            public ICommService Get(Controller controller, LanguageCode code, bool useCached = true) => Comm;
            public void Close() { }
            public System.Func<ICommService, ISystemService> MakeSystemService = comm => new EcuSystemService(comm);
            public ISystemService Get(string systemType, ICommService commService, UnitGroup unitGroup) => MakeSystemService(commService);
        }

        private sealed class Products : IApplicationMetadataService
        {
            public List<CommunicationGateway> Gateways;
            public SystemStateIdentification Identification;
            public Identification Identifications;
            public List<SupportedProductProperties> GetSupportedProducts() => new List<SupportedProductProperties>
            {
                new SupportedProductProperties { Id = "BMS", TitleMnemonic = "BMS", SubTitleMnemonic = "", ProductType = "BMS", SystemType = "BMS", ProductCategory = "BMS", SystemCategories = new List<string> { "BMS" }, SupportsSimulator = "", IsHidden = "", IsSystemRecoverySupported = "", ECU = new ECU { CommunicationGateways = Gateways, SystemStateIdentifications = Identification, Identifications = Identifications } }
            };
            public List<string> GetSupportedProductCategories() => new List<string>();
            public List<string> GetDiagSessionOTAParameters() => new List<string>();
            public void UpdateDiagSessionOTAParameters(List<string> parameters) { }
        }

        /// <summary>A comm service whose ECU recovers on the third try; its first open registers the controller on the adapter stand-in as the lost connection had.</summary>
        private sealed class RecoverableComm : CommService, IRecoverable
        {
            public int Attempts;

            public RecoverableComm() : base(System.IO.Path.GetTempPath(), new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object>()) }) { }

            public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
            {
                if (Controller == null) { await base.OpenConnection(controller, startTesterPresent, cancellationToken); }
                return new CommsResult(true);
            }

            public Task<ISystemRecoveryResult> TryRecoverAsync(CancellationToken cancellationToken = default) => Task.FromResult<ISystemRecoveryResult>(new SystemRecoveryResult(++Attempts == 3));
        }

        /// <summary>An ECU whose identifiers read as text, as part numbers do.</summary>
        private sealed class TextIdentifiedComm : DataTests.SimulatedEcuComm
        {
            public override ParameterValue Read(string id, bool useCachedIfAvailable = true) => new ParameterValue { Id = id, Type = ValueDataType.String, Value = Values[id] };
        }

        /// <summary>An ECU whose software version reads as a number.</summary>
        private sealed class VersionIdentifiedComm : DataTests.SimulatedEcuComm
        {
            public override ParameterValue Read(string id, bool useCachedIfAvailable = true) => new ParameterValue { Id = id, Type = ValueDataType.Double, Value = 2.5 };
        }

        /// <summary>An ECU whose identifiers read as raw bytes (Clob).</summary>
        private sealed class ClobIdentifiedComm : DataTests.SimulatedEcuComm
        {
            public override ParameterValue Read(string id, bool useCachedIfAvailable = true) => new ParameterValue { Id = id, Type = ValueDataType.Clob, Value = new byte[] { 0x41, 0x42 } };
        }

        /// <summary>The ECU side of a gateway: records the controller it is opened on.</summary>
        private sealed class Gateway : ICommsGatewayService
        {
            public Controller OpenedOn;
            public event System.EventHandler<ECUConnectionStatus> GatewayConnectionStatusChanged { add { } remove { } }
            public bool IsOpen => OpenedOn != null;
            public Controller GatewayController => OpenedOn;
            public string GatewaySystemName { get; set; }
            public ICommService VehicleCommService => null;
            public ECUConnectionStatus ConnectionStatus => ECUConnectionStatus.Connected;
            public Task<ICommsResult> OpenGateway(ICommService commService, Controller controller) { OpenedOn = controller; return Task.FromResult<ICommsResult>(new CommsResult(true)); }
            public Task<System.Tuple<bool, CommsErrorCode>> Open(CommType commType, Controller controller, CancellationToken token) => Task.FromResult(System.Tuple.Create(true, CommsErrorCode.NoError));
            public Task<ICommsResult> ResumeGatewayInterface() => OpenGateway(null, OpenedOn);
            public void SuspendGatewayInterface() { }
            public void CloseGateway() => OpenedOn = null;
            public void SetConnectionComplete() { }
        }

        private static ConnectionService NewService(Factories factories, Products products = null)
        {
            // Plugs the adapter stand-in in again, as an earlier test's Teardown unloaded it.
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Initialize(null);
            var service = new ConnectionService(VCIDriverType.RP1210C, new ConnectionServiceResources
            {
                FactoryProvider = factories,
                ApplicationMetadataService = products ?? new Products(),
                TranslationMetadataService = new TranslationMetadataService(System.IO.Path.GetTempPath())
            });
            service.SetActiveVCI(Assert.Single(service.GetInstalledVCIs()));
            return service;
        }

        [Fact]
        public async Task ConnectsTheSystemDirectlyAndOpensItsService()
        {
            var factories = new Factories();
            ((DataTests.SimulatedEcuComm)factories.Comm).Values["F18C"] = "ECM-7";
            var service = NewService(factories, new Products { Identification = new SystemStateIdentification { Identifiers = new List<Identifier> { new Identifier { Id = "F18C", Type = "DID", Name = "Name", Description = "ControllerName" } } } });
            var updates = new List<IConnectionStatusEventArgs>();
            service.ConnectionStatusUpdate += (s, e) => updates.Add(e);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            ISystemConnectionResult result = await service.ConnectSystemAsync(system, false);

            Assert.Equal(CommsErrorCode.NoError, result.ErrorCode);
            Assert.IsType<EcuSystemService>(system.SystemService);
            // The connection dialog hears on which channel the system is scanned; the work orders take the name read while connecting.
            Assert.NotNull(system.Controller.VCIChannel);
            Assert.Same(system.Controller.VCIChannel, updates.First(u => u.Status == ConnectionProgressStatus.Scanning).ScanningOnVCIChannel);
            Assert.Equal("ECM-7", system.Controller.ControllerName);
        }

        [Fact]
        public async Task AUnitIsIdentifiedAsItsIdentifiersConditionAndTypesSay()
        {
            async Task<CommsErrorCode> Connect(DataTests.SimulatedEcuComm comm, string condition, params Identifier[] identifiers)
            {
                var service = NewService(new Factories { Comm = comm }, new Products { Identifications = new Identification { Condition = condition, Identifiers = identifiers.ToList() } });
                return (await service.ConnectSystemAsync(Assert.Single(service.GetAllSupportedSystems(CommType.CAN)), false)).ErrorCode;
            }
            var comm = new TextIdentifiedComm();
            comm.Values["PN"] = "PN-7";
            comm.Values["HW"] = "HW-2";

            // The part number differs, so the unit is another system even though its hardware id matches.
            Assert.Equal(CommsErrorCode.SystemIdentificationFailed, await Connect(comm, "ALL",
                new Identifier { Id = "PN", Type = "MATCH", Value = "PN-9" }, new Identifier { Id = "HW", Type = "MATCH", Value = "HW-2" }));
            // A part number equal to the excluded one is not this system.
            Assert.Equal(CommsErrorCode.SystemIdentificationFailed, await Connect(comm, "ANY", new Identifier { Id = "PN", Type = "NOT_EQUAL", Value = "PN-7" }));
            // Version 2.5 is at least 2, so the unit is this system and connects.
            Assert.Equal(CommsErrorCode.NoError, await Connect(new VersionIdentifiedComm(), "ANY", new Identifier { Id = "SW", Type = "GREATER_THAN_OR_EQUAL_TO", Value = "2" }));
        }

        [Fact]
        public async Task AConnectThatWorksOnTheActiveAdapterStaysOnItsDefaultChannel()
        {
            var service = NewService(new Factories());
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            object loader = ((System.Collections.IList)typeof(VCIServiceRegistry).GetField("_vciDriverLoaders", flags).GetValue(VCIServiceRegistry.Instance))[0];
            var loaded = (Dictionary<VCIDriverType, List<IVehicleCommunicationInterface>>)typeof(VCIServiceRegistry).GetField("_driverLoaders", flags).GetValue(VCIServiceRegistry.Instance);
            loaded[VCIDriverType.UNKNOW] = (List<IVehicleCommunicationInterface>)loader.GetType().GetMethod("Load").Invoke(loader, null);   // a second adapter
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            ISystemConnectionResult result = await service.ConnectSystemAsync(system, false);
            loaded.Remove(VCIDriverType.UNKNOW);

            Assert.Equal(CommsErrorCode.NoError, result.ErrorCode);
            Assert.Same(VCIServiceRegistry.Instance.ActiveVCI.DefaultChannel, system.Controller.VCIChannel);
        }

        [Fact]
        public void AByteIdentifierIsRecordedAsTheHexTextItIsComparedAs()
        {
            var controller = new Controller { Identifications = new Identification { Condition = "ANY", Identifiers = new List<Identifier> { new Identifier { Id = "ID", Type = "CONTAINS", Value = "99" } } } };

            VehicleSystemIdentifierValidator.Instance.IdentifySystem(controller, new ClobIdentifiedComm(), out List<string> detected, false);

            // The scan matches other systems by this text when the system could not be identified.
            Assert.Equal("4142", Assert.Single(detected));
        }

        // ConnectionViewModel.Connect connects an auto-scanned system through the gateway and reads IsSuccess of the
        // result once the progress dialog's Cancel ends it: the cancelled request comes back aborted, as a direct one.
        [Fact]
        public async Task ACancelledGatewayConnectionReportsTheAbortedRequest()
        {
            var service = NewService(new Factories());
            var updates = new List<IConnectionStatusEventArgs>();
            service.ConnectionStatusUpdate += (s, e) => updates.Add(e);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            ISystemConnectionResult result = await service.ConnectSystemAsync(system, true, new CancellationToken(true));

            Assert.False(result.IsSuccess);
            Assert.Equal(ConnectionProgressStatus.CancelRequested, updates.Last().Status);
        }

        [Fact]
        public async Task GatewayConnectionWithoutADetectedPrimarySystemGoesDirectAndDisconnectIsReported()
        {
            var service = NewService(new Factories());
            var statuses = new List<ECUConnectionStatus>();
            service.ConnectionStatusChanged += (s, e) => statuses.Add(e.ConnectionStatus);
            service.AddOrUpdateGatewayService("CAN", null);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            Assert.Equal(CommsErrorCode.NoError, (await service.ConnectSystemAsync(system, true)).ErrorCode);
            service.DisconnectSystem(system);

            Assert.Equal(ECUConnectionStatus.Disconnected, statuses.Last());
            Assert.False(service.IsConnectionActive());
            service.Teardown();
            Assert.Empty(service.GetAllSupportedSystems(CommType.CAN));
        }

        [Fact]
        public async Task TheScanDetectsThePrimarySystemAndItsSystemConnectsThroughTheRegisteredGateway()
        {
            var service = NewService(new Factories(), new Products { Gateways = new List<CommunicationGateway> { new CommunicationGateway { Type = "BMS", Value = "CanGw" } } });
            var gateway = new Gateway();
            service.AddOrUpdateGatewayService("CanGw", gateway);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            await service.ScanVehicleSystemAsync(CommType.CAN);
            ISystemConnectionResult result = await service.ConnectSystemAsync(system, true);

            Assert.Same(system.Controller, gateway.OpenedOn);
            Assert.Equal("BMS", gateway.GatewaySystemName);
            Assert.Equal(CommsErrorCode.NoError, result.ErrorCode);
        }

        /// <summary>An ECU that gives no answer to the connection request.</summary>
        private sealed class SilentComm : DataTests.SimulatedEcuComm
        {
            public override Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default) =>
                Task.FromResult<ICommsResult>(new CommsResult(false, CommsErrorCode.FAILURE_NO_RESPONSE));
        }

        /// <summary>A system service whose data service is missing, so it cannot open.</summary>
        private sealed class UnopenableSystemService : SystemService
        {
            public UnopenableSystemService(ICommService comm) : base(comm) { }
        }

        [Theory]
        [InlineData(0, CommsErrorCode.FAILURE_NO_RESPONSE)]
        [InlineData(1, CommsErrorCode.CannotCreateSystemService)]
        [InlineData(2, CommsErrorCode.ErrorCode_OpenSystemNegGeneralFailure)]
        public async Task AConnectThatFailsReportsItsCodeAndAttachesNoService(int failure, CommsErrorCode expected)
        {
            var factories = new Factories();
            if (failure == 0) factories.Comm = new SilentComm();
            if (failure == 1) factories.MakeSystemService = comm => null;
            if (failure == 2) factories.MakeSystemService = comm => new UnopenableSystemService(comm);
            var service = NewService(factories);
            var updates = new List<IConnectionStatusEventArgs>();
            service.ConnectionStatusUpdate += (s, e) => updates.Add(e);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            ISystemConnectionResult result = await service.ConnectSystemAsync(system, false);

            Assert.Equal(expected, result.ErrorCode);
            Assert.Null(system.SystemService);
            Assert.Equal(ConnectionProgressStatus.FailedToConnect, updates.Last().Status);
        }

        [Fact]
        public async Task AScanWithoutAnAnsweringUnitEndsSayingNoSystemWasFound()
        {
            var service = NewService(new Factories { Comm = new SilentComm() });
            var statuses = new List<VehicleSystemScanProgressStatus>();
            service.VehicleSystemScanStatusChanged += (s, e) => statuses.Add(e.Status);
            Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            await service.ScanVehicleSystemAsync(CommType.CAN, CancellationToken.None);

            Assert.Equal(VehicleSystemScanProgressStatus.NoSystemFound, statuses.Last());
        }

        [Fact]
        public async Task RecoversThroughTheSubSystemNamedForRecoveryRetryingItsComm()
        {
            var comm = new RecoverableComm();
            var service = NewService(new Factories { Comm = comm });
            var updates = new List<IRecoveryStatusEventArgs>();
            service.RecoveryStatusUpdated += (s, e) => updates.Add(e);
            var sub = new FlashTests.TestSystem { Id = "Boot", IsSystemRecoverySupported = true };
            sub.Controller.BaudRate = Diagnostics.Communications.RP1210Channel.Baud_250K;
            sub.Controller.SelectedProtocol = "CAN";
            await comm.OpenConnection(sub.Controller);
            var system = new FlashTests.TestSystem { SystemRecoverableOn = "Boot" };
            system.SubSystems.Add(sub);

            ISystemRecoveryResult result = await service.TryRecoverSystemAsync(system, CancellationToken.None);

            Assert.True(result.IsSuccess);
            Assert.Equal(3, comm.Attempts);
            system.SystemRecoverableOn = "Other";
            Assert.Equal(0x0101000A, (await service.TryRecoverSystemAsync(system, CancellationToken.None)).ErrorCode);
            Assert.Equal(0x0101000A, updates.Last().SystemRecoveryResult.ErrorCode);
        }
    }
}
