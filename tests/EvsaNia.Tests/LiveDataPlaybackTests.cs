using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using EltaNia.Services;
using EvsaNia.Common;
using MetadataServices.Metadata;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The live-data screen's recording and sample rate one step below DataMonitorLoggingViewModel
    // and DMLGridViewModel (WPF): the calls their handlers make on the DML service of a system in demo mode.
    [Collection("App")]
    public class LiveDataPlaybackTests : IDisposable
    {
        private IVehicleSystem _system;
        private readonly SemaphoreSlim _read = new SemaphoreSlim(0);

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        // A demo-mode MSCM (its shipped sim file in the working directory) with the shipped live-data parameters; RefreshDMLParameters' service.
        private async Task<IDMLService> Connect()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evdml-" + Guid.NewGuid().ToString("N"))).FullName;
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            _system = DashboardJobsTests.StartInDemoMode(dir).Single(s => s.Id == "MSCM");
            _system.Controller.CommType = CommType.Simulator;
            Assert.True((await connection.ConnectSystemAsync(_system, false, CancellationToken.None)).IsSuccess);
            var dml = _system.SystemService.GetFeatureService(EltaNia.Models.Constants.Features.DML) as IDMLService;
            ((IDMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => _read.Release();
            return dml;
        }

        [Fact]
        public async Task RecordingTakesEachReadOfTheController()
        {
            IDMLService dml = await Connect();
            var coolant = (Parameter)dml.GetAvailableParameters().Single(p => p.ID == "COOLANT_TEMP");
            // Execute_Record: Execute_PlayStop with _isRecording subscribes DMLService_ReadCompleted, which takes each
            // monitored row's value per read, and starts monitoring in real time. The log that WriteValuesToFile writes
            // from those rows is the view model's own (WPF), which does not load here.
            var rows = new List<string>();
            ((IDMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => { lock (rows) rows.Add(coolant.DisplayValue); };
            dml.StartMonitoring(0, new List<string> { coolant.ID });
            Assert.True(await _read.WaitAsync(5000));
            _system.SystemService.CommService.Write(new Dictionary<string, ParameterValue> { { coolant.ID, new ParameterValue(coolant.ID, ValueDataType.UINT8, (byte)95) } });
            Func<string> last = () => { lock (rows) return rows.LastOrDefault(); };
            for (int i = 0; i < 100 && last() != "95"; i++) await Task.Delay(50);
            dml.StopMonitoring();   // Execute_Stop, then WriteValuesToFile
            lock (rows) Assert.Equal(new[] { "90", "95" }, new[] { rows.First(), rows.Last() });
        }

        // Execute_ApplySampleRateCommand keeps 2 in seconds; GetSampleRate makes it 2000 ms for StartMonitoring.
        [Fact]
        public async Task AppliedSampleRateSpacesTheControllerReads()
        {
            IDMLService dml = await Connect();
            var clock = Stopwatch.StartNew();
            var reads = new List<long>();
            ((IDMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => { lock (reads) reads.Add(clock.ElapsedMilliseconds); };
            dml.StartMonitoring(2 * 1000, new List<string> { dml.GetAvailableParameters().Single(p => p.ID == "COOLANT_TEMP").ID });
            for (int i = 0; i < 100 && reads.Count < 2; i++) await Task.Delay(50);
            dml.StopMonitoring();
            // Reads start 2 s apart; stamped as each completes, the second comes at least 1.5 s after the first (at the monitor's
            // default of 1 s it would come within about 1 s).
            lock (reads) Assert.True(reads.Count > 1 && reads[1] - reads[0] >= 1500, string.Join(", ", reads));
        }
    }
}
