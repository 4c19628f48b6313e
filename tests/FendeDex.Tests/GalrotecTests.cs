using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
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
using Newtonsoft.Json;
using Xunit;
using C = FendeDex.Models.GalrotecDBConstants;

namespace FendeDex.Tests
{
    /// <summary>A Galrotec fuel-cell controller on the adapter stand-in: it answers a request for the voltage frame and records every frame.</summary>
    [Collection("adapter")]
    public class GalrotecTests : IDisposable
    {
        private const uint Volt = 0x400, Setpoint = 0x300, Radio = 0xF0, Fcvm = 0xD0, Finger = 0x500;
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "galrotec" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ConcurrentQueue<CANMessageWrapper> sent = new ConcurrentQueue<CANMessageWrapper>();
        private GalrotecCommService comm;

        private static string[] Feature(string id, params (string Section, string Parameter)[] sections) => new[] { id, JsonConvert.SerializeObject(new
        {
            Id = id, Mnemonic = id, DisplayOrder = 1,
            Sections = sections.Select(s => new { Id = s.Section, Rows = s.Parameter == null ? new object[0] : new[] { new { RowType = "Std", Row = JsonConvert.SerializeObject(new { ParameterID = s.Parameter, ValueParamID = s.Parameter, RowType = "Std" }) } } })
        }) };

        private static string[] Parameter(string id, uint canId, int startBit, int mux = -1) => new[] { id, JsonConvert.SerializeObject(new
        {
            Id = id, NameMnemonic = id, CANId = canId, StartBit = startBit, BitLength = 8, ScalarMultiplier = 1, Offset = 0, ByteOrder = "MSB", DataType = "DOUBLE", Min = 0, Max = 1000,
            Mux = mux < 0 ? new object[0] : new object[] { new { Index = 0, Value = mux } }
        }) };

