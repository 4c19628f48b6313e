using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    [Collection("App")]
    public class ConnectionProgressTests
    {
        // ConnectionViewModel.Connect: the progress dialog it opens (ConnectionProgressViewModel) hears the connection
        // through ConnectionStatusUpdate, under the status names it switches on, and takes the run location (which the
        // main window's tabs follow) from the Connected update's result.
        [Fact]
        public async Task ConnectReportsItsProgressToTheConnectionDialog()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-connect-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.Simulator).Single(s => s.Id == "ZENVAZA");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml"),
                Path.Combine(BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir, "Template_SimFile_ZENVAZA_Simulator.xml"), true);
            system.Controller.CommType = CommType.Simulator;
            var heard = new List<IConnectionStatusEventArgs>();
            EventHandler<IConnectionStatusEventArgs> dialog = (o, e) => heard.Add(e);
            connection.ConnectionStatusUpdate += dialog;
            try
            {
                // The dialog's Cancel: the aborted request is what the dialog reports.
                Assert.False((await connection.ConnectSystemAsync(system, false, new CancellationToken(true))).IsSuccess);
                Assert.Equal(ConnectionProgressStatus.CancelRequested, heard.Last().Status);
                heard.Clear();
                Assert.True((await connection.ConnectSystemAsync(system, false, CancellationToken.None)).IsSuccess);
            }
            finally
            {
                connection.ConnectionStatusUpdate -= dialog;
                connection.DisconnectSystem(system);
            }
            Assert.Equal(ConnectionProgressStatus.Initialized, heard.First().Status);
            Assert.Contains(heard, e => e.Status == ConnectionProgressStatus.SystemFound);
            Assert.Equal(ConnectionProgressStatus.Connected, heard.Last().Status);
            Assert.True(heard.Last().SystemConnectionResult.IsSuccess);
        }

        // ConnectionViewModel.ConnectionService_ConnectionStatusChanged: a live controller that stops answering its pings
        // is reported as a dropped connection (Connected_Down), which the screen shows and disconnects on.
        [Fact]
        public async Task AControllerThatStopsAnsweringIsReportedLost()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-lost-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            bool answering = true;
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (id, r) => !answering ? null : r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : null;
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.Actual).First(s => s.Controller.SystemType == "MSCM");
            system.Controller.CommType = CommType.Actual;
            var lost = new ManualResetEventSlim();
            EventHandler<IConnectionEventArgs> screen = (o, e) => { if (e.ConnectionStatus == ECUConnectionStatus.Connected_Down) lost.Set(); };
            connection.ConnectionStatusChanged += screen;
            try
            {
                Assert.True((await connection.ConnectSystemAsync(system, false)).IsSuccess);
                Assert.False(lost.Wait(2000));
                answering = false;
                Assert.True(lost.Wait(20000));
            }
            finally
            {
                connection.ConnectionStatusChanged -= screen;
                connection.DisconnectSystem(system);
            }
        }
    }
}
