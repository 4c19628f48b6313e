using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Models;
using BraviMex.Models;
using BraviMex.Services;
using BraviMex.Services.Comms;
using BraviMex.Services.Feature;
using BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine;
using Common;
using Common.Exceptions;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using Xunit;

namespace BraviMex.Tests
{
    /// <summary>A BP74E pack on the adapter stand-in, on the DL3 channel, connected as the program does it.</summary>
    public partial class BraviMexTests : IDisposable
    {
        private const uint RequestToPack = 0x18EAF3FA; // J1939 request (PF 0xEA) from the tool (250) to node 243
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bp74e" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { RP1210ExplorerWrapper.Instance.Unprompted = null; Directory.Delete(_dir, true); }

        private static Controller Controller(string protocol) => new Controller
        {
            SystemType = "BP 74E", SystemId = "BP 74E", SystemCategory = "BP 74E", BaudRate = RP1210Channel.Baud_250K,
            AdditionalArgs = new Dictionary<string, string> { { BP74EClientConfig.SUPPORTED_PROTOCOL_TYPE, protocol }, { "DL_Channel", "DL3" } },
        };

        private static List<ICommsConfiguration> Configs() => new List<ICommsConfiguration>
        {
            new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
        };

        /// <summary>The pack: CANopen node 5, 100 or 28 (heartbeat on NMT start, SDO objects, 0x2000 holding 0x1234); J1939 node 243 (address claim, DM1 with SPN 520 FMI 3, empty DM2, a DM4 freeze frame, PGNs 0xFF00 and 0xEF00).</summary>
        private readonly Dictionary<int, byte[]> _objects = new Dictionary<int, byte[]> { { 0x2000, new byte[] { 0x34, 0x12, 0, 0 } } };

        private IEnumerable<CANMessageWrapper> Pack(CANMessageWrapper frame)
        {
            if (frame.Id == 0) return new[] { 0x705u, 0x764u, 0x71Cu }.Select(id => new CANMessageWrapper { Id = id, Data = new byte[] { 0x05 } });
            if (frame.Id == 0x605 || frame.Id == 0x664 || frame.Id == 0x61C)
            {
                // Expedited SDO: an upload (0x40) answers the object's 4 bytes, a download (0x2n) stores its bytes.
                int index = frame.Data[2] << 8 | frame.Data[1];
                if (frame.Data[0] != 0x40) _objects[index] = frame.Data.Skip(4).Take(4 - (frame.Data[0] >> 2 & 3)).Concat(new byte[4]).Take(4).ToArray();
                var answer = frame.Data[0] == 0x40 ? new byte[] { 0x43 }.Concat(frame.Data.Skip(1).Take(3)).Concat(_objects[index]) : new byte[] { 0x60 }.Concat(frame.Data.Skip(1).Take(7));
                return new[] { new CANMessageWrapper { Id = frame.Id - 0x80, Data = answer.ToArray() } };
            }
            if (frame.Id != RequestToPack || frame.Data.Length != 3) return new CANMessageWrapper[0]; // a J1939 request (PGN 59904) carries 3 bytes, the requested PGN
            byte[] data;
            switch (frame.Data[1] << 8 | frame.Data[0])
            {
                case 0xEE00: data = new byte[8]; break;
                case 0xFECA: data = new byte[] { 0x00, 0xFF, 0x08, 0x02, 0x03, 0x01, 0xFF, 0xFF }; break;
                case 0xFECB: data = new byte[] { 0x00, 0xFF }; break;
                // One freeze frame: a DTC, then its 39-byte snapshot ending in the time stamp, 900000 tenths of a second (25 h).
                case 0xFECD: data = new byte[] { 0x01, 0x08, 0x02, 0x03, 0x01 }.Concat(new byte[35]).Concat(BitConverter.GetBytes(900000)).ToArray(); break;
                case 0xFF00: data = new byte[] { 0x01, 0x02, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }; break;
                case 0xEF00: data = new byte[] { 0x34, 0x12, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }; break;
                default: return new CANMessageWrapper[0];
            }
            uint pgn = (uint)(frame.Data[1] << 8 | (frame.Data[1] < 0xF0 ? 0xFA : frame.Data[0])); // a PDU1 reply goes to the tool (250)
            return new[] { new CANMessageWrapper { Id = 0x18000000u | pgn << 8 | 0xF3, IsExtended = true, Data = data } };
        }

        /// <summary>Connects the pack as the program does (comm factory, system service) with the shipped metadata: the DL3 channel serving the feature.</summary>
        private async Task<BP74ESystemService> Connect(string protocol, string feature)
        {
            RP1210ExplorerWrapper.Instance.Bus = Pack;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());

