using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BaseServices;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Services;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // Connects as ConnectionViewModel.Connect does, on systems picked from the shipped list: in demo mode with the family's
    // shipped sim file placed in the working directory, or over the adapter stand-in.
    [Collection("App")]
    public class ConnectedUnitJoinTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-join-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<IConnectionStatusEventArgs> _heard = new List<IConnectionStatusEventArgs>();
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Bus = null;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        private async Task<IVehicleSystem> Connect(string id, bool demo)
        {
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            List<IVehicleSystem> systems;
            if (demo)
                systems = DashboardJobsTests.StartInDemoMode(_dir);
            else
            {
                StartupServices.Initialize(_dir, _dir, ReleaseEnvironment.Production);
                connection.SetActiveVCI(connection.GetInstalledVCIs().First());
                Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (i, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 0 } : null;
                systems = connection.GetAllSupportedSystems(CommType.Actual);
            }
            IVehicleSystem system = systems.Single(s => s.Id == id);
            if (demo)
            {
                string simFile = "Template_SimFile_" + system.Controller.SystemType + "_Simulator.xml";
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", simFile), Path.Combine(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir, simFile), true);
            }
            system.Controller.CommType = demo ? CommType.Simulator : CommType.Actual;
            EventHandler<IConnectionStatusEventArgs> dialog = (o, e) => _heard.Add(e);
            connection.ConnectionStatusUpdate += dialog;
            try { Assert.True((await connection.ConnectSystemAsync(system, false, CancellationToken.None)).IsSuccess); }
            finally { connection.ConnectionStatusUpdate -= dialog; }
            return _system = system;
        }

        // The connection dialog (ConnectionProgressViewModel) turns a successful Connected update into RunLocation.Normal, which
        // ConnectionViewModel.Connect gives the item; the main window enables these families' diagnostics tabs on USHostedCloud,
        // the work orders run on Local, and Calibration is the start tab only on Standalone.
        [Theory]
        [InlineData("ELFA3", true)]
        [InlineData("GEN45", false)]
        [InlineData("CYLADOR", false)]
        [InlineData("MSCM", false)]
        public async Task AConnectGivesTheRunLocationTheTabsRead(string id, bool demo)
        {
            await Connect(id, demo);
            IConnectionStatusEventArgs connected = _heard.Last();
            Assert.Equal(ConnectionProgressStatus.Connected, connected.Status);
            RunLocation runLocation = connected.SystemConnectionResult.IsSuccess ? RunLocation.Normal : RunLocation.Unknown;
            Assert.Equal(RunLocation.USHostedCloud, runLocation);
            Assert.Equal(RunLocation.Local, runLocation);
            Assert.NotEqual(RunLocation.Standalone, runLocation);
        }

        // FNPDashBoardViewModel on a demo ELFA3 and ELFA3 V3.1: the grid's edit, Execute_SendToSCMCommand, then Execute_ReReadCommand.
        [Theory]
        [InlineData("ELFA3")]
        [InlineData("3.1")]
        public async Task Elfa3FnPEditIsWrittenAndReadBackInDemoMode(string id)
        {
            IVehicleSystem system = await Connect(id, true);
            var fnp = (FnPService)system.SystemService.GetFeatureService("FNP");
            var speed = (FnPElement)Assert.Single(fnp.BuildTree());
            speed.ECMValue = "75";
            Console.SetIn(new StringReader("ok\nok\nok\n"));
            Assert.Equal(WriteAdjustmentStatus.Success, (await fnp.WriteAdjustments(false)).Status);
            fnp.ReReadCommand();
            Assert.Equal("75", ((FnPElement)fnp.BuildTree().Single()).ECMValue);
        }

        // ELFA3 V3.1 picked from the connection screen's list: its faults tab reads the unit's fault through the V3.1 services.
        [Fact]
        public async Task Elfa3V31IsPickedFromTheListAndConnected()
        {
            IVehicleSystem system = await Connect("3.1", true);
            Assert.Equal("P1A2B", Assert.Single(((DTCService)system.SystemService.GetFeatureService("FAULTS")).ReadDTCs()).Id);
        }

        // ReflashViewModel on an MSCM: the listed MSCMFLASHING system, whose flash service GetFlashService connects (over raw CAN)
        // and returns, then PrepareForFlashing, whose steps the screen lists, and Reflash of the chosen .rpg package: the Raptor
        // library sends it past the preparing step in frames, each once the controller has answered the one before.
        [Fact]
        public async Task MscmReflashSendsItsPackageThroughItsFlashingSystem()
        {
            IVehicleSystem mscm = await Connect("MSCM", false);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.DisconnectSystem(mscm);
            IVehicleSystem flashing = _system = connection.GetAllSupportedSystems(CommType.Actual).Where(s => s.Controller.SystemType == "MSCMFLASHING").FirstOrDefault();
            var sent = new List<byte[]>();
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Bus = f => { lock (sent) sent.Add(f.Data); return new[] { new Diagnostics.Communications.CANMessageWrapper { Id = 0x18DAF100, Data = new byte[] { 0x06 } } }; };
            IECUFlashService flash = await connection.GetFlashService(flashing, false);
            var prepared = flash.PrepareForFlashing(new ECUFlashConnectionConfig { CurrentRunLocation = RunLocation.APPLICATION });
            Assert.True(prepared.Result.Success);
            Assert.Equal(5, prepared.FlashingSteps.Count);
            byte[] package = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(_dir, "MSCM.rpg"), package);
            Console.SetIn(new StringReader("ok\nok\nok\nok\n"));   // the key cycle's prompts and the restart notice at the end
            var reflash = flash.Reflash(Path.Combine(_dir, "MSCM.rpg"));
            for (int i = 0; i < 100 && sent.Count < 2; i++) await Task.Delay(50);
            Assert.Equal(2, sent.Count);
            Assert.Equal(FlashServiceErrorCodes.FS_OK, ((ECUFlashStateActionData)await reflash).Status);
            Assert.Equal(package, sent.SelectMany(f => f));
        }

        // DataplateDashboardViewModel's FetchParameters on an MSCM over the adapter: the shipped serial number (ECMSN) is asked
        // for by its DID, F18C, and shown as the unit answers it.
        [Fact]
        public async Task LiveMscmDataplateReadsTheSerialNumberByItsDid()
        {
            IVehicleSystem system = await Connect("MSCM", false);
            Func<uint, byte[], byte[]> ecu = Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu;
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (i, r) => r[0] == 0x22 && r[1] == 0xF1 && r[2] == 0x8C ? new byte[] { 0x62, 0xF1, 0x8C }.Concat(Encoding.ASCII.GetBytes("SN-0042")).ToArray() : ecu(i, r);
            var serial = Assert.Single(((DataplateService)system.SystemService.GetFeatureService("DATAPLATE")).ReadDataplate());
            Assert.Equal(("ECMSN", "SN-0042"), (serial.ID, serial.DisplayValue));
        }
    }
}
