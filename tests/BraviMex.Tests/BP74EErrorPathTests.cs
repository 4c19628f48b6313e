using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraviMex.Models;
using BraviMex.Services.Comms;
using BraviMex.Services.Feature;
using BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using Xunit;

namespace BraviMex.Tests
{
    /// <summary>The error paths the BP74E jobs rest on: a pack that refuses or leaves unanswered what the tool asks.</summary>
    public partial class BraviMexTests
    {
        /// <summary>From now on the CANopen node answers an SDO request on the object with an abort (0x80), or not at all; the rest of the pack answers as before.</summary>
        private List<CANMessageWrapper> Refuse(int node, int index, bool abort)
        {
            var sent = new List<CANMessageWrapper>();
            var pack = RP1210ExplorerWrapper.Instance.Bus;
            RP1210ExplorerWrapper.Instance.Bus = f =>
            {
                lock (sent) sent.Add(f);
                if (f.Id != 0x600 + node || (f.Data[2] << 8 | f.Data[1]) != index) return pack(f);
                return abort ? new[] { new CANMessageWrapper { Id = (uint)(0x580 + node), Data = new byte[] { 0x80, f.Data[1], f.Data[2], f.Data[3], 0x00, 0x00, 0x02, 0x06 } } } : new CANMessageWrapper[0];
            };
            return sent;
        }

        [Theory]
        [InlineData(true)]  // the node aborts the upload
        [InlineData(false)] // the node does not answer within the read's wait
        public async Task SerialNumberReadThatTheNodeRefusesIsAFailedRead(bool abort)
        {
            var system = await Connect("CANopen", "BP74E_DL5INFO_SVC");
            Refuse(5, 0x2101, abort);
            var info = (IDL5LIBINFOService)system.GetFeatureService("BP74E_DL5INFO_SVC");
            Assert.Equal(Status.OperationFailed, info.ReadSerialNumber(5).ReadStatus.Status);
            system.CloseService();
        }

        [Fact]
        public async Task SerialNumberWriteThatTheNodeAbortsFails()
        {
            var system = await Connect("CANopen", "BP74E_DL5INFO_SVC");
            Refuse(5, 0x2101, true);
            Assert.False(((IDL5LIBINFOService)system.GetFeatureService("BP74E_DL5INFO_SVC")).WriteSerialNumber(5, "12"));
            Assert.False(_objects.ContainsKey(0x2101));
            system.CloseService();
        }

        [Theory]
        [InlineData("CANopen")] // no heartbeat from any node
        [InlineData("J1939")]   // no frame from any expected source address
        public async Task ConnectingToAPackWhoseNodesAreSilentFailsAndClosesTheChannel(string protocol)
        {
            RP1210ExplorerWrapper.Instance.Bus = f => new CANMessageWrapper[0];
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var controller = Controller(protocol);
            var comm = (BP74EBaseCommService)BP74ECommService.GetCommService(controller, _dir, Configs());
            Assert.Equal(CommsErrorCode.MODULE_DISCOVERY_FAILED, (await comm.OpenConnection(controller)).ErrorCode);
            Assert.False(comm.IsConnected);
        }

        [Fact]
        public async Task BootloaderUpdateThatTheBmcRefusesEndsWithItsErrorBeforeAnyTransfer()
        {
            // The RAM loaders are there: the update stops because the BMC (node 100) aborts the switch to its bootloader (0x1F51).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            var misc = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BP74EBLUpdateConfig.BOOTLOADER_UPDATE, BP74EBLUpdateConfig.MISC)).FullName;
            File.WriteAllBytes(Path.Combine(misc, BP74EBLUpdateConfig.RAMBSL2_BIN), new byte[8]);
            File.WriteAllBytes(Path.Combine(misc, BP74EBLUpdateConfig.RAMBSL1_BIN), new byte[4]);
            var system = await Connect("CANopen", "BP74E_BLUpdate_SVC");
            var sent = Refuse(100, 0x1F51, true);
            var update = (IBP74EBLUpdateService)system.GetFeatureService("BP74E_BLUpdate_SVC");
            update.ReadInitialState();
            try { Assert.Equal(BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED, ((BP74BLUpdateStateActionData)await update.Reflash(new BP74EBLUpdateConfig())).Status); }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null); }
            lock (sent) Assert.DoesNotContain(sent, f => f.Id == 0x555); // no RAM loader transfer request
            system.CloseService();
        }

        [Fact]
        public async Task DtcFeatureDropsAShortFreezeFrameAndKeepsTheActiveFault()
        {
            var system = await Connect("J1939", "BP74E_DL3DTC_SVC");
            // DM4 cut short: the DTC and 10 bytes of its 39-byte snapshot.
            var pack = RP1210ExplorerWrapper.Instance.Bus;
            RP1210ExplorerWrapper.Instance.Bus = f => f.Id == RequestToPack && f.Data.Length == 3 && f.Data[0] == 0xCD && f.Data[1] == 0xFE
                ? new[] { new CANMessageWrapper { Id = 0x18FECDF3, IsExtended = true, Data = new byte[] { 0x01, 0x08, 0x02, 0x03, 0x01 }.Concat(new byte[10]).ToArray() } } : pack(f);
            var feature = ((IBP74EFeatureService)system.GetFeatureService("BP74E_DL3DTC_SVC")).ReadInitialState();
            BP74EFeatureGridRow Grid(string section) => (BP74EFeatureGridRow)feature.Sections.Single(s => s.Id == section).Rows[0];
            Assert.Empty(Grid(SectionIdConstants.SectionFreezeFrame).Rows);
            Assert.Single(Grid(SectionIdConstants.SectionActiveDTC).Rows);
            system.CloseService();
        }

        [Fact]
        public async Task FeatureRowOfAJ1939ParameterThePackDoesNotSendShowsAFailedRead()
        {
            // From now on the pack leaves the request for PGN 0xEF00 unanswered.
            var system = await Connect("J1939", "BP74E_PACK");
            var pack = RP1210ExplorerWrapper.Instance.Bus;
            RP1210ExplorerWrapper.Instance.Bus = f => f.Id == RequestToPack && f.Data.Length == 3 && f.Data[1] == 0xEF ? new CANMessageWrapper[0] : pack(f);
            var row = PackRow(system, 2);
            Assert.Equal(Status.OperationFailed, row.Parameter.ReadStatus.Status);
            system.CloseService();
        }
    }
}