            var controller = Controller(protocol);
            var comm = (BP74EBaseCommService)BP74ECommService.GetCommService(controller, _dir, Configs());
            // The pack answers the tool's address-claim request (J1939) or NMT start (CANopen) while the comm service waits for nodes.
            var open = Task.Run(() => comm.OpenConnection(controller));
            var wake = protocol == "J1939" ? new CANMessageEx(RequestToPack, new byte[] { 0x00, 0xEE, 0x00 }, true) : new CANMessageEx(0, new byte[] { 0x01, 0x00 });
            for (; !open.IsCompleted; await Task.Delay(200))
                if (comm.IsConnected) comm.SendRequest(wake);
            Assert.True((await open).IsSuccess);
            var system = new BP74ESystemService(comm, _dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            Assert.Contains(system.GetSupportedFeatures(), f => f.Id == feature);
            return system;
        }

        /// <summary>The pack panel's state-of-charge row of the node (one row each for nodes 5, 28 and 243).</summary>
        private static BP74ENameValueRow PackRow(BP74ESystemService system, int row) =>
            (BP74ENameValueRow)((IBP74EFeatureService)system.GetFeatureService("BP74E_PACK")).ReadInitialState().Sections.Single().Rows[row];

        [Fact]
        public async Task DtcFeatureShowsTheActiveFaultOfTheJ1939Pack()
        {
            var system = await Connect("J1939", "BP74E_DL3DTC_SVC");
            var feature = ((IBP74EFeatureService)system.GetFeatureService("BP74E_DL3DTC_SVC")).ReadInitialState();
            BP74EFeatureGridRow Grid(string section) => (BP74EFeatureGridRow)feature.Sections.Single(s => s.Id == section).Rows[0];
            var dtc = ((BP74EDTCRow)Grid(SectionIdConstants.SectionActiveDTC).Rows.Single()).DTC;
            Assert.Equal((520, 3, "P0520"), (dtc.SPN, dtc.FMI, dtc.FaultCode));
            Assert.Empty(Grid(SectionIdConstants.SectionInactiveDTC).Rows);
            Assert.Equal("25:00:00.000", ((BP74EDTCFreezeFrameRow)Grid(SectionIdConstants.SectionFreezeFrame).Rows.Single()).FreezeFrame.TimeStamp);
            system.CloseService();
        }

        [Fact]
        public async Task LogGraphWritesTheSampledParameterOfTheChannel()
        {
            var system = await Connect("CANopen", "BP74E_LOGGRAPH_SVC");
            var logGraph = (IBP74ELogGraphService)system.GetFeatureService("BP74E_LOGGRAPH_SVC");
            var folder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Torlalor Inc.\InsiteData\", "BP7Data"));
            var before = folder.Exists ? folder.GetFiles("BP7.*.log").Select(f => f.Name).ToList() : new List<string>();
            Assert.True(logGraph.StartStopLogging("1", "DL3"));
            // Another test process (EvsaNia.Tests) may log into the same folder meanwhile: this log is the new one with this pack's value,
            // read while the logging thread appends to it, so it is opened sharing the write.
            FileInfo Logged() => folder.GetFiles("BP7.*.log").Where(f => !before.Contains(f.Name)).FirstOrDefault(f =>
            {
                using (var reader = new StreamReader(f.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadLine()?.StartsWith("Time") == true && reader.ReadLine()?.Contains("4660") == true;
            });
            FileInfo log = null;
            for (int i = 0; i < 100 && (log = Logged()) == null; i++) await Task.Delay(50);
            Assert.False(logGraph.StartStopLogging("1", "DL3"));
            Assert.NotNull(log);
            // The header has a column for the time and one for each parameter, as each row has.
            var written = File.ReadAllLines(log.FullName);
            Assert.Equal(written[1].Split(',').Length, written[0].Split(',').Length);
            log.Delete();
            system.CloseService();
        }

        [Fact]
        public async Task FeatureRowOfTheNodeUpdatesWhileMonitoring()
        {
            var system = await Connect("CANopen", "BP74E_PACK");
            var service = (IBP74EFeatureService)system.GetFeatureService("BP74E_PACK");
            var row = (BP74ENameValueRow)service.ReadInitialState().Sections.Single().Rows[0];
            _objects[0x2000] = new byte[] { 0x78, 0x56, 0, 0 };
            service.StartFeature();
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Convert.ToUInt64(row.Parameter.RawValue?.Value) == 0x5678UL, 5000));
            system.CloseService();
        }

        [Fact]
        public async Task FeatureRowsShowTheJ1939ParameterOnAPdu1Pgn()
        {
            // PGN 0xEF00 (proprietary A, PDU1): the pack's reply names the tool as its destination.
            var system = await Connect("J1939", "BP74E_PACK");
            Assert.Equal(0x1234UL, Convert.ToUInt64(PackRow(system, 2).Parameter.RawValue.Value));
            system.CloseService();
        }

        [Fact]
        public async Task FeatureRowsShowTheParameterOfThePmuOnNode28()
        {
            // Node 28's heartbeat also registers its BMUs 1 to 15; the PMU itself must get a node service too.
            var system = await Connect("CANopen", "BP74E_PACK");
            Assert.Equal(0x1234UL, Convert.ToUInt64(PackRow(system, 1).Parameter.RawValue.Value));
            system.CloseService();
        }

