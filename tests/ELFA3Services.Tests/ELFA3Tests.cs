using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.Readers;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using ELFA3Services.Factory;
using ELFA3Services.Services;
using ELFA3Services.Services.Comms;
using ELFA3Services.Services.ECUFlashing.ECUFlashServices;
using ELFA3_V3_1Services.Services.Features;
using ELFA3_V3_1Services.Services.Features.DTSF;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using MetadataServices.Metadata;
using MetadataServices.Models;
using MetadataServices.Services;
using SimServices.Services.Comms;
using Xunit;

namespace ELFA3Services.Tests
{
    /// <summary>ELFA3 and ELFA3 V3.1 (the listed product "3.1", category ELFA3) as the program joins them: in demo mode over the
    /// shipped sim file, or through the adapter stand-in for the live jobs, on the shipped metadata.</summary>
    public class ELFA3Tests
    {
        private static string Dir(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>The listed system of the given id in demo mode: the shipped packed sim file in the working folder (where an
        /// installer places it), the demo-mode sim comm service and the system service SystemFactory builds over it.</summary>
        private static ELFA3SystemService Demo(string systemId)
        {
            string dir = Dir("elfa3demo");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ELFA3_Simulator.xml"), Path.Combine(dir, "Template_SimFile_ELFA3_Simulator.xml"));
            var comm = new UDSSimCommService(dir, new List<ICommsConfiguration>());
            Assert.True(comm.OpenConnection(new Controller { SystemType = "ELFA3", SystemId = systemId, SystemCategory = "ELFA3", CommType = CommType.Simulator }).Result.IsSuccess);
            return new ELFA3SystemService(comm, dir, dir, UnitGroup.UnitGroupMetric);
        }

        /// <summary>An ECU that answers each routine with a set return code and remembers the routines asked for (the routines' request
        /// and reply bytes are not in the shipped metadata, and the simulator answers every routine with success).</summary>
        private sealed class RoutineEcu : CommService
        {
            public int ReturnCode;
            public readonly List<string> Routines = new List<string>();
            public RoutineEcu(string dir) : base(dir, new MetadataService(dir, "ELFA3", "3.1")) { }
            public override RoutineResponse Execute(string id, Dictionary<string, ParameterValue> args)
            {
                Routines.Add(id);
                return new RoutineResponse { ReturnCode = ReturnCode };
            }
        }

        /// <summary>The V3.1 factory's DTSF container over the shipped ELFA3 metadata, and its test of the given id, initialised.</summary>
        private static (IDTSFService test, DTSFFeature feature) DtsfTest(RoutineEcu ecu, string id)
        {
            var container = Assert.IsType<ELFA3_V3_1DTSFContainerService>(new ELFA3_V3_1FeatureServiceFactory(Path.GetTempPath()).Get("DTSFContainer", new DataService(ecu, ecu.MetadataService, UnitGroup.UnitGroupMetric), ecu.MetadataService));
            var test = container.GetService(id);
            return (test, test.ReadInitialState());
        }

        private const string ResetId = "DT_Reset_Inverter_Datalogger";

        [Fact]
        public void V31FactoryServesTheDtsfContainerWhoseResetDataloggerRunsItsRoutine()
        {
            var ecu = new RoutineEcu(Dir("elfa3routine"));

            DTSFResult result = Assert.IsType<ResetInverterDatalogger>(DtsfTest(ecu, ResetId).test).StartRoutine();

            Assert.True(result.Success);
            Assert.Equal(new[] { "rd_Reset_Datalogger" }, ecu.Routines);
        }

        [Fact]
        public void FailedRoutineGivesItsCodeAndTheCommonSectionStatus()
        {
            var ecu = new RoutineEcu(Dir("elfa3routine")) { ReturnCode = 5 };
            var (test, feature) = DtsfTest(ecu, ResetId);

            DTSFResult result = ((ResetInverterDatalogger)test).StartRoutine();

            Assert.False(result.Success);
            Assert.Equal("5", result.ErrorDesc);
            var status = (DTSFStatusSection)feature.Sections.Single(s => s.Type == DTSFFeatureSectionType.Status);
            Assert.EndsWith(ecu.MetadataService.TranslationMetadata.Get("DT_STATUS_HV_ACTIVE") + Environment.NewLine, status.Status);
        }

        [Fact]
        public void HvdcTestTheUnitRefusesShowsItsCodeAndOffersStartAgain()
        {
            var ecu = new RoutineEcu(Dir("elfa3hvdc")) { ReturnCode = 0x22 };
            var (test, feature) = DtsfTest(ecu, "DT_HVDC_Short_Circuit_Test");
            var status = (DTSFStatusSection)feature.Sections.Single(s => s.Type == DTSFFeatureSectionType.Status);

            var result = test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" });

            Assert.Equal((false, "34"), (result.Success, result.ErrorDesc));
            Assert.Contains(ecu.MetadataService.TranslationMetadata.Get("DT_STATUS_KEY_ON") + Environment.NewLine, status.Status);
            // The refused start left the test idle: the next press starts it again (it is not taken as a stop).
            ecu.ReturnCode = 0;
            Assert.True(test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
            Assert.Equal(2, ecu.Routines.Count);
        }

        [Fact]
        public void AnElfa3OtherThanV31HasNoDtsfContainer()
        {
            Assert.Throws<ArgumentException>(() => Demo("ELFA3").GetFeatureService("DTSFContainer"));
        }

        [Fact]
        public void V31WorkOrderCarriesSerialAndProductReadFromTheUnit()
        {
            var workOrder = ((EltaNia.Services.WorkorderService)Demo("3.1").GetFeatureService("WORKORDER")).BuildNewWorkOrderProperties();

            Assert.Equal(("SN-0001", "ELFA3"), (workOrder.ECMSN, workOrder.ProductId));
        }

        /// <summary>What the calibration service hands the calibration screen, read by the V3.1 data service over the given comm service.</summary>
        private static async Task<Dictionary<string, string>> CalibrationParameters(ICommService comm) =>
            await new ELFA3_V3_1DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric, null).ReadECUCalibrationParameters(ReadWriteFlags.None);

        [Fact]
        public async Task V31CalibrationParametersCarryTheStateUnderTheKeyTheCalibrationScreenReads()
        {
            // The calibration service hands these on; the screen reads parameters["ECUState"] (a missing key ends its refresh and install in their catch).
            Assert.Equal("Application", (await CalibrationParameters(Demo("3.1").CommService))["ECUState"]);
        }

        /// <summary>A V3.1 controller in boot: it answers the state parameter, which a unit in its application does not (the V3.1 comm
        /// service reads no parameter whose id is neither its DID nor a "-" field, so the shipped ECUState row is read here by id).</summary>
        private sealed class BootEcu : CommService
        {
            public BootEcu(string dir) : base(dir, new MetadataService(dir, "ELFA3", "3.1")) { }
            public override ParameterValue Read(string id, bool useCachedIfAvailable = true) =>
                id == "ECUState" ? new ParameterValue { Id = id, Type = ValueDataType.STRING, Value = "1" } : null;
        }

        [Fact]
        public async Task V31CalibrationParametersGiveAControllerInBootTheStateNameTheCalibrationScreenKnows()
        {
            // A controller that answers the state parameter is in boot; the screen's ConvertRunLocation knows
            // "Bootloader" and "Application" (any other text is UNKNOWN).
            Assert.Equal("Bootloader", (await CalibrationParameters(new BootEcu(Dir("elfa3boot"))))["ECUState"]);
        }

        private static List<ICommsConfiguration> UsEnglish() => new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) };

