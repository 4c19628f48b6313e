using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using Common;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Xunit;

// These tests and ConnectionTests share the adapter stand-in and its registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaseServices.Tests
{
    public class RoundSevenBaseTests
    {
        private sealed class Factories : IFactoryProvider, ICommFactory, ISystemFactory
        {
            public readonly DataTests.SimulatedEcuComm Comm = new DataTests.SimulatedEcuComm();
            public ISystemFactory SystemFactory => this;
            public IMetadataFactory MetadataFactory => null;
            public IFeatureFactory FeatureFactory => null;
            public ICommFactory CommFactory => this;
            public IEcuFlashFactory ECUFlashFactory { get; set; }
            public IOfflineFeatureFactory OfflineFeatureFactory => null;
            public ICommService Get(Controller controller, LanguageCode code, bool useCached = true) => Comm;
            public void Close() { }
            public ISystemService Get(string systemType, ICommService commService, UnitGroup unitGroup) => new Sys(commService);
        }

        private sealed class Sys : SystemService
        {
            public Sys(ICommService comm) : base(comm) { _dataService = new DataTests.EcuDataService(comm); }
        }

        private sealed class Products : IApplicationMetadataService
        {
            public List<SupportedProductProperties> GetSupportedProducts() => new List<SupportedProductProperties>
            {
                new SupportedProductProperties { Id = "BMS", TitleMnemonic = "BMS", SubTitleMnemonic = "", ProductType = "BMS", SystemType = "BMS", ProductCategory = "BMS", SystemCategories = new List<string> { "BMS" }, SupportsSimulator = "", IsHidden = "", IsSystemRecoverySupported = "",
                    ECU = new ECU { SystemStateIdentifications = new SystemStateIdentification { Identifiers = new List<Identifier> { new Identifier { Id = "F18C", Type = "DID", Name = "Name", Description = "ControllerName" } } } } }
            };
            public List<string> GetSupportedProductCategories() => new List<string>();
            public List<string> GetDiagSessionOTAParameters() => new List<string>();
            public void UpdateDiagSessionOTAParameters(List<string> parameters) { }
        }

        private static ConnectionService NewService(Factories factories)
        {
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Initialize(null);
            var service = new ConnectionService(CommServices.Services.Comms.VCIDriverType.RP1210C, new ConnectionServiceResources
            {
                FactoryProvider = factories,
                ApplicationMetadataService = new Products(),
                TranslationMetadataService = new TranslationMetadataService(System.IO.Path.GetTempPath())
            });
            service.SetActiveVCI(Assert.Single(service.GetInstalledVCIs()));
            return service;
        }

        /// <summary>The connection dialog hears on which channel of the adapter the system is scanned.</summary>
        [Fact]
        public async Task TheProgressDialogHearsTheChannelBeingScanned()
        {
            var service = NewService(new Factories());
            var updates = new List<IConnectionStatusEventArgs>();
            service.ConnectionStatusUpdate += (s, e) => updates.Add(e);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            Assert.True((await service.ConnectSystemAsync(system, false)).IsSuccess);

            var scanning = updates.First(u => u.Status == ConnectionProgressStatus.Scanning);
            Assert.Same(system.Controller.VCIChannel, scanning.ScanningOnVCIChannel);
            Assert.NotNull(scanning.ScanningOnVCIChannel);
        }

        /// <summary>The controller name read while connecting is the name the work orders take from the controller.</summary>
        [Fact]
        public async Task TheControllerNameReadWhileConnectingIsTheControllersName()
        {
            var factories = new Factories();
            factories.Comm.Values["F18C"] = "ECM-7";
            var service = NewService(factories);
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            Assert.True((await service.ConnectSystemAsync(system, false)).IsSuccess);

            Assert.Equal("ECM-7", system.Controller.ControllerName);
        }
    }
}