        private static void Run(SQLiteConnection db, string sql, params object[] values)
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        public GalrotecTests()
        {
            var rows = new Dictionary<string, string[][]>
            {
                ["Features"] = new[]
                {
                    Feature("Overview", ("MAIN", "Volt")), Feature("ServiceTab"), Feature("FccConfiguration", ("CFG", "Gain")),
                    Feature("FcpmSystemDiagnostics", ("SET", "Setpoint"), ("SET2", "Setpoint2")),
                    Feature("FCVMDiagnostics", (C.EFCVMCELLVOTAGEVALUESA1, "Volt"), (C.EFCVMCELLVOLTAGESRESPONSEA1A2A3, "Volt"), (C.EFCVMFINGERSTATUSRESPONSEA1A2A3, "Volt"), (C.EFCVMFINGERSTATUSWRITEA1, "Finger1"), ("F2", "Finger2")),
                    Feature(C.FCCSYSTEM, (C.FCC, "Volt"), (C.FCCINFO, null), (C.FCCSSA, null), (C.FCCSSB, null)),
                    Feature(C.SSA, (C.SSAFCPMA1, null), (C.SSAFCPMA1STATUS, null), (C.SSAFCPMA2, null), (C.SSAFCPMA2STATUS, null), (C.SSAFCPMA3, null), (C.SSAFCPMA3STATUS, null)),
                    Feature(C.SSB, (C.SSBFCPMB1, null), (C.SSBFCPMB1STATUS, null), (C.SSBFCPMB2, null), (C.SSBFCPMB2STATUS, null), (C.SSBFCPMB3, null), (C.SSBFCPMB3STATUS, null)),
                    Feature(C.OCB, (C.SSAOCBSTATUSSTRINGENABLE, null), (C.SSAOCBSTATUSBATTARYENABLE, null), (C.SSBOCBSTATUSSTRINGENABLE, null), (C.SSBOCBSTATUSBATTARYENABLE, null)),
                },
                ["Parameters (ID, Metadata)"] = new[] { Parameter("Volt", Volt, 0), Parameter("Gain", 0x310, 0, 7), Parameter("Setpoint", Setpoint, 48, 32), Parameter("Setpoint2", Setpoint, 40, 32), Parameter("Finger1", Finger, 56), Parameter("Finger2", Finger, 48) },
                ["Products"] = new[] { new[] { "ADOBE-M3", "{\"Id\":\"ADOBE-M3\",\"SupportedFeatures\":[\"Overview\",\"ServiceTab\"]}" } },
            };
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "Galrotec_Metadata.db")))
            {
                db.Open();
                Run(db, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "SystemMetadata.sql")));
                foreach (var table in rows)
                    foreach (var row in table.Value) Run(db, $"INSERT OR REPLACE INTO {table.Key} VALUES (@p0, @p1)", row);
            }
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
            var controller = new Controller { BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", SystemCategory = "Galrotec", SystemId = "Galrotec", SystemType = "ADOBE-M3" };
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
            Assert.Equal(new[] { "Overview", "ServiceTab" }, system.GetSupportedFeatures().Select(f => f.Id));
            var feature = (IGalrotecFeatureService)system.GetFeatureService("Overview");
            var row = Assert.IsType<GalrotecStdRow>(feature.ReadInitialState().Sections.Single().Rows.Single());
            Assert.Equal(("Volt", "Volt"), (row.Parameter.ID, row.ValueParameter.ID));
            Assert.Contains(feature.MonitoringService.Parameters, p => p.ID == "Volt");
        }

        [Fact]
        public async Task ServiceTabSendsTheResetAndFreezeModeCommands()
        {
            var tab = (IServiceTabService)(await Connect()).GetFeatureService("ServiceTab");
            tab.ResetResettableAlarmsAndFaults();
            tab.SkipFreezModeAfterShutdown(true);
            Assert.Equal(new[] { "0E0101", "0D0100" }, sent.Where(f => f.Id == Radio).Select(f => BitConverter.ToString(f.Data, 0, 3).Replace("-", "")));
        }

        [Fact]
        public async Task FccConfigurationLoadsAFileIntoItsRows()
        {
            var fcc = (IFCCConfigurationService)(await Connect()).GetFeatureService("FccConfiguration");
            var row = (GalrotecStdRow)fcc.ReadInitialState().Sections.Single().Rows.Single();
            string file = Path.Combine(dir, "fcc.cfg");
            File.WriteAllText(file, row.ValueParameter.DisplayName + "=12.5\n\nUnknown=1\n");
            fcc.LoadFCCConfigurationData(file, new Progress<int>());
            Assert.Equal(12.5, ((Parameter)row.ValueParameter).RawValue.Value);
        }

        [Fact]
        public void FcpmDiagnosticsValueIsTransmittedPeriodicallyWithItsMux()
        {
            var fcpm = (IFcpmSystemDiagnosticsService)Connect().Result.GetFeatureService("FcpmSystemDiagnostics");
            fcpm.ReadInitialState();
            fcpm.MonitoringService.Start(100);
            Until(() => sent.Any(f => f.Id == Setpoint));
            // A value shorter than its field fills the field from its low bits; values on the same frame and mux share it
            // (mux 32: the JSON reader shares the boxes of small numbers only, so the mux values are told equal by value).
            fcpm.WriteParameter(new Dictionary<string, object> { { "Setpoint", 20 }, { "Setpoint2", 30 } });

            // The periodic frames go out on the comm service's timer.
            Thread.Sleep(500);
            fcpm.MonitoringService.Stop();
            Assert.True(sent.Count(f => f.Id == Setpoint && f.Data[0] == 32 && f.Data[1] == 20 && f.Data[2] == 30) >= 2);
        }

        [Fact]
        public async Task FcvmRequestsCellVoltagesAndFingersOfTheChosenNodeUntilStopped()
        {
            var fcvm = (IFCVMService)(await Connect()).GetFeatureService("FCVMDiagnostics");
            fcvm.ReadInitialState();
            fcvm.MonitoringService.Start(100);
            Until(() => sent.Any(f => f.Id == Finger));
            fcvm.MonitoringService.Stop();
            // A finger written later goes out in the frame with the fingers written before it.
            fcvm.WriteFingerStatus(new Dictionary<string, object> { { "Finger1", 1 } });
            fcvm.WriteFingerStatus(new Dictionary<string, object> { { "Finger2", 1 } });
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
            var logging = (IDataLoggingService)(await Connect()).GetFeatureService("DataLogging");
            string file = Path.Combine(dir, "log.csv");
            logging.StartDataLogging(1, file);
            try
            {
                Until(() => File.Exists(file) && File.ReadAllLines(file).Skip(1).Any(l => l.EndsWith(",123,")));
                // A row is stamped with the 24-hour time (an afternoon row read 12 hours early).
                var stamp = DateTime.ParseExact(File.ReadAllLines(file)[1].Split(',')[0], "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                Assert.True(Math.Abs((DateTime.Now - stamp).TotalMinutes) < 5);
            }
            finally
            {
                logging.StopDataLogging();
            }
        }

        private void AddToMetadata(string table, params string[][] rows)
        {
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "Galrotec_Metadata.db")))
            {
                db.Open();
                foreach (var row in rows) Run(db, $"INSERT OR REPLACE INTO {table} VALUES (@p0, @p1)", row);
            }
        }

        [Fact]
        public async Task LiveValueTakesOnlyTheFramesOfItsOwnMux()
        {
            AddToMetadata("Features", Feature("MuxPanel", ("M7", "Temp7"), ("M8", "Temp8")));
            AddToMetadata("Parameters (ID, Metadata)", Parameter("Temp7", 0x320, 8, 7), Parameter("Temp8", 0x320, 8, 8));
            var bus = RP1210ExplorerWrapper.Instance.Bus;
            RP1210ExplorerWrapper.Instance.Bus = f => f.Id == 0x320
                ? new[] { new CANMessageWrapper { Id = 0x320, Data = new byte[] { 7, 55, 0, 0, 0, 0, 0, 0 } }, new CANMessageWrapper { Id = 0x320, Data = new byte[] { 8, 99, 0, 0, 0, 0, 0, 0 } } }
                : bus(f);
            var panel = (IGalrotecFeatureService)(await Connect()).GetFeatureService("MuxPanel");
            panel.ReadInitialState();
            panel.MonitoringService.Start(100);
            // The frame of mux 8 comes last; the mux 7 value must keep the byte of its own frame.
            Until(() => Convert.ToDouble(comm.Read("Temp8").Value) == 99);
            panel.MonitoringService.Stop();
            Assert.Equal(55.0, Convert.ToDouble(comm.Read("Temp7").Value));
        }

        [Fact]
        public async Task FingerWriteDropsTheOutOfRangeValueAndSendsTheOther()
        {
            var fcvm = (IFCVMService)(await Connect()).GetFeatureService("FCVMDiagnostics");
            fcvm.ReadInitialState();
            fcvm.MonitoringService.Start(100);
            Until(() => sent.Any(f => f.Id == Finger));
            fcvm.MonitoringService.Stop();
            fcvm.WriteFingerStatus(new Dictionary<string, object> { { "Finger1", 5000 }, { "Finger2", 1 } });
            Assert.Contains(sent, f => f.Id == Finger && f.Data[1] == 1);
            Assert.DoesNotContain(sent, f => f.Id == Finger && f.Data[0] != 0);
        }

        [Fact]
        public async Task FccWriteSendsTheValuesBeforeOneItCannotSendAndReturns()
        {
            var fcc = (IFCCConfigurationService)(await Connect()).GetFeatureService("FccConfiguration");
            fcc.ReadInitialState();
            // A value for a parameter the metadata lacks ends the write without an exception to the screen; what was sent stays sent.
            fcc.WriteFCCConfiguration(new Dictionary<string, object> { { "Gain", 1.5 }, { "Missing", 2 } }, new Progress<int>());
            Assert.Equal(new[] { "0207DC0500000000" }, sent.Where(f => f.Id == Radio && f.Data[0] == 2).Select(f => BitConverter.ToString(f.Data).Replace("-", "")));
        }
    }

    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }
}