        /// <summary>The comm service of the listed system connected through the adapter stand-in to a unit that answers as given, else with a positive echo.</summary>
        private static async Task<T> Connected<T>(T comm, Func<byte[], byte[]> unit, string systemId = "ELFA3") where T : CommService
        {
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => unit(r) ?? new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            Assert.True((await comm.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemType = "ELFA3", SystemCategory = "ELFA3", SystemId = systemId })).IsSuccess);
            return comm;
        }

        // The unit holds the serial number "SN-0001" in each DID it is asked for (ECMSN's is F18C).
        private static byte[] HoldsSerial(byte[] r) => r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2] }.Concat(Encoding.ASCII.GetBytes("SN-0001")).ToArray() : null;

        /// <summary>A working folder whose ELFA3 metadata holds one more parameter, for the jobs whose parameters the shipped rows
        /// lack: the V3.1 comm service reads a parameter whose id is its DID or a "-" field of one, a freeze frame the parameter named by its DID.</summary>
        private static string DirWithParameter(string name, string id, string json)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N"))).FullName;
            new MetadataService(dir, "ELFA3", "ELFA3").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "ELFA3" + MetadataConstants.SystemMetaDataFile)))
            using (var command = new SQLiteCommand("INSERT OR REPLACE INTO Parameters VALUES (@id, @json, 0, 0, NULL)", db))
            {
                db.Open();
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@json", json);
                command.ExecuteNonQuery();
            }
            return dir;
        }

        [Fact]
        public async Task V31FieldReadAgainIsTakenFromTheReplyKeptForItsDid()
        {
            string dir = DirWithParameter("elfa3comm", "Gear-Count", "{\"Id\":\"Gear-Count\",\"DID\":\"F190\",\"DataType\":\"UNSIGNED\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0}");
            var comm = await Connected(new ELFA3_V3_1CommService(dir, UsEnglish()), r => r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : null);
            Assert.Equal(7L, Convert.ToInt64(comm.Read("Gear-Count", false).Value));
            Assert.Equal(7L, Convert.ToInt64(comm.Read("Gear-Count", true)?.Value));   // a field named apart from its DID, from the reply kept
            comm.CloseConnection();
        }

        [Fact]
        public async Task FnPWriteWhereAllSucceededKeepsTheWrittenValue()
        {
            var comm = await Connected(new ELFA3CommService(Dir("elfa3write"), UsEnglish()), r => HoldsSerial(r) ?? (r[0] == 0x2E ? new byte[] { 0x6E, r[1], r[2] } : null));
            var data = new ELFA3DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            data.Initialize();
            Assert.Equal("SN-0001", data.Read("ECMSN", ReadWriteFlags.None).DisplayValue);

            Assert.Empty(data.Write(new Dictionary<string, object> { { "ECMSN", "SN-0002" } }, ReadWriteFlags.None));

            // FnP shows the cache: it holds the value written.
            Assert.Equal("SN-0002", data.Read("ECMSN", ReadWriteFlags.UseCached).DisplayValue);
            comm.CloseConnection();
        }

        [Theory]
        [InlineData(0x10, false)]   // the unit refuses the extended session: nothing is written
        [InlineData(0x2E, true)]    // the unit refuses the write itself
        public async Task FnPWriteTheUnitRefusesListsTheParameterAndKeepsItsValue(int refusedService, bool written)
        {
            var requests = new List<byte[]>();
            var comm = await Connected(new ELFA3CommService(Dir("elfa3refuse"), UsEnglish()), r => { requests.Add(r); return HoldsSerial(r) ?? (r[0] == refusedService && r[1] != 0x01 ? new byte[] { 0x7F, r[0], 0x22 } : null); });
            var data = new ELFA3DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            data.Initialize();
            data.Read("ECMSN", ReadWriteFlags.None);

            Assert.Equal(new[] { "ECMSN" }, data.Write(new Dictionary<string, object> { { "ECMSN", "SN-0002" } }, ReadWriteFlags.None));

            Assert.Equal((written, "SN-0001"), (requests.Any(r => r[0] == 0x2E), data.Read("ECMSN", ReadWriteFlags.UseCached).DisplayValue));
            comm.CloseConnection();
        }

        [Fact]
        public async Task V31FnPWriteTheUnitRefusesForOneOfTwoKeepsEachValueItsUnitHolds()
        {
            string Byte(string id) => "{\"Id\":\"" + id + "\",\"DID\":\"" + id + "\",\"DataType\":\"UNSIGNED\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0,\"Max\":255}";
            string dir = DirWithParameter("elfa3v31write", "F190", Byte("F190"));
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "ELFA3" + MetadataConstants.SystemMetaDataFile)))
            {
                db.Open();
                new SQLiteCommand("INSERT OR REPLACE INTO Parameters VALUES (@id, @json, 0, 0, NULL)", db) { Parameters = { new SQLiteParameter("@id", "F191"), new SQLiteParameter("@json", Byte("F191")) } }.ExecuteNonQuery();
            }
            // The unit takes F190 and refuses F191.
            var comm = await Connected(new ELFA3_V3_1CommService(dir, UsEnglish()), r => r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : r[0] == 0x2E ? (r[2] == 0x91 ? new byte[] { 0x7F, 0x2E, 0x31 } : new byte[] { 0x6E, r[1], r[2] }) : null);
            var data = new ELFA3_V3_1DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric, null);
            data.Initialize();
            data.Read("F190", ReadWriteFlags.None);
            data.Read("F191", ReadWriteFlags.None);

            Assert.Equal(new[] { "F191" }, data.Write(new Dictionary<string, object> { { "F190", 9 }, { "F191", 9 } }, ReadWriteFlags.None));

            Assert.Equal(("9", "7"), (data.Read("F190", ReadWriteFlags.UseCached).DisplayValue, data.Read("F191", ReadWriteFlags.UseCached).DisplayValue));
            comm.CloseConnection();
        }

        [Fact]
        public async Task V31FnPWriteWhereAllSucceededKeepsTheWrittenValue()
        {
            string dir = DirWithParameter("elfa3v31write", "F190", "{\"Id\":\"F190\",\"DID\":\"F190\",\"DataType\":\"UNSIGNED\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0,\"Max\":255}");
            var comm = await Connected(new ELFA3_V3_1CommService(dir, UsEnglish()), r => r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : r[0] == 0x2E ? new byte[] { 0x6E, r[1], r[2] } : null);
            var data = new ELFA3_V3_1DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric, null);
            data.Initialize();
            data.Read("F190", ReadWriteFlags.None);

            Assert.Empty(data.Write(new Dictionary<string, object> { { "F190", 9 } }, ReadWriteFlags.None));

            // FnP shows the cache: it holds the value written.
            Assert.Equal("9", data.Read("F190", ReadWriteFlags.UseCached).DisplayValue);
            comm.CloseConnection();
        }

        // The freeze frame names each value by its DID and takes the parameter of that id: the shipped rows have none.
        [Fact]
        public async Task FreezeFrameOfAFaultGivesEachRecordItsValues()
        {
            string dir = DirWithParameter("elfa3ff", "F190", "{\"Id\":\"F190\",\"DID\":\"F190\",\"DataType\":\"UNSIGNED\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0}");
            // Record 1 holds one value: DID F190 = 7.
            var comm = await Connected(new ELFA3CommService(dir, UsEnglish()), r => r[0] == 0x19 ? new byte[] { 0x59, 0x04, 0x12, 0x34, 0x56, 0x09, 0x01, 0x01, 0xF1, 0x90, 7 } : null);

            var record = new ELFA3DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).ReadFFData(new DTCValue { Code = 0x123456 }).Single();

            Assert.Equal((1, "7"), (record.RecordId, record.DataItems.Single().DisplayValue));
            comm.CloseConnection();
        }

        [Fact]
        public async Task RawCanBootloaderEntrySendsUnlockThenModeRequestAndWaitsForTheAnswer()
        {
            var sent = new List<byte[]>();
            byte[] unlock = { 0xAA, 0x01 }, answer = { 0x55, 0x01 };
            RP1210ExplorerWrapper.Instance.Bus = frame =>
            {
                sent.Add(frame.Data);
                return frame.Data[0] == 0xAA ? new[] { new CANMessageWrapper { Id = 0x7E8, Data = answer } } : null;
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var can = new ELFA3_V3_1RawCANCommService(AppDomain.CurrentDomain.BaseDirectory, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object>()) });
            Assert.True((await can.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", SystemCategory = "ECU", SystemId = "3.1" })).IsSuccess);

            Assert.True(await can.GoToBootloaderAsync(0x7E0, unlock, 0x7E8, answer, 2000));
            Assert.Equal(new byte[] { 0x02, 0x11, 0x01, 0x55, 0x55, 0x55, 0x55, 0x55 }, sent[1]);
            Assert.False(await can.GoToBootloaderAsync(0x7E0, unlock, 0x7E8, new byte[] { 0x66 }, 100));
            can.CloseConnection();
        }

        /// <summary>The reports of a V3.1 transfer to the given unit of a package whose blocks each take the same 8 bytes at address 0.</summary>
        private static async Task<List<ITransferSegmentsResultDataOM>> TransferReports(Func<byte[], byte[]> unit, params string[] blocks)
        {
            var reports = new List<ITransferSegmentsResultDataOM>();
            await WithReflashUnit(unit, (comm, dir, package) => new ELFA3_V3_1DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).TransferSegments(package, 500, reports.Add), blocks);
            return reports;
        }

        /// <summary>Runs the act against the given unit, connected, with a package whose blocks each take the same 8 bytes at address 0.</summary>
        private static async Task WithReflashUnit(Func<byte[], byte[]> unit, Func<ELFA3CommService, string, ELFA3_V3_1FlashPackageData, Task> act, params string[] blocks)
        {
            string dir = Dir("elfa3flash");
            File.WriteAllText(Path.Combine(dir, "app.hex"), ":020000040000FA\n:080000000102030405060708D4\n:00000001FF\n");
            var hex = new IntelHexFile();
            hex.Load(Path.Combine(dir, "app.hex"));
            var package = new ELFA3_V3_1FlashPackageData();
            foreach (string name in blocks)
            {
                var block = new ELFA3Services.Models.ConfigurationFile { Name = name, EraseLength = "0", EraseStart = "0", ProgStart = "0", ProgLength = "8" };
                var blockData = new ELFA3_V3_1ConfigFlashData();
                Assert.True(blockData.Load(block, hex));
                package.ApplicableConfigsForFlashing.Add(package.ApplicableConfigsForFlashing.Count + 1, block);
                package.ApplicableBlocksWithFlashFiles.Add(block, hex);
                package.ConfigurationsFlashData.Add(block, blockData);
            }
            var comm = await Connected(new ELFA3CommService(dir, UsEnglish()), unit);
            await act(comm, dir, package);
            comm.CloseConnection();
        }

        [Fact]
        public async Task ReflashChunkRefusedAfterAnAcceptedOneEndsTheTransferAsFailed()
        {
            // Download accepted with 6-byte requests (4 data bytes each): the first chunk is taken, the second refused.
            var reports = await TransferReports(r => r[0] == 0x34 ? new byte[] { 0x74, 0x20, 0x00, 0x06 } : r[0] == 0x36 && r[1] == 2 ? new byte[] { 0x7F, 0x36, 0x72 } : null, "Application");

            // The install step takes its outcome from the last report.
            Assert.Equal(TransferSegmentsSteps.DataTransfer, reports.Last().Step);
            Assert.False(reports.Last().Status);
        }

        [Fact]
        public async Task ReflashBlockWhoseDownloadIsRefusedEndsTheTransferAsFailed()
        {
            int downloads = 0;
            var reports = await TransferReports(r => r[0] == 0x34 ? (++downloads == 1 ? new byte[] { 0x7F, 0x34, 0x70 } : new byte[] { 0x74, 0x20, 0x00, 0x0A }) : null, "Application", "Restart");

            // The install step takes its outcome from the last report: the refused block's, not that of the block after it.
            Assert.Equal(TransferSegmentsSteps.Downloading, reports.Last().Step);
            Assert.False(reports.Last().Status);
        }

        [Fact]
        public async Task ReflashBlockWhoseChecksumIsRefusedEndsTheTransferAsFailed()
        {
            int checks = 0;
            var reports = new List<ITransferSegmentsResultDataOM>();
            // The unit refuses the checksum of the first block only.
            await WithReflashUnit(r => r[0] == 0x34 ? new byte[] { 0x74, 0x20, 0x00, 0x0A } : r[0] == 0x31 && ++checks == 1 ? new byte[] { 0x7F, 0x31, 0x22 } : null, (comm, dir, package) =>
            {
                package.ConfigXmlData = new ELFA3Services.Models.ELFAFlashFileConfigurations { ConfigurationTable = new ELFA3Services.Models.ConfigurationTable { CRC = new ELFA3Services.Models.CRC { Xor = "0" } } };
                foreach (var block in package.ConfigurationsFlashData.Keys)
                {
                    block.CrcCheckRequired = "true";
                    package.ConfigurationsFlashData[block].Load(block, (IntelHexFile)package.ApplicableBlocksWithFlashFiles[block]);
                }
                return new ELFA3_V3_1DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).TransferSegments(package, 500, reports.Add);
            }, "Application", "Restart");

            // The install step takes its outcome from the last report.
            Assert.False(reports.Last().Status);
        }

        /// <summary>The flash service's own install step, as BuildFlashingStates makes it and Reflash hands it the package.</summary>
        private sealed class Flash : ELFA3_V3_1ECUFlashService
        {
            public Flash(ICommService comm, string dir) : base(new ECUFlashServiceContext(new Vehicle(), comm, dir, null), UnitGroup.UnitGroupMetric) { }
            public ECUFlashBaseState Install(IFlashPackageData package) { BuildFlashingStates(); SetFlashPackageDataToAllStates(package); return (ECUFlashBaseState)_ecuFlashStates[2]; }
        }

        private sealed class Vehicle : IVehicleSystem
        {
            public string Id => "3.1"; public string Title => Id; public string Description => Id; public string ProductType => Id;
            public Controller Controller { get; } = new Controller { SystemId = "3.1" };
            public ISystemService SystemService => null; public bool IsSystemPrimary => true; public int ConnectionPriority => 0; public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>(); public List<IVehicleSystem> Parents => Children; public List<IVehicleSystem> SubSystems => Children;
            public bool IsHidden => false; public bool IsSystemRecoverySupported => false; public string SystemRecoverableOn => ""; public object Clone() => this;
        }

        [Fact]
        public async Task ReflashInstallReportsNoFinishedBeforeTheLastChunk()
        {
            var events = new List<IFlashingProgressEventArgs>();
            // Download accepted with 6-byte requests: the 8-byte block goes out in two chunks of 4.
            await WithReflashUnit(r => r[0] == 0x34 ? new byte[] { 0x74, 0x20, 0x00, 0x06 } : null, async (comm, dir, package) =>
            {
                var install = new Flash(comm, dir).Install(package);
                install.ProgressChanged += (s, e) => events.Add(e);
                await install.ExecuteAction();
            }, "Application");

            // The reflash screen marks Install finished at the first Finished event.
            Assert.DoesNotContain(events.TakeWhile(e => e.ProgressValue < 8), e => e.StepStatus == FlashingStateStatus.Finished);
        }

        [Fact]
        public void FlashPackageMissingAParticipatingBlockIsRejected()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elfa3pkg");
            Directory.CreateDirectory(dir);
            string xml = Path.Combine(dir, "config.xml"), hex = Path.Combine(dir, "app.hex");
            File.WriteAllText(xml, "<CANFlashContainer><ConfigurationTable><ConfigurationFile name=\"Application\"><src>app.hex</src></ConfigurationFile></ConfigurationTable></CANFlashContainer>");
            File.WriteAllText(hex, ":00000001FF\n");

            Assert.Null(new ELFA3_V3_1FlashPackageReader(new List<string> { xml, hex }, "ELFA3").ReadPackage());
        }
    }
}
