using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using DiagnosticFrameworkStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BMSServices.Services;
using BMSServices.Services.Comms;
using BMSServices.Services.ECUFlashing.ECUFlashServices;
using BMSServices.Services.Features;
using BMSServices.Services.Features.DTSF;
using EltaNia.Models.Feature.DTSF;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Services;
using MetadataServices.Metadata;
using MetadataServices.Services;
using Xunit;

namespace BMSServices.Tests
{
    /// <summary>
    /// A BMS behind the adapter stand-in, joined as VelriVex's factories join it: BMSCommService,
    /// BMSSystemService and BMSECUFlashService. The ECU answers every request positively unless a test says otherwise.
    /// </summary>
    public sealed class BMSTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bms" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> _requests = new List<byte[]>();
        private readonly Controller _controller = new Controller
        {
            RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E",
            SystemType = "BMS", SystemId = "BMS", SystemCategory = "BMS",
        };
        private byte _session = 0x01;
        private Func<byte[], byte[]> _refuse = r => null;
        private readonly BMSCommService _comm;

        public BMSTests()
        {
            new MetadataService(_dir, "BMS", "BMS").SystemMetadata.GetAllParameterIds();
            // A field of the usage record named apart from the record's DID (0x0105).
            Insert("INSERT INTO Parameters VALUES (@id, @json, 0, 0, NULL)", "USAGE$Axis5", "{\"Id\":\"USAGE$Axis5\",\"DID\":\"0105\",\"DataType\":\"UNSIGNED\",\"StartBit\":40,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0}");
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            {
                if (r[0] == 0x3E) return new byte[] { 0x7E, r[1] };
                _requests.Add(r);
                if (_refuse(r) is byte[] refusal) return refusal;
                switch (r[0])
                {
                    case 0x10: _session = r[1]; return new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 };
                    case 0x22: return r[1] == 0x01 ? new byte[] { 0x62, 0x01, 0x05 }.Concat(Enumerable.Range(0, 110).Select(i => (byte)i)).ToArray() : new byte[] { 0x62, r[1], r[2], _session };
                    case 0x27: return new byte[] { 0x67, r[1], 0, 0, 0, 0 };
                    case 0x34: return new byte[] { 0x74, 0x20, 0x00, 0x12 };
                    default: return new byte[] { (byte)(r[0] + 0x40) }.Concat(r.Skip(1).Take(3)).ToArray();
                }
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            _comm = new BMSCommService(_dir, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
            });
            var opened = _comm.OpenConnection(_controller, false).Result;
            Assert.True(opened.IsSuccess, opened.ErrorCode.ToString());
        }

        [Fact]
        public void SystemServesEachFeatureByItsId()
        {
            // DIAGNOSTICSTESTS and FAULTS are reached by their job tests, and DATAPLATE in demo mode; no job test asks by this id.
            var system = new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric);
            // The special features screen asks every system for its container by this id.
            Assert.IsType<BMSDTSFContainerService>(system.GetFeatureService("SPECIALFEATURES"));
            Assert.ThrowsAny<Exception>(() => system.GetFeatureService("HISTOGRAMS"));
        }

        [Fact]
        public void ContainerServesEachBmsTestAndKeepsTisTestsForTheBmsOnly()
        {
            var system = new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric);
            var container = (BMSDTSFContainerService)system.GetFeatureService("DIAGNOSTICSTESTS");
            var shipped = new[] { "DFT_BALANCE", "DFT_BALANCEWITHVTGT", "DFT_CONTACTOROPERATION", "DFT_SOC_RECAL", "DFT_TRANSPORTMODE", "DFT_HISTOGRAM" };
            Assert.Equal(shipped, container.GetAvailableDTSFs().Select(f => f.Id));
            // The histogram is listed with its FTIS settings, kept for the BMS's own data service only.
            var other = new BMSDTSFContainerService("DIAGNOSTICSTESTS", new ZenvivanUDSDataService(_comm, _comm.MetadataService, UnitGroup.UnitGroupMetric), _comm.MetadataService);
            Assert.Equal(shipped.Take(5), other.GetAvailableDTSFs().Select(f => f.Id));
            // The tests with no job test of their own, served by their classes.
            Assert.Equal(new[] { "HVWithstandTest", "IsolationTest", "SerialNumberUpdate" },
                new[] { "DFT_HVWITHSTANDING", "DFT_ISOLATIONTEST", "DFT_SERIALNUMBERUPDATE" }.Select(id => container.GetService(id).GetType().Name));
        }

        [Fact]
        public void HistogramReadsTheUsageRecordIntoItsGrid()
        {
            var system = new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric);
            var test = ((BMSDTSFContainerService)system.GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_HISTOGRAM");
            var histogram = (BP97Histogram)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single();
            histogram.UsageReadCommand.Execute(null);
            // One row an axis, showing the axis's byte of record 0x0105.
            Assert.Equal(75, histogram.Rows.Count);
            Assert.Equal(("0105$Axis5", "5"), (histogram.Rows[5].Id, histogram.Rows[5].Metadata));
            // A field named apart from its record's DID, read again from the record kept.
            _comm.Read("USAGE$Axis5", false);
            Assert.Equal((5L, 113), (Convert.ToInt64(_comm.Read("USAGE$Axis5", true)?.Value), _comm.ReadRawValue("USAGE$Axis5").Length));
            // The export writes the grid as CSV: the column names, then a line a row.
            string csv = Path.Combine(_dir, "DXC.csv");
            Assert.True(((System.Threading.Tasks.Task<bool>)test.GetType().GetMethod("SaveCSV").Invoke(test, new object[] { csv })).Result);
            var lines = File.ReadAllLines(csv);
            Assert.Equal((76, "HISTOGRAMCOLUMNNAME,HISTOGRAMCOLUMNVALUE,HISTOGRAMCOLUMNUNIT", "0105$Axis5,5,"), (lines.Length, lines[0], lines[6]));
        }

        [Fact]
        public void ContactorExportReleasesItsWaitDialogOnceTheFileIsWritten()
        {
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_HISTOGRAM");
            test.ReadInitialState();
            var dialogs = new Dialogs(Path.Combine(_dir, "DXC.csv"));
            test.GetType().GetField("dialogService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(test, dialogs);
            // The save dialog is confirmed; the wait dialog shown during the export has no button, so only the export can close it.
            var result = ((System.Threading.Tasks.Task<EltaNia.Services.DTSF.DTSFResult>)test.GetType().GetMethod("ButtonSaveContactorData_Click").Invoke(test, null)).Result;
            Assert.Equal((true, true, true), (result.Success, File.Exists(Path.Combine(_dir, "DXC.csv")), dialogs.WaitReleased));
        }

        private sealed class Dialogs : Applications.Core.IDialogService
        {
            private readonly string _file;
            public bool WaitReleased;
            public Dialogs(string file) { _file = file; }
            public Applications.Core.IDialog CreateDialog(Applications.Core.IDialogContext context) => new Dialog(this, context);

            private sealed class Dialog : Applications.Core.IDialog
            {
                private readonly Dialogs _dialogs;
                private readonly Applications.Core.IDialogContext _context;
                public Dialog(Dialogs dialogs, Applications.Core.IDialogContext context) { (_dialogs, _context) = (dialogs, context); context.ResultSet += (s, e) => dialogs.WaitReleased = true; }
                public event EventHandler<Applications.Core.DialogResultEventArgs> ResultSet { add { } remove { } }
                public Applications.Core.DialogResult Result => Applications.Core.DialogResult.OK;
                public void Show() { }
                public Applications.Core.DialogResult ShowDialog()
                {
                    if (_context is Applications.Core.FileDialogContext file)
                        file.FileName = _dialogs._file;
                    else
                        SpinWait.SpinUntil(() => _dialogs.WaitReleased, 5000);
                    return Result;
                }
                public void Close() { }
                public Type PresenterType => null;
            }
        }

        private void Insert(string sql, params string[] idsAndJson)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_dir, "BMS" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                for (int i = 0; i < idsAndJson.Length; i += 2)
                    using (var command = new SQLiteCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@id", idsAndJson[i]);
                        command.Parameters.AddWithValue("@json", idsAndJson[i + 1]);
                        command.ExecuteNonQuery();
                    }
            }
        }

        [Fact]
        public void CellBalancingSendsTheTargetVoltageAndPassesOnceTheBmsRecords()
        {
            // The status parameter (F186, 1 in the default session) shows the test open, as its screen starts it.
            // The result routine (0x0301) answers that the BMS records the balancing.
            _refuse = r => r[0] == 0x31 && r[3] == 0x01 ? new byte[] { 0x71, 0x01, 0x03, 0x01 }.Concat(Encoding.ASCII.GetBytes("inRecordingData")).ToArray() : null;
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_BALANCEWITHVTGT");
            var feature = test.ReadInitialState();
            var inputs = ((DTSFArrayInput)feature.Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
            // The target voltage field is matched by its upper-cased id and gets its pattern.
            Assert.Matches(inputs[0].ValidationRegex, "3.70000");
            inputs[0].Text = "3.7";
            inputs[3].PerformActionCommand.Execute(null);
            var status = feature.Sections.OfType<DTSFStatusSection>().Single();
            Assert.True(SpinWait.SpinUntil(() => status.Status?.Contains("DT_STATUS_TEST_PASSED") == true, 10000), status.Status);
            // 3.7 V in 0.0001 V steps is 37000 = 0x9088: high byte, then low byte.
            Assert.Equal(new byte[] { 0x31, 0x01, 0x03, 0x00, 0x90, 0x88 }, _requests.First(r => r[0] == 0x31));
            // A BMS that answers its recording complete ends the poll with no file created.
            _refuse = r => r[0] == 0x31 && r[3] == 0x01 ? new byte[] { 0x71, 0x01, 0x03, 0x01 }.Concat(Encoding.ASCII.GetBytes("outRecordingComplete")).ToArray() : null;
            inputs[3].PerformActionCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => status.Status.Contains("DT_STATUS_NO_FILE_CREATED"), 10000), status.Status);
            // The run has ended, so Start is offered again.
            Assert.True(inputs[3].PerformActionCommand.CanExecute(null));
        }

        [Fact]
        public void CellBalancingStartShowsEachSocInItsOwnField()
        {
            // A simulated BMS, as CommFactory joins one in demo mode: the feature reads its three values by name from the shipped sim file,
            // placed in the working directory as the README says.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_BMS_Simulator.xml"), Path.Combine(_dir, "Template_SimFile_BMS_Simulator.xml"));
            var sim = new SimServices.Services.Comms.UDSSimCommService(_dir, new List<ICommsConfiguration>());
            Assert.True(sim.OpenConnection(new Controller { SystemType = "BMS", SystemId = "BMS", SystemCategory = "BMS", CommType = CommType.Simulator }).Result.IsSuccess);
            var test = ((BMSDTSFContainerService)new BMSSystemService(sim, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_BALANCEWITHVTGT");
            var inputs = ((DTSFArrayInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
            Assert.True(test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
            Assert.Equal(("3.7", "30", "20"), (inputs[0].Text, inputs[1].Text, inputs[2].Text));
        }

        [Fact]
        public void CellBalancingOffersStartAgainAfterAStartTheBmsLeftUnanswered()
        {
            // The BMS does not answer the balancing start.
            _refuse = r => r[0] == 0x31 ? new byte[0] : null;
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_BALANCE");
            var elements = ((DTSFArrayInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
            (elements[0].Text, elements[1].Text) = ("7", "2.5");
            elements[2].PerformActionCommand.Execute(null);
            Assert.Contains(_requests, r => r[0] == 0x31);
            // The failed start does not count as running: Start is offered again and the test can be ended.
            Assert.True(elements[2].PerformActionCommand.CanExecute(null));
        }

        [Fact]
        public void SocRecalibrationRunsItsRoutineAndShowsTheClearStatusItReads()
        {
            // The clear-status routine (0x0303), run once the recalibration (0x0302) is accepted, answers 5.
            _refuse = r => r[0] == 0x31 && r[3] == 0x03 ? new byte[] { 0x71, 0x01, 0x03, 0x03, 5 } : null;
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_SOC_RECAL");
            var status = test.ReadInitialState().Sections.OfType<DTSFStatusSection>().Single();

            Assert.True(test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
            Assert.Contains(" 5) ", status.Status);
        }

        [Fact]
        public void SocRecalibrationTheBmsRefusesShowsItsCodeAndReadsNoClearStatus()
        {
            // The BMS refuses the recalibration (0x0302): conditions not correct.
            _refuse = r => r[0] == 0x31 ? new byte[] { 0x7F, 0x31, 0x22 } : null;
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_SOC_RECAL");
            var status = test.ReadInitialState().Sections.OfType<DTSFStatusSection>().Single();
            var result = test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" });
            // The code is given back and shown by its Action-section text; the clear status (0x0303) is not asked for.
            Assert.Equal((false, "34", 1), (result.Success, result.ErrorDesc, _requests.Count(r => r[0] == 0x31)));
            Assert.Contains("DT_STATUS_KEY_ON", status.Status);
        }

        [Fact]
        public void TransportModeResultTheBmsRefusesShowsItsCodeFromTheRoutineSection()
        {
            _refuse = r => r[0] == 0x31 ? new byte[] { 0x7F, 0x31, 0x22 } : null;
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_TRANSPORTMODE");
            var status = test.ReadInitialState().Sections.OfType<DTSFStatusSection>().Single();
            var result = test.PerformAction(new DTSFInput { Action = "ResultsButton" });
            Assert.Equal((false, "34"), (result.Success, result.ErrorDesc));
            Assert.Contains("DT_STATUS_KEY_ON", status.Status);
        }

        [Fact]
        public void CellBalancingRefusesAVoltageOutsideItsRangeAndSendsNothing()
        {
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_BALANCE");
            var feature = test.ReadInitialState();
            var elements = ((DTSFArrayInput)feature.Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
            // 7 V passes the field's pattern but lies above the 6.5536 V a 0.1 mV step count can carry.
            (elements[0].Text, elements[1].Text) = ("7", "7");
            elements[2].PerformActionCommand.Execute(null);
            Assert.Contains("DT_STATUS_BAD_INPUT_DATA", feature.Sections.OfType<DTSFStatusSection>().Single().Status);
            Assert.DoesNotContain(_requests, r => r[0] == 0x31);
        }

        [Fact]
        public void CellBalancingRefuses6Point5536VoltsWhichSixteenBitsCannotCarry()
        {
            // 6.5536 V is 65536 steps of 0.1 mV: its two bytes would both be 0, a 0 V target.
            var container = (BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS");
            var withTarget = ((DTSFArrayInput)container.GetService("DFT_BALANCEWITHVTGT").ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
            withTarget[0].Text = "6.5536";
            withTarget[3].PerformActionCommand.Execute(null);
            var feature = container.GetService("DFT_BALANCE").ReadInitialState();
            var elements = ((DTSFArrayInput)feature.Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
            (elements[0].Text, elements[1].Text) = ("7", "6.5536");
            elements[2].PerformActionCommand.Execute(null);
            Assert.Contains("DT_STATUS_BAD_INPUT_DATA", feature.Sections.OfType<DTSFStatusSection>().Single().Status);
            Assert.DoesNotContain(_requests, r => r[0] == 0x31);
        }

        [Fact]
        public void ContactorTestTheBmsRefusesStopsAtTheFirstDriveAndShowsWhichFailed()
        {
            _refuse = r => r[0] == 0x2F ? new byte[] { 0x7F, 0x2F, 0x31 } : null;
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_CONTACTOROPERATION");
            var status = test.ReadInitialState().Sections.OfType<DTSFStatusSection>().Single();
            test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" });
            Assert.True(SpinWait.SpinUntil(() => !((EltaNia.Services.DTSF.DTSFService)test).IsTestRunning, 10000));
            // The refused drive ends the run at once: no hold, no second contactor, and the failure is shown.
            Assert.Single(_requests, r => r[0] == 0x2F);
            Assert.Contains("DT_CONTACTOR_MAIN_ON_FAILED", status.Status);
        }

        [Fact]
        public void AWriteTheBmsRefusesForOneParameterListsItAndKeepsItsOldValue()
        {
            var data = new BMSDataService(_comm, _comm.MetadataService, UnitGroup.UnitGroupMetric);
            data.Initialize();
            data.Read("F187", ReadWriteFlags.None);
            data.Read("F186", ReadWriteFlags.None);
            _refuse = r => r[0] == 0x2E && r[2] == 0x87 ? new byte[] { 0x7F, 0x2E, 0x31 } : null;
            Assert.Equal(new[] { "F187" }, data.Write(new Dictionary<string, object> { { "F186", 9 }, { "F187", 7 } }, ReadWriteFlags.None));
            Assert.Equal(("9", "1"), (data.Read("F186", ReadWriteFlags.UseCached).DisplayValue, data.Read("F187", ReadWriteFlags.UseCached).DisplayValue));
        }

        [Fact]
        public void ContactorTestDrivesTheMainContactorAndHandsItBack()
        {
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_CONTACTOROPERATION");
            test.ReadInitialState();
            // The start is reported as made while the drive goes on in the background.
            Assert.True(test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
            Assert.True(SpinWait.SpinUntil(() => !((EltaNia.Services.DTSF.DTSFService)test).IsTestRunning, 30000));
            // Drive "0x00" for about 5 s, then "0xFF" hands it back, each sent as its number.
            Assert.Equal(new[] { new byte[] { 0x2F, 0xC7, 0x01, 0x03, 0x00 }, new byte[] { 0x2F, 0xC7, 0x01, 0x03, 0xFF } }, _requests.Where(r => r[0] == 0x2F));
        }

        [Fact]
        public void ContactorTestStoppedAndStartedAgainWhileItsDriveHoldsStartsNoSecondDrive()
        {
            var test = ((BMSDTSFContainerService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_CONTACTOROPERATION");
            test.ReadInitialState();
            test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" });
            Assert.True(SpinWait.SpinUntil(() => _requests.Any(r => r[0] == 0x2F), 5000));
            test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTOP" });
            test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" });
            // The contactor already driven is held, then handed back once; no second sequence drives it meanwhile.
            Assert.False(SpinWait.SpinUntil(() => _requests.Count(r => r[0] == 0x2F) > 1, 1000));
            Assert.True(SpinWait.SpinUntil(() => _requests.Count(r => r[0] == 0x2F) == 2, 5000));
            Assert.Equal(new[] { new byte[] { 0x2F, 0xC7, 0x01, 0x03, 0x00 }, new byte[] { 0x2F, 0xC7, 0x01, 0x03, 0xFF } }, _requests.Where(r => r[0] == 0x2F));
        }

        [Fact]
        public void AWriteWhereAllSucceededKeepsTheWrittenValue()
        {
            var data = new BMSDataService(_comm, _comm.MetadataService, UnitGroup.UnitGroupMetric);
            data.Initialize();
            Assert.Equal("1", data.Read("F186", ReadWriteFlags.None).DisplayValue);
            Assert.Empty(data.Write(new Dictionary<string, object> { { "F186", 9 } }, ReadWriteFlags.None));
            // The cache holds the value written.
            Assert.Equal("9", data.Read("F186", ReadWriteFlags.UseCached).DisplayValue);
        }

        [Fact]
        public void FaultsReadShowsTheJ1939SpnFmiAndTheSnapshotUnderItsRecordNumber()
        {
            // An unknown code 08 F0 E3 and its one snapshot, record 1 (record number, count, then the values from byte 8).
            _refuse = r => r[0] != 0x19 ? null : r[1] == 0x02 ? new byte[] { 0x59, 0x02, 0xFF, 0x08, 0xF0, 0xE3, 0x09 }
                : r[1] == 0x04 ? new byte[] { 0x59, 0x04, 0x08, 0xF0, 0xE3, 0x09, 0x01, 0x06, 0x00, 0x78, 1, 2, 3, 4, 5 } : null;
            var fault = ((DTCService)new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric).GetFeatureService("FAULTS")).ReadDTCs().Single();
            // J1939: SPN 0xF008 plus the top three bits of 0xE3 as bits 16-18, FMI its low five bits.
            Assert.Equal(("520200", "3"), (fault.SPN, fault.FMI));
            // The snapshot keeps the reply's record number, 1 = first occurrence.
            Assert.Equal(1, fault.DataRecords.Single().RecordId);
        }

        [Fact]
        public void NewWorkOrderIsActiveAndNamedAfterItsSession()
        {
            var system = new BMSSystemService(_comm, _dir, _dir, UnitGroup.UnitGroupMetric);
            var order = ((WorkorderService)system.GetFeatureService("WORKORDER")).BuildNewWorkOrderProperties();
            Assert.Equal("Active", order.WOStatus);
            Assert.Matches(@"^Session_\d{8}_\d{6}$", order.WOName);
            // ECMSN is no DID of the BMS, so its read fails and the not-available text stands in.
            Assert.Equal("TranslationNotAvailable", order.ECMSN);
        }

        private IActionData Flash(string hex)
        {
            string file = Path.Combine(_dir, "app.hex");
            File.WriteAllText(file, hex);
            var flash = new BMSECUFlashService(new ECUFlashServiceContext(new Bms(_controller), _comm, _dir, null), UnitGroup.UnitGroupMetric);
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig()).Result.Success);
            return flash.Reflash(file).Result;
        }

        // 20 bytes at 0x1000: two data records and the end record.
        private const string Hex = ":10100000000102030405060708090A0B0C0D0E0F68\n:041010001011121396\n:00000001FF\n";

        [Fact]
        public void FlashWritesTheHexFileInSegmentsBetweenBootloaderAndReset()
        {
            var result = (ECUFlashStateActionData)Flash(Hex);
            Assert.Equal(FlashServiceErrorCodes.NOERROR, result.Status);
            var steps = _requests.Select(r => r[0]).Distinct().ToList();
            Assert.Equal(new byte[] { 0x10, 0x22, 0x27, 0x31, 0x34, 0x36, 0x37, 0x11 }, steps);
            var transfers = _requests.Where(r => r[0] == 0x36).ToList();
            // 18 bytes a block less the two of the request header: 16 bytes, then the remaining 4.
            Assert.Equal(new[] { (1, 16), (2, 4) }, transfers.Select(r => ((int)r[1], r.Length - 2)));
            Assert.Equal(0x13, transfers[1].Last());
            Assert.Equal(new byte[] { 0x10, 0x01 }, _requests.Last());
        }

        [Fact]
        public void TransferOfAHexFileWhoseBlocksAllGoThroughReturnsSuccess()
        {
            File.WriteAllText(Path.Combine(_dir, "app.hex"), Hex);
            var reader = new FlashFileReaderProvider().GetIntelHexFileReader();
            Assert.True(reader.LoadFile(Path.Combine(_dir, "app.hex")));
            var reports = new List<ITransferSegmentsResultDataOM>();
            Assert.True(new BMSDataService(_comm, _comm.MetadataService, UnitGroup.UnitGroupMetric).TransferSegments(reader, 500, reports.Add).Result);
            Assert.Equal((TransferSegmentsSteps.RequestTransferExit, true), (reports.Last().Step, reports.Last().Status));
        }

        [Fact]
        public void TransferRefusedAtItsSecondSegmentIsReportedAndReturnedAsAFailure()
        {
            File.WriteAllText(Path.Combine(_dir, "app.hex"), Hex);
            var reader = new FlashFileReaderProvider().GetIntelHexFileReader();
            Assert.True(reader.LoadFile(Path.Combine(_dir, "app.hex")));
            _refuse = r => r[0] == 0x36 && r[1] == 2 ? new byte[] { 0x7F, 0x36, 0x72 } : null;
            var reports = new List<ITransferSegmentsResultDataOM>();
            Assert.False(new BMSDataService(_comm, _comm.MetadataService, UnitGroup.UnitGroupMetric).TransferSegments(reader, 500, reports.Add).Result);
            Assert.Equal((TransferSegmentsSteps.TransferData, false), (reports.Last().Step, reports.Last().Status));
        }

        [Fact]
        public void RefusedDownloadEndsTheFlashWithoutWriting()
        {
            _refuse = r => r[0] == 0x34 ? new byte[] { 0x7F, 0x34, 0x70 } : null;
            var result = (ECUFlashStateActionData)Flash(Hex);
            Assert.Equal(FlashServiceErrorCodes.REQUEST_DOWNLOAD_FAILED, result.Status);
            Assert.DoesNotContain(_requests, r => r[0] == 0x36 || r[0] == 0x11);
        }

        public void Dispose()
        {
            _comm.CloseConnection();
            Directory.Delete(_dir, true);
        }

        private sealed class Bms : IVehicleSystem
        {
            public Bms(Controller controller) { Controller = controller; }
            public string Id => "BMS";
            public string Title => "BMS";
            public string Description => "BMS";
            public string ProductType => "ECU";
            public Controller Controller { get; }
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => this;
        }
    }
}
