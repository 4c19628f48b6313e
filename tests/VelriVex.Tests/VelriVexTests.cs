using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using Diagnostics.Communications;
using EltaNia.Models.Reports;
using EltaNia.Services;
using SecurityServices;
using Xunit;

// The tests of this assembly share DiagnosticAPIs.Instance, which each initializes with its own folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelriVex.Tests
{
    /// <summary>
    /// The program's services as DiagnosticAPIs joins them: the shipped application metadata lists the
    /// systems, the factories build each family's comm and system services over the adapter stand-in.
    /// </summary>
    public class VelriVexTests
    {
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velri" + Guid.NewGuid().ToString("N"))).FullName;

        private static IConnectionService Api()
        {
            lock (Dir)
            {
                DiagnosticAPIs.Instance.Initialize(new AppConfiguration { WorkingDir = Dir, BaseDir = Dir, ToolID = new byte[4], ToolInstance = new byte[4], ToolVersion = new byte[4] }, ReleaseEnvironment.Production);
                var api = DiagnosticAPIs.Instance.ConnectionService;
                api.SetActiveVCI(api.GetInstalledVCIs().Single());
                // Every controller answers tester present, session requests and identifier reads.
                RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 0 } : null;
                return api;
            }
        }

        private static async Task<IVehicleSystem> Connect(string category)
        {
            var system = Api().GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == category);
            var result = await Api().ConnectSystemAsync(system, false);
            Assert.True(result.IsSuccess, category + ": " + result.ErrorCode);
            return system;
        }

        [Fact]
        public async Task InitializeAndLogOn()
        {
            Assert.NotEmpty(Api().GetAllSupportedSystems(CommType.CAN));
            // A token the security gateway did not issue is refused before any token provider runs.
            var forged = (AuthToken)Activator.CreateInstance(typeof(AuthToken), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "a.b.c", "x", null }, null);
            Assert.False(await DiagnosticAPIs.Instance.Logon(forged));
        }

        // The connected family serves its first screen's feature (an id a family does not serve throws), and the screen, which
        // looks the service up again on each call, gets the one it opened.
        [Theory]
        [InlineData("CANY2", "FAULTS"), InlineData("CCU2", "FAULTS"), InlineData("Galrotec", "FAULTS")]
        [InlineData("GEN45", "GEN45DTC"), InlineData("GTIS5", "FAULTS"), InlineData("MSCM", "FAULTS")]
        [InlineData("Norledor", "FAULTS"), InlineData("VCCU", "DTSFContainer"), InlineData("CYLADOR", "FAULTS")]
        public async Task FamilyConnectsAndServesAFeature(string category, string featureId)
        {
            var system = await Connect(category);
            var service = system.SystemService.GetFeatureService(featureId);
            Assert.NotNull(service);
            Assert.Same(service, system.SystemService.GetFeatureService(featureId));
        }

        // GEN45 enters its extended session as it opens, which the image's sim comm service answers. A fault saved in the
        // image is read back with its code and saved count.
        [Theory]
        [InlineData("ZENVAZA")]
        [InlineData("GEN45")]
        public async Task SavedImageConnectsAsSimulatedController(string systemType)
        {
            var orders = (WorkorderService)Api().GetOfflineFeatureService("WORKORDER");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);   // the user's application data
            // An image as the work-order service saves it (GenerateSCMImage's destination).
            var serial = new BaseServices.Models.Parameter(new MetadataServices.Models.ParameterProperties { Id = "ECMSN" }) { RawValue = new ParameterValue("ECMSN", ValueDataType.STRING, "SN-7", null) };
            // With a fault, its code and its extended data (the count).
            var dtc = new DTCValue { Code = 0x1A2B, Status = 8, SPN = 110, FMI = 3 };
            orders.ImageServices.CreateSCMImage(new EltaNia.Models.Workorder.Image.ImageData { Parameters = new ParameterGroup { serial }, DTCs = new List<DTCValue> { dtc },
                ExtendedDataRecords = new Dictionary<long, List<CommServices.Models.DTCExtendedDataRecord>> { { dtc.Code, new List<CommServices.Models.DTCExtendedDataRecord> { new CommServices.Models.DTCExtendedDataRecord { DTCCount = 4 } } } } },
                new EltaNia.Models.Workorder.ImageInputArguments { DestinationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files\\img1" }, System.Threading.CancellationToken.None);
            // As the work-order screen connects it: the image's controller points at the file and connects as Simulated.
            var system = Api().GetAllSupportedSystems(CommType.Image).First(s => s.Controller.SystemType == systemType);
            system.Controller.OverrideSimulatorFile = orders.GetImageFilePath("img1");
            system.Controller.CommType = CommType.Simulated;
            BaseServices.AppSettingsHandler.Instance.SetLanguage(LanguageCode.FrFR);   // what DiagnosticAPIs.SetLanguageCode stores
            var result = await Api().ConnectSystemAsync(system, false);
            BaseServices.AppSettingsHandler.Instance.SetLanguage(LanguageCode.EN);
            Assert.True(result.IsSuccess, result.ErrorCode.ToString());
            Assert.Equal("SN-7", system.SystemService.CommService.Read("ECMSN").Value);
            Assert.Equal(LanguageCode.FR, system.SystemService.CommService.LanguageCode);
            if (systemType == "GEN45")   // ZENVAZA serves no faults
            {
                EltaNia.Models.Feature.DTCElement fault = Assert.Single(((DTCService)system.SystemService.GetFeatureService("FAULTS")).ReadDTCs());
                Assert.Equal(("4", "P1A2B"), (fault.Count, fault.Id));
            }
            Api().DisconnectSystem(system);
        }

        [Fact]
        public async Task LiveDataOfAConnectedSystemFromTheShippedMetadata()
        {
            var system = await Connect("MSCM");
            var dml = (IDMLService)system.SystemService.GetFeatureService("DML");
            Assert.Contains("COOLANT_TEMP", dml.GetAvailableParameters().Select(p => p.ID));
        }

        // The flash service of a system still connected is given over its open link: no second connect.
        [Fact]
        public async Task FlashServiceForConnectedSystem()
        {
            var system = await Connect("GTIS5");
            var heard = new List<IConnectionStatusEventArgs>();
            EventHandler<IConnectionStatusEventArgs> dialog = (s, e) => heard.Add(e);
            Api().ConnectionStatusUpdate += dialog;
            var flash = await Api().GetFlashService(system, false);
            Api().ConnectionStatusUpdate -= dialog;
            Assert.NotNull(flash);
            Assert.Empty(heard);
        }

        // The connection dialog hears on which channel the system is scanned.
        [Fact]
        public async Task ConnectsTheSystemDirectlyAndOpensItsService()
        {
            var api = Api();
            var updates = new List<IConnectionStatusEventArgs>();
            EventHandler<IConnectionStatusEventArgs> dialog = (s, e) => updates.Add(e);
            api.ConnectionStatusUpdate += dialog;
            var system = api.GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == "MSCM");
            var result = await api.ConnectSystemAsync(system, false);
            api.ConnectionStatusUpdate -= dialog;
            api.DisconnectSystem(system);

            Assert.True(result.IsSuccess, result.ErrorCode.ToString());
            Assert.NotNull(system.Controller.VCIChannel);
            Assert.Same(system.Controller.VCIChannel, updates.First(u => u.Status == ConnectionProgressStatus.Scanning).ScanningOnVCIChannel);
        }

        // A second adapter is installed: the connect that works on the active one stays on its channel.
        [Fact]
        public async Task AConnectThatWorksOnTheActiveAdapterStaysOnItsDefaultChannel()
        {
            var api = Api();
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var registry = CommServices.Services.VCIs.VCIServiceRegistry.Instance;
            object loader = ((System.Collections.IList)registry.GetType().GetField("_vciDriverLoaders", flags).GetValue(registry))[0];
            var loaded = (Dictionary<VCIDriverType, List<CommServices.Services.VCIs.IVehicleCommunicationInterface>>)registry.GetType().GetField("_driverLoaders", flags).GetValue(registry);
            loaded[VCIDriverType.UNKNOW] = (List<CommServices.Services.VCIs.IVehicleCommunicationInterface>)loader.GetType().GetMethod("Load").Invoke(loader, null);
            var system = api.GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == "MSCM");

            var result = await api.ConnectSystemAsync(system, false);
            loaded.Remove(VCIDriverType.UNKNOW);
            api.DisconnectSystem(system);

            Assert.True(result.IsSuccess, result.ErrorCode.ToString());
            Assert.Same(registry.ActiveVCI.DefaultChannel, system.Controller.VCIChannel);
        }

        // The gateway flag with no primary system detected connects directly; the disconnect is reported.
        [Fact]
        public async Task GatewayConnectionWithoutADetectedPrimarySystemGoesDirectAndDisconnectIsReported()
        {
            var api = Api();
            var statuses = new List<ECUConnectionStatus>();
            api.ConnectionStatusChanged += (s, e) => statuses.Add(e.ConnectionStatus);
            var system = api.GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == "MSCM");

            Assert.Equal(CommServices.Services.CommsErrorCode.NoError, (await api.ConnectSystemAsync(system, true)).ErrorCode);
            api.DisconnectSystem(system);

            Assert.Equal(ECUConnectionStatus.Disconnected, statuses.Last());
        }
    }
}