        [Fact]
        public async Task BootloaderUpdateLoadsTheXmc1404RamLoaderIntoTheXmc1404()
        {
            // The two RAM loaders the update sends, where it looks for them (the user's application data, here the test's folder).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            var misc = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BP74EBLUpdateConfig.BOOTLOADER_UPDATE, BP74EBLUpdateConfig.MISC)).FullName;
            File.WriteAllBytes(Path.Combine(misc, BP74EBLUpdateConfig.RAMBSL2_BIN), new byte[8]);
            File.WriteAllBytes(Path.Combine(misc, BP74EBLUpdateConfig.RAMBSL1_BIN), new byte[4]);
            var system = await Connect("CANopen", "BP74E_BLUpdate_SVC");
            var begins = new List<byte[]>();
            var pack = RP1210ExplorerWrapper.Instance.Bus;
            RP1210ExplorerWrapper.Instance.Bus = f =>
            {
                if (f.Id == 0x258) begins.Add(f.Data);
                uint answer = f.Id == 0x555 ? 0x13u : f.Id == 0x64 ? 0x2DAu : f.Id == 0x25A ? 701u : 0; // ROM loader ready, RAM loader status, transfer CRC
                return answer != 0 ? new[] { new CANMessageWrapper { Id = answer, Data = new byte[8] } } : pack(f);
            };
            // After a transfer's start frame (0x258) the module asks for the whole 4-byte image (700).
            RP1210ExplorerWrapper.Instance.Unprompted = () => begins.Count == 1 ? new[] { new CANMessageWrapper { Id = 700, Data = new byte[] { 0, 0, 0, 0, 4, 0, 0, 0 } } } : null;
            var update = (IBP74EBLUpdateService)system.GetFeatureService("BP74E_BLUpdate_SVC");
            update.ReadInitialState();
            try { await update.Reflash(new BP74EBLUpdateConfig()); }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null); }
            // The first transfer is RAM loader 1 of the XMC1404, to its RAM at 0x20000000: the start frame names that region.
            Assert.Equal(new byte[] { (byte)RamBSLRegion.XMC1404, 0, 0, 0, 0x20, 4, 0, 0 }, begins[0]);
            system.CloseService();
        }

        [Fact]
        public async Task BootloaderUpdateWhoseRamLoaderIsMissingEndsWithItsError()
        {
            // No RAM loaders where the update looks for them (the test's empty folder as the user's application data).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            var system = await Connect("CANopen", "BP74E_BLUpdate_SVC");
            var update = (IBP74EBLUpdateService)system.GetFeatureService("BP74E_BLUpdate_SVC");
            var feature = (BP74EBLUpdateFeature)update.ReadInitialState();
            // The run first asks the BMC (node 100) to switch to its bootloader, and counts as an operation in progress meanwhile.
            var switches = new List<bool>();
            RP1210ExplorerWrapper.Instance.Bus = f =>
            {
                if (f.Id == 0x664 && f.Data.Take(5).SequenceEqual(new byte[] { 0x2F, 0x51, 0x1F, 0x01, 0x03 })) switches.Add(update.IsOperationInProgress);
                return Pack(f);
            };
            try { Assert.Equal(BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED, ((BP74BLUpdateStateActionData)await update.Reflash(new BP74EBLUpdateConfig())).Status); }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null); }
            Assert.NotEmpty(switches);
            Assert.All(switches, Assert.True);
            Assert.False(update.IsOperationInProgress);
            Assert.NotEqual(100, feature.ProgressUpdate.Progress);
            system.CloseService();
        }

        [Fact]
        public async Task ResumingTheCANopenConnectionAfterASuspendFindsThePackAgain()
        {
            var system = await Connect("CANopen", "BP74E_PACK");
            var comm = (BP74EBaseCommService)system.CommService;
            comm.SuspendConnection();
            // As after a key cycle: the pack answers the tool's NMT start while the comm service waits for nodes again.
            var resume = Task.Run(() => comm.ResumeConnection());
            for (; !resume.IsCompleted; await Task.Delay(200))
                if (comm.IsConnected) comm.SendRequest(new CANMessageEx(0, new byte[] { 0x01, 0x00 }));
            Assert.True((await resume).IsSuccess);
            system.CloseService();
        }

        [Fact]
        public void ProtocolArgumentPicksTheCommServiceAndJ1939RefusesSessions()
        {
            // The CANopen and J1939 jobs reach their comm services through the same argument.
            var j1939 = (IBP74ECommService)BP74ECommService.GetCommService(Controller(BP74EClientConfig.SUPPORTED_PROTOCOL_TYPE_J1939), _dir, Configs());
            Assert.Equal((int)DiagnosticErrorCodes.InvalidArgument, Assert.Throws<DiagnosticException>(() => j1939.EnterDiagnosticSessionForAllNodes()).ErrorCode);
        }
    }
}
