using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using Common;
using Common.Models;
using CommServices.Models;
using CommServices.Services.Comms;
using EltaNia.Models.Feature;
using EltaNia.Models.Workorder;
using EltaNia.Models.Workorder.Image;
using EltaNia.Services;
using Xunit;

// The tests of this assembly share DiagnosticAPIs.Instance, which each initializes with its own folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelriVex.Tests
{
    public class RoundElevenImageTests
    {
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velri" + Guid.NewGuid().ToString("N"))).FullName;

        // A fault (its code, and its extended data: the count) saved in an image is read back when the image is connected as a simulated controller.
        [Fact]
        public async Task ImageFaultKeepsItsCodeAndSavedCount()
        {
            DiagnosticAPIs.Instance.Initialize(new AppConfiguration { WorkingDir = Dir, BaseDir = Dir, ToolID = new byte[4], ToolInstance = new byte[4], ToolVersion = new byte[4] }, ReleaseEnvironment.Production);
            var api = DiagnosticAPIs.Instance.ConnectionService;
            api.SetActiveVCI(api.GetInstalledVCIs().Single());
            var orders = (WorkorderService)api.GetOfflineFeatureService("WORKORDER");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            var dtc = new DTCValue { Code = 0x1A2B, Status = 8, SPN = 110, FMI = 3 };
            orders.ImageServices.CreateSCMImage(new ImageData { Parameters = new ParameterGroup(), DTCs = new List<DTCValue> { dtc },
                ExtendedDataRecords = new Dictionary<long, List<DTCExtendedDataRecord>> { { dtc.Code, new List<DTCExtendedDataRecord> { new DTCExtendedDataRecord { DTCCount = 4 } } } } },
                new ImageInputArguments { DestinationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files\\img2" }, CancellationToken.None);
            var system = api.GetAllSupportedSystems(CommType.Image).First(s => s.Controller.SystemType == "GEN45");
            system.Controller.OverrideSimulatorFile = orders.GetImageFilePath("img2");
            system.Controller.CommType = CommType.Simulated;
            Assert.True((await api.ConnectSystemAsync(system, false)).IsSuccess);
            DTCElement fault = Assert.Single(((DTCService)system.SystemService.GetFeatureService("FAULTS")).ReadDTCs());
            Assert.Equal(("4", "P1A2B"), (fault.Count, fault.Id));
            api.DisconnectSystem(system);
        }
    }
}
