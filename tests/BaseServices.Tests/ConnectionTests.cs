using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>
    /// Connects a vehicle system over the adapter stand-in: the connection service lists the
    /// interfaces, builds the systems from the application metadata and opens the system's service.
    /// </summary>
    public class ConnectionTests
    {
        private sealed class EcuSystemService : SystemService
        {
            public EcuSystemService(ICommService comm) : base(comm) { _dataService = new DataTests.EcuDataService(comm); }
        }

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
            public ISystemService Get(string systemType, ICommService commService, UnitGroup unitGroup) => new EcuSystemService(commService);
        }

        private sealed class Products : IApplicationMetadataService
        {
            public List<SupportedProductProperties> GetSupportedProducts() => new List<SupportedProductProperties>
            {
                new SupportedProductProperties { Id = "BMS", TitleMnemonic = "BMS", SubTitleMnemonic = "", ProductType = "BMS", SystemType = "BMS", ProductCategory = "BMS", SupportsSimulator = "", IsHidden = "", IsSystemRecoverySupported = "", ECU = new ECU() }
            };
            public List<string> GetSupportedProductCategories() => new List<string>();
            public List<string> GetDiagSessionOTAParameters() => new List<string>();
            public void UpdateDiagSessionOTAParameters(List<string> parameters) { }
        }

        [Fact]
        public async Task ConnectsTheSystemDirectlyAndOpensItsService()
        {
            var factories = new Factories();
            var service = new ConnectionService(VCIDriverType.RP1210C, new ConnectionServiceResources
            {
                FactoryProvider = factories,
                ApplicationMetadataService = new Products(),
                TranslationMetadataService = new TranslationMetadataService(System.IO.Path.GetTempPath())
            });
            service.SetActiveVCI(Assert.Single(service.GetInstalledVCIs()));
            IVehicleSystem system = Assert.Single(service.GetAllSupportedSystems(CommType.CAN));

            ISystemConnectionResult result = await service.ConnectSystemAsync(system, false);

            Assert.Equal(CommsErrorCode.NoError, result.ErrorCode);
            Assert.IsType<EcuSystemService>(system.SystemService);
            service.Teardown();
        }
    }
}
