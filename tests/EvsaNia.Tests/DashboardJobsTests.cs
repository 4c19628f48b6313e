using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Models.Reports;
using EltaNia.Services;
using EvsaNia.Common;
using MetadataServices.Metadata;
using MetadataServices.Models;
using PdfSharp.Fonts;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The connection, dataplate, faults, FnP, audit trail and exit jobs one step below their view models: the calls
    // their handlers make, with the ids, casts and arguments they use, on systems in demo mode (a shipped sim file).
    [Collection("App")]
    public class DashboardJobsTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evcore-" + Guid.NewGuid().ToString("N"))).FullName;
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        // App's start-up, the adapter that LoadVCIList activates, and demo mode as IsSimulatorModeChecked sets it; the
        // list is the one RefreshConnectableItems asks for.
        internal static List<IVehicleSystem> StartInDemoMode(string dir)
        {
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            GlobalData.DemoMode = true;
            // The installer puts the shipped sim files in the working directory, where demo mode reads them.
            foreach (string simFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles"), "*_Simulator.xml"))
                File.Copy(simFile, Path.Combine(BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir, Path.GetFileName(simFile)), true);
            return connection.GetAllSupportedSystems(GlobalData.DemoMode ? CommType.Simulator : CommType.Actual);
        }

        // ConnectionViewModel.Connect: the controller takes the screen's mode, then the service connects it.
        private async Task<IVehicleSystem> Connect(List<IVehicleSystem> systems, string id) => _system = await ConnectInDemoMode(systems, id);

        internal static async Task<IVehicleSystem> ConnectInDemoMode(List<IVehicleSystem> systems, string id)
        {
            IVehicleSystem system = systems.Single(s => s.Id == id);
            system.Controller.CommType = CommType.Simulator;
            ISystemConnectionResult result = await DiagnosticAPIs.Instance.ConnectionService.ConnectSystemAsync(system, false, CancellationToken.None);
            Assert.True(result.IsSuccess, "" + result.ErrorCode);
            return system;
        }

        internal sealed class MachineFonts : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo("DejaVuSans");
            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
        }

        // ReportGenerator.GenerateReport: the screen's rows as one table section of a PDF report of the screen's type.
        private void SaveReport(string screen, DataTable rows)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new MachineFonts();
            var request = new ReportGenerationRequest(Path.Combine(_dir, screen + ".pdf"), new List<ReportTableSection> { new ReportTableSection(rows) },
                ReportType.vehicleAndSystemReport, new ReportsHeaderData { Title = screen }, screen);
            DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request).Generate(request);
            Assert.StartsWith("%PDF", File.ReadAllText(request.OutputPath).Substring(0, 4));
        }

        [Fact]
        public async Task ConnectionScreenListsConnectsAndDisconnectsTheSimulatedSystemInDemoMode()
        {
            List<IVehicleSystem> systems = StartInDemoMode(_dir);
            // The list is kept per mode, as the view model keeps its items per mode.
            Assert.Same(systems, DiagnosticAPIs.Instance.ConnectionService.GetAllSupportedSystems(CommType.Simulator));

            IVehicleSystem system = await Connect(systems, "ZENVAZA");
            DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            _system = null;
            Assert.Equal(ECUConnectionStatus.Disconnected, system.Controller.ConnectionStatus);
        }

        // ConnectionViewModel.AutoScan in demo mode: the scan connects the systems whose sim files lie in the working
        // directory and reports them, as the screen's scan handler lists them; a stopped scan connects none and says so.
        [Fact]
        public async Task AutoScanConnectsTheSimulatedSystemsAndStops()
        {
            List<IVehicleSystem> systems = StartInDemoMode(_dir);
            var heard = new List<IVehicleSystemScanStatusEventArgs>();
            EventHandler<IVehicleSystemScanStatusEventArgs> screen = (o, e) => heard.Add(e);
            DiagnosticAPIs.Instance.ConnectionService.VehicleSystemScanStatusChanged += screen;
            try
            {
                await DiagnosticAPIs.Instance.ConnectionService.ScanVehicleSystemAsync(CommType.Simulator, new CancellationToken(true));
                Assert.Equal(VehicleSystemScanProgressStatus.RequestAborted, heard.Last().Status);
                Assert.DoesNotContain(heard, e => e.DetectedSystems?.Count > 0);

                heard.Clear();
                await DiagnosticAPIs.Instance.ConnectionService.ScanVehicleSystemAsync(CommType.Simulator, CancellationToken.None);
            }
            finally { DiagnosticAPIs.Instance.ConnectionService.VehicleSystemScanStatusChanged -= screen; }
            Assert.Equal(VehicleSystemScanProgressStatus.ScanningVehicleSystemStarts, heard.First().Status);
            Assert.Equal(VehicleSystemScanProgressStatus.SystemScanCompleted, heard.Last().Status);
            Assert.Subset(new HashSet<string>(heard.Last().DetectedSystems.Select(s => s.Id)), new HashSet<string> { "TELMERIO", "CYLADOR", "MSCM", "GEN45", "GTIS5", "ELFA3", "ZENVAZA", "BMS", "CANY2", "VCCU", "CCU2" });
            _system = Assert.Single(heard.Last().DetectedSystems, s => s.Id == "ZENVAZA");
        }

        [Fact]
        public async Task DataplateReadsItsParametersAndSavesTheReport()
        {
            IVehicleSystem system = await Connect(StartInDemoMode(_dir), "ZENVAZA");

            // FetchParameters.
            IParameter serialNumber = Assert.Single(((DataplateService)system.SystemService.GetFeatureService("DATAPLATE")).ReadDataplate());
            Assert.Equal("SN-0001", serialNumber.DisplayValue);

            var rows = new DataTable();
            rows.Columns.Add("Parameter");
            rows.Columns.Add("Value");
            rows.Rows.Add(serialNumber.DisplayName, serialNumber.DisplayValue);
            SaveReport("DataplateDashboardViewModel", rows);
        }

        [Fact]
        public async Task FaultsAreReadWithFreezeFramesAndCleared()
        {
            IVehicleSystem system = await Connect(StartInDemoMode(_dir), "MSCM");
            var faults = (DTCService)system.SystemService.GetFeatureService("FAULTS");

            // ReadDTC; FaultSnapshotViewModel shows the first record's items, record 1 being the first occurrence.
            DTCElement fault = Assert.Single(faults.ReadDTCs(), f => f.Id == "P1A2B");
            Assert.Equal("110", fault.SPN);
            Assert.Equal((1, "140"), (fault.DataRecords[0].RecordId, fault.DataRecords[0].DataItems[0].DisplayValue));

            // Execute_ClearFaults: not locked, so after the confirmation the clear runs; the key-cycle prompts that follow
            // are answered on the console dialog the service locator hands out here.
            Assert.False(faults.IsClearDTCLocked());
            Console.SetIn(new StringReader("ok\nok\nok\n"));
            Assert.True(await faults.ClearDTCs());
        }

        [Fact]
        public async Task FeaturesAndParametersAreEditedWrittenReReadAndSaved()
        {
            IVehicleSystem system = await Connect(StartInDemoMode(_dir), "MSCM");
            var fnp = (FnPService)system.SystemService.GetFeatureService("FNP");

            // RefreshParameters (MSCM's FnP lists the VIN and the maximum speed), then the grid's edit, which the service
            // validates and keeps as an adjustment.
            Assert.Equal(new[] { "MAX_SPEED", "VIN" }, fnp.BuildTree().Select(e => e.Parameter.ID));
            var speed = (FnPElement)fnp.BuildTree().Single(e => e.Parameter.ID == "MAX_SPEED");
            Assert.Equal("90", speed.ECMValue);
            speed.ECMValue = "75";
            // Execute_SendToSCMCommand.
            Assert.Equal(WriteAdjustmentStatus.Success, (await fnp.WriteAdjustments(false)).Status);
            Assert.Equal("75", system.SystemService.CommService.Read("MAX_SPEED").Value.ToString());
            // Execute_ReReadCommand: the service's re-read, then RefreshParameters.
            fnp.ReReadCommand();
            Assert.Equal("75", ((FnPElement)fnp.BuildTree().Single(e => e.Parameter.ID == "MAX_SPEED")).ECMValue);
        }

        [Fact]
        public async Task AuditTrailOfASystemWithoutItsOwnReaderFallsToTheUnknownError()
        {
            IVehicleSystem system = await Connect(StartInDemoMode(_dir), "MSCM");
            // GetAuditTrailData's cast holds; the base reader throws, which the view model shows as its unknown error.
            var audit = (AuditTrailService)system.SystemService.GetFeatureService("AUDITTRAIL");
            Assert.Throws<NotImplementedException>(() => audit.getAuditTrailItems());
        }

        [Fact]
        public void ExitSavesThePreferencesTheNextStartReads()
        {
            StartInDemoMode(_dir);
            GlobalData.UserPreferences.AddOrUpdatePreference("WorkOrderMode", true.ToString());
            // App.OnExit, after MainWindow_Closing's confirmed Shutdown; then the next start.
            DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences);
            StartupServices.Initialize(_dir, _dir, ReleaseEnvironment.Production);
            Assert.Equal(true.ToString(), GlobalData.UserPreferences.Preferences["WorkOrderMode"].Value);

            // Work-order mode off again for the tests that follow in this process.
            GlobalData.UserPreferences.AddOrUpdatePreference("WorkOrderMode", false.ToString());
            DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences);
        }
    }
}
