using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using FendeDex.Models;
using FendeDex.Services;
using FendeDex.Services.Comms;
using FendeDex.Services.Feature;
using Xunit;

namespace FendeDex.Tests
{
    /// <summary>A Galrotec fuel-cell controller on the adapter stand-in, read through the shipped metadata: it answers a request for the stack-voltage frame and records every frame.</summary>
    [Collection("adapter")]
    public class GalrotecTests : IDisposable
    {
        private const uint Volt = 0x400, Setpoint = 0x300, Radio = 0xF0, Fcvm = 0xD0, Finger = 0x500;
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "galrotec" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ConcurrentQueue<CANMessageWrapper> sent = new ConcurrentQueue<CANMessageWrapper>();
        private GalrotecCommService comm;

        public GalrotecTests()
        {
            RP1210ExplorerWrapper.Instance.Bus = frame =>
            {
                sent.Enqueue(frame);
                return frame.Id == Volt ? new[] { new CANMessageWrapper { Id = Volt, Data = new byte[] { 123, 0, 0, 0, 0, 0, 0, 0 } } } : new CANMessageWrapper[0];
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
        }

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Bus = null;
            Directory.Delete(dir, true);
        }

        /// <summary>As the program joins the family: the comm service of CommFactory, connected, then the system service of SystemFactory.</summary>
        private async Task<GalrotecSystemService> Connect()
        {
            comm = new GalrotecCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", SystemCategory = "Galrotec", SystemId = "Galrotec", SystemType = "Galrotec" };
            Assert.True((await comm.OpenConnection(controller)).IsSuccess);
            var system = new GalrotecSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private bool Sent(uint id, params byte[] data) => sent.Any(f => f.Id == id && f.Data.Take(data.Length).SequenceEqual(data));

        [Fact]
        public async Task FeaturePanelBindsItsRowsToMonitoredParameters()
        {
            var system = await Connect();
            Assert.Contains(system.GetSupportedFeatures(), f => f.Id == "TEMPERATUREMONITOR");
            var feature = (IGalrotecFeatureService)system.GetFeatureService("TEMPERATUREMONITOR");
            var row = Assert.IsType<GalrotecStdRow>(feature.ReadInitialState().Sections.Single().Rows.Single());
            Assert.Equal(("StackVoltage", "StackVoltage"), (row.Parameter.ID, row.ValueParameter.ID));
            Assert.Contains(feature.MonitoringService.Parameters, p => p.ID == "StackVoltage");
        }

        [Fact]
        public async Task ServiceTabSendsTheResetAndFreezeModeCommands()
        {
            var tab = (IServiceTabService)(await Connect()).GetFeatureService("SERVICE");
            tab.ResetResettableAlarmsAndFaults();
            tab.SkipFreezModeAfterShutdown(true);
            Assert.Equal(new[] { "0E0101", "0D0100" }, sent.Where(f => f.Id == Radio).Select(f => BitConverter.ToString(f.Data, 0, 3).Replace("-", "")));
        }

        [Fact]
        public async Task FccConfigurationLoadsAFileIntoItsRows()
        {
            var fcc = (IFCCConfigurationService)(await Connect()).GetFeatureService("FCCCONFIGURATION");
            var row = (GalrotecStdRow)fcc.ReadInitialState().Sections.Single().Rows.Single();
            string file = Path.Combine(dir, "fcc.cfg");
            File.WriteAllText(file, row.ValueParameter.DisplayName + "=12.5\n\nUnknown=1\n");
            fcc.LoadFCCConfigurationData(file, new Progress<int>());
            Assert.Equal(12.5, ((Parameter)row.ValueParameter).RawValue.Value);
        }

        [Fact]
        public void FcpmDiagnosticsValueIsTransmittedPeriodicallyWithItsMux()
        {
            var fcpm = (IFcpmSystemDiagnosticsService)Connect().Result.GetFeatureService("FCPMDIAGNOSTICS");
            fcpm.ReadInitialState();
            fcpm.MonitoringService.Start(100);
            Until(() => sent.Any(f => f.Id == Setpoint));
            // A value shorter than its field fills the field from its low bits; values on the same frame and mux share it
            // (mux 32: the JSON reader shares the boxes of small numbers only, so the mux values are told equal by value).
            fcpm.WriteParameter(new Dictionary<string, object> { { "Setpoint1", 20 }, { "Setpoint2", 30 } });

            // The periodic frames go out on the comm service's timer.
            try { Until(() => sent.Count(f => f.Id == Setpoint && f.Data[0] == 32 && f.Data[1] == 20 && f.Data[2] == 30) >= 2); }
            finally { fcpm.MonitoringService.Stop(); }
        }

        [Fact]
        public async Task FcvmRequestsCellVoltagesAndFingersOfTheChosenNodeUntilStopped()
        {
            var fcvm = (IFCVMService)(await Connect()).GetFeatureService("FCVM");
            fcvm.ReadInitialState();
            fcvm.MonitoringService.Start(100);
            Until(() => sent.Any(f => f.Id == Finger));
            fcvm.MonitoringService.Stop();
            // A finger written later goes out in the frame with the fingers written before it.
            fcvm.WriteFingerStatus(new Dictionary<string, object> { { "FingerWrite1", 1 } });
            fcvm.WriteFingerStatus(new Dictionary<string, object> { { "FingerWrite2", 1 } });
            Assert.True(Sent(Finger, 1, 1));
            fcvm.SystemHydrognIDChange("A1", 1, true);
            Until(() => Sent(Fcvm, 1, 1, 0xFF) && Sent(Fcvm, 1, 2, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0));
            // Stopped and started again within the interval, one loop asks once a second (the stopped one ends).
            fcvm.ReadCellVoltages(0, 1, false);
            fcvm.ReadCellVoltages(0, 1, true);
            int before = sent.Count(f => f.Id == Fcvm && f.Data[1] == 1);
            Thread.Sleep(4500);
            int requests = sent.Count(f => f.Id == Fcvm && f.Data[1] == 1) - before;
            fcvm.ReadCellVoltages(0, 1, false);
            Assert.InRange(requests, 1, 5);
        }

        [Fact]
        public async Task DataLoggingWritesAHeaderAndTimedRowsToTheFile()
        {
            var logging = (IDataLoggingService)(await Connect()).GetFeatureService("DATALOGGING");
            string file = Path.Combine(dir, "log.csv");
            logging.StartDataLogging(1, file);
            try
            {
                Until(() => File.Exists(file) && File.ReadAllLines(file).Skip(1).Any(l => l.Contains(",123,")));
                // A row is stamped with the 24-hour time (an afternoon row read 12 hours early).
                var stamp = DateTime.ParseExact(File.ReadAllLines(file)[1].Split(',')[0], "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                Assert.True(Math.Abs((DateTime.Now - stamp).TotalMinutes) < 5);
            }
            finally
            {
                logging.StopDataLogging();
            }
        }

        [Fact]
        public async Task LiveValueTakesOnlyTheFramesOfItsOwnMux()
        {
            // The radio answers with the frame of mux 7 (the configuration value's) and then one of mux 8.
            var bus = RP1210ExplorerWrapper.Instance.Bus;
            RP1210ExplorerWrapper.Instance.Bus = f => f.Id == Radio
                ? new[] { new CANMessageWrapper { Id = Radio, Data = new byte[] { 1, 7, 55, 0, 0, 0, 0, 0 } }, new CANMessageWrapper { Id = Radio, Data = new byte[] { 1, 8, 99, 0, 0, 0, 0, 0 } } }
                : bus(f);
            var fcc = (IFCCConfigurationService)(await Connect()).GetFeatureService("FCCCONFIGURATION");
            fcc.ReadInitialState();
            fcc.MonitoringService.Start(100);
            // The read button asks the radio; the value must keep the byte of its own frame.
            try { Until(() => { fcc.ReadFCCConfiguration(new Progress<int>()); Thread.Sleep(100); return Convert.ToDouble(comm.Read("FccGain").Value) == 55; }); }
            finally { fcc.MonitoringService.Stop(); }
        }

        [Fact]
        public async Task FingerWriteDropsTheOutOfRangeValueAndSendsTheOther()
        {
            var fcvm = (IFCVMService)(await Connect()).GetFeatureService("FCVM");
            fcvm.ReadInitialState();
            fcvm.MonitoringService.Start(100);
            Until(() => sent.Any(f => f.Id == Finger));
            fcvm.MonitoringService.Stop();
            fcvm.WriteFingerStatus(new Dictionary<string, object> { { "FingerWrite1", 5000 }, { "FingerWrite2", 1 } });
            Assert.Contains(sent, f => f.Id == Finger && f.Data[1] == 1);
            Assert.DoesNotContain(sent, f => f.Id == Finger && f.Data[0] != 0);
        }

        [Fact]
        public async Task FccWriteSendsTheValuesBeforeOneItCannotSendAndReturns()
        {
            var fcc = (IFCCConfigurationService)(await Connect()).GetFeatureService("FCCCONFIGURATION");
            fcc.ReadInitialState();
            // A value for a parameter the metadata lacks ends the write without an exception to the screen; what was sent stays sent.
            fcc.WriteFCCConfiguration(new Dictionary<string, object> { { "FccGain", 1.5 }, { "Missing", 2 } }, new Progress<int>());
            Assert.Equal(new[] { "0207DC0500000000" }, sent.Where(f => f.Id == Radio && f.Data[0] == 2).Select(f => BitConverter.ToString(f.Data).Replace("-", "")));
        }
    }

    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }
}
