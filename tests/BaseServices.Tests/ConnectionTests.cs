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
    /// The connection service's rules that no shipped product reaches: how a unit is identified by the identifiers a
    /// product lists, and a system connecting through the gateway its product names. The connects of the shipped
    /// systems are tested in VelriVex.Tests, as DiagnosticAPIs joins them.
    /// </summary>
    public class ConnectionTests
    {
        private sealed class EcuSystemService : SystemService
        {
            public EcuSystemService(ICommService comm) : base(comm) { _dataService = DataTests.Data(comm); }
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
            public ISystemService Get(string systemType, ICommService commService, UnitGroup unitGroup) => new EcuSystemService(commService);
        }

        private sealed class Products : IApplicationMetadataService
        {
            public List<CommunicationGateway> Gateways;
            public SystemStateIdentification Identification;
            public List<string> Parents;
            public List<SupportedProductProperties> GetSupportedProducts() => new List<SupportedProductProperties>
            {
                new SupportedProductProperties { Id = "BMS", TitleMnemonic = "BMS", SubTitleMnemonic = "", ProductType = "BMS", SystemType = "BMS", ProductCategory = "BMS", SystemCategories = new List<string> { "BMS" }, ParentSystemIds = Parents, SupportsSimulator = "", IsHidden = "", IsSystemRecoverySupported = "", ECU = new ECU { CommunicationGateways = Gateways, SystemStateIdentifications = Identification } }
            };
            public List<string> GetSupportedProductCategories() => new List<string>();
            public List<string> GetDiagSessionOTAParameters() => new List<string>();
            public void UpdateDiagSessionOTAParameters(List<string> parameters) { }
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

        // The shipped products identify a unit only by its answer to a read (TELMERIO, GEN45 and GTIS5 LORNETIA, DID F18C): the
        // other conditions and identifier types get their identifiers on the controller, as from a product's metadata.
        [Fact]
        public void AUnitIsIdentifiedAsItsIdentifiersConditionAndTypesSay()
        {
            SystemIdentifierMatchResult Identify(DataTests.SimulatedEcuComm comm, string condition, params Identifier[] identifiers) =>
                VehicleSystemIdentifierValidator.Instance.IdentifySystem(new Controller { Identifications = new Identification { Condition = condition, Identifiers = identifiers.ToList() } }, comm, out List<string> detected, false);
            var comm = new TextIdentifiedComm();
            comm.Values["PN"] = "PN-7";
            comm.Values["HW"] = "HW-2";

            // The part number differs, so the unit is another system even though its hardware id matches.
            Assert.Equal(SystemIdentifierMatchResult.Mismatched, Identify(comm, "ALL",
                new Identifier { Id = "PN", Type = "MATCH", Value = "PN-9" }, new Identifier { Id = "HW", Type = "MATCH", Value = "HW-2" }));
            // A part number equal to the excluded one is not this system.
            Assert.Equal(SystemIdentifierMatchResult.Mismatched, Identify(comm, "ANY", new Identifier { Id = "PN", Type = "NOT_EQUAL", Value = "PN-7" }));
            // Version 2.5 is at least 2, so the unit is this system.
            Assert.Equal(SystemIdentifierMatchResult.Matched, Identify(new VersionIdentifiedComm(), "ANY", new Identifier { Id = "SW", Type = "GREATER_THAN_OR_EQUAL_TO", Value = "2" }));
        }

        [Fact]
        public void AByteIdentifierIsRecordedAsTheHexTextItIsComparedAs()
        {
            var controller = new Controller { Identifications = new Identification { Condition = "ANY", Identifiers = new List<Identifier> { new Identifier { Id = "ID", Type = "CONTAINS", Value = "99" } } } };

            VehicleSystemIdentifierValidator.Instance.IdentifySystem(controller, new ClobIdentifiedComm(), out List<string> detected, false);

            // The scan matches other systems by this text when the system could not be identified.
            Assert.Equal("4142", Assert.Single(detected));
        }

        // No shipped product names a gateway or an identifier of its state, so the product here names both; the
        // work orders take the controller's name read while connecting.
        [Fact]
        public async Task TheScanDetectsThePrimarySystemAndItsSystemConnectsThroughTheRegisteredGateway()
        {
            var factories = new Factories();
            ((DataTests.SimulatedEcuComm)factories.Comm).Values["F18C"] = "ECM-7";
            var service = NewService(factories, new Products { Gateways = new List<CommunicationGateway> { new CommunicationGateway { Type = "BMS", Value = "CanGw" } },
                Identification = new SystemStateIdentification { Identifiers = new List<Identifier> { new Identifier { Id = "F18C", Type = "DID", Name = "Name", Description = "ControllerName" } } } });
            var gateway = new Gateway();
            service.AddOrUpdateGatewayService("CanGw", gateway);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            await service.ScanVehicleSystemAsync(CommType.CAN);
            ISystemConnectionResult result = await service.ConnectSystemAsync(system, true);

            Assert.Same(system.Controller, gateway.OpenedOn);
            Assert.Equal("BMS", gateway.GatewaySystemName);
            Assert.Equal(CommsErrorCode.NoError, result.ErrorCode);
            Assert.Equal("ECM-7", system.Controller.ControllerName);
        }

        // No shipped product names a parent system, so the product here names one: it is not a core system.
        [Fact]
        public async Task TheScanConnectsASystemThatIsNotACoreSystem()
        {
            var service = NewService(new Factories(), new Products { Parents = new List<string> { "PACK" } });
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            await service.ScanVehicleSystemAsync(CommType.CAN);

            Assert.NotNull(system.SystemService);
        }
    }
}
