using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using Common;
using Diagnostics.Communications;
using EltaNia.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using SelreBex.Services;
using SelreBex.Services.Comms;
using SelreBex.Services.ECUFlashing.ECUFlashServices;
using SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Xunit;

namespace SelreBex.Tests
{
    /// <summary>A CYLADOR1 / MPCM module on the adapter stand-in (its parameter ids are DID_name): serial number in DID F18C, one stored fault, UDS download services.</summary>
    public class MpcmTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mpcm" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> requests = new List<byte[]>();
        private bool refuseDownload;
        private string refused;   // the module answers a request that starts with these hex bytes with 7F <service> refusalCode
        private byte refusalCode = 0x22;
        private string build = "00A";
        private CYLADORCommService comm;
        private readonly Controller controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "CYLADOR", SystemId = "CYLADOR", SystemType = "CYLADOR" };

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        private byte[] Answer(uint id, byte[] r)
        {
            lock (requests) requests.Add(r);
            if (refused != null && BitConverter.ToString(r).Replace("-", "").StartsWith(refused)) return new byte[] { 0x7F, r[0], refusalCode };
            switch (r[0])
            {
                case 0x22 when r[1] == 0xF1 && r[2] == 0x8C: return new byte[] { 0x62, 0xF1, 0x8C }.Concat(Encoding.ASCII.GetBytes("MP12345")).ToArray();
                case 0x22 when r[1] == 0xF1 && r[2] == 0xB0: return new byte[] { 0x62, 0xF1, 0xB0 }.Concat(Encoding.ASCII.GetBytes(build)).ToArray();
                case 0x22 when r[1] == 0x01: return new byte[] { 0x62, 0x01, r[2], 7 };
                case 0x22: return new byte[] { 0x7F, 0x22, 0x31 };
                case 0x19: return r[1] == 0x02 ? new byte[] { 0x59, 0x02, 0xFF, 0x1A, 0x2B, 0x23, 0x09 } : new byte[] { 0x59, r[1] };
                case 0x34: return refuseDownload ? new byte[] { 0x7F, 0x34, 0x70 } : new byte[] { 0x74, 0x20, 0x00, 0x06 };
                default: return new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            }
        }

        private static string Parameter(string id, string did, string type, int bits) =>
            $"INSERT OR REPLACE INTO Parameters VALUES ('{id}', '{{\"Id\":\"{id}\",\"DID\":\"{did}\",\"DataType\":\"{type}\",\"BitLength\":{bits},\"ScalarMultiplier\":1,\"Max\":255,\"NameMnemonic\":\"{did}\"}}', 0, 0, NULL);";

        /// <summary>As the program joins the family: CommFactory's comm service on the adapter, SystemFactory's system service.</summary>
        private CYLADORSystemService Open()
        {
            // The FnP jobs run on an FnP of two of the module's own parameters, which the adapter stand-in answers (value 7): TRNM_P
            // (DID 0101), which a restricted build locks, and IDLE_T (DID 0102); the dataplate is the shipped one.
            new MetadataService(dir, "CYLADOR", "CYLADOR").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "CYLADOR_Metadata.db")))
            {
                db.Open();
                new SQLiteCommand(Parameter("TRNM_P", "0101", "UNSIGNED", 8) + Parameter("IDLE_T", "0102", "UNSIGNED", 8) +
                    "INSERT OR REPLACE INTO Features VALUES ('FNP', '{\"Id\":\"FNP\",\"Parameters\":[\"TRNM_P\",\"IDLE_T\"],\"Elements\":[{\"DID\":\"TRNM_P\",\"Adjustable\":true},{\"DID\":\"IDLE_T\",\"Adjustable\":true}]}')", db).ExecuteNonQuery();
            }
            RP1210ExplorerWrapper.Instance.Ecu = Answer;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new CYLADORCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var system = new CYLADORSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        [Fact]
        public void OpenedModuleIsInExtendedSessionAndServesDataplateAndFaults()
        {
            var system = Open();
            Assert.Contains(requests, r => r[0] == 0x10 && r[1] == 0x03);
            comm.Read("PCM_BUILD_VERSION", false);
            Assert.Equal(build, comm.Read("PCM_BUILD_VERSION", true)?.Value);   // a field named apart from its DID (F1B0), read again from the response kept
            Assert.Equal("MP12345", ((DataplateService)system.GetFeatureService("DATAPLATE")).ReadDataplate().Single().DisplayValue);
            Assert.Equal("P1A2B", ((DTCService)system.GetFeatureService("FAULTS")).ReadDTCs().Single().Id);
            Assert.IsType<DMLService>(system.GetFeatureService("DML"));
            Assert.IsType<AuditTrailService>(system.GetFeatureService("AUDITTRAIL"));
            Assert.Throws<ArgumentException>(() => system.GetFeatureService("WORKORDER"));
        }

        [Fact]
        public void FaultSpnAndFmiAreTakenFromTheThreeDtcBytes()
        {
            Open();
            var dtc = comm.ReadDTCs(0xFF).Single();
            // SPN 0x2B1A (its low byte first) | (0x20 << 11) and FMI 3 from the third byte.
            Assert.Equal((0x12B1Au, (byte)3), (dtc.SPN, dtc.FMI));
        }

        [Fact]
        public void AFaultsCountAndLampAreAskedForByItsThreeDtcBytes()
        {
            var system = Open();
            ((DTCService)system.GetFeatureService("FAULTS")).ReadDTCs();
            // The fault's DTC is 1A 2B 23, though its Code holds 1A 2B only.
            Assert.Equal(new byte[] { 0x19, 0x06, 0x1A, 0x2B, 0x23, 0xFF }, requests.Last(r => r[0] == 0x19 && r[1] == 0x06));
        }

        [Fact]
        public void AFaultsSnapshotIsTheFirstRecord()
        {
            var system = Open();
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x19 && r[1] == 0x04 ? new byte[] { 0x59, 0x04, 0x1A, 0x2B, 0x23, 0x09, 0x01, 0x00 } : Answer(id, r);
            // The fault view shows the first occurrence only from record 1.
            Assert.Equal(1, ((DTCService)system.GetFeatureService("FAULTS")).ReadDTCs().Single().DataRecords.Single().RecordId);
        }

        [Theory]
        [InlineData("00A", false)]
        [InlineData("00B", true)]
        public void RestrictedBuildLocksItsPresetParameters(string version, bool presetAdjustable)
        {
            build = version;
            var fnp = (FnPService)Open().GetFeatureService("FNP");
            var elements = fnp.BuildTree().Cast<EltaNia.Models.Feature.FnPElement>().ToList();
            Assert.Equal(new[] { presetAdjustable, true }, elements.Select(e => e.Adjustable));
            Assert.Equal("7", elements[1].Parameter.DisplayValue);
        }

        [Fact]
        public void DtsfContainerServesEachTestByItsServiceName()
        {
            var container = (IDTSFContainerService)Open().GetFeatureService("DIAGNOSTICSTESTS");
            // The tests the shipped metadata lists; no job test runs them, so their routing is checked here.
            var names = container.GetAvailableDTSFs().Select(d => d.Id).ToList();
            Assert.Equal(new[] { "RetrieveControllerParamatersSettingError", "SetControllerInformationService", "SetFDBAIParametersService", "WriteSetParameters" }, names);
            Assert.Equal(new[] { "DtsfGridFeature", "DtsfGridService", "ExtendedDtsfService", "BasicDtsfService" }, names.Select(n => container.GetService(n).GetType().Name));
        }

        [Fact]
        public void FlashIsPreparedAndTheHexBlocksAreDownloadedInChunks()
        {
            Open();
            var flash = new MPCMECUFlashService(new ECUFlashServiceContext(new Vehicle(controller), comm, dir, null), UnitGroup.UnitGroupMetric);
            Assert.Equal(5, flash.PrepareForFlashing(new ECUFlashConnectionConfig()).FlashingSteps.Count);
            File.WriteAllText(Path.Combine(dir, "app.hex"), ":0600000001020304050610\n:00000001FF\n");
            var reader = new FlashFileReaderProvider().GetIntelHexFileReader();
            Assert.True(reader.LoadFile(Path.Combine(dir, "app.hex")));
            var data = new CYLADORDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            var reports = new List<ITransferSegmentsResultDataOM>();
            Assert.True(data.TransferSegments(reader, 500, reports.Add).Result);
            Assert.Equal(new byte[] { 0x34, 0x36, 0x36, 0x37 }, requests.Select(r => r[0]).Where(b => b >= 0x34 && b <= 0x37));
            Assert.Equal(6, reports.Last().TransfferedSoFar);
            refuseDownload = true;
            Assert.False(data.TransferSegments(reader, 500, reports.Add).Result);
            Assert.Equal(TransferSegmentsSteps.transferDataBlockRequestFailed, reports.Last().Step);
        }

        [Fact]
        public void SecureLogonEndsFinishedAndCheckIsNotFinishedBeforeARefusedReset()
        {
            Open();
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x11 ? new byte[] { 0x7F, 0x11, 0x22 } : Answer(id, r);
            var flash = new MPCMECUFlashService(new ECUFlashServiceContext(new Vehicle(controller), comm, dir, null), UnitGroup.UnitGroupMetric);
            var steps = flash.PrepareForFlashing(new ECUFlashConnectionConfig()).FlashingSteps;
            var events = new List<IFlashingProgressEventArgs>();
            flash.ProgressChanged += (s, e) => events.Add(e);
            File.WriteAllText(Path.Combine(dir, "app.hex"), ":0600000001020304050610\n:00000001FF\n");
            flash.Reflash(Path.Combine(dir, "app.hex")).Wait();
            Assert.Equal(FlashingStateStatus.Finished, events.Last(e => e.StateDescription == steps[1].Description).StepStatus);
            Assert.Equal(FlashingStateStatus.Failed, events.First(e => e.StateDescription == steps[3].Description && e.StepStatus != FlashingStateStatus.InProgress).StepStatus);
        }

        /// <summary>Each reflash step the module refuses routes the run to the finish step with that step's code, the step reported failed.</summary>
        [Theory]
        [InlineData("1003", 1, FlashServiceErrorCodes.ENTER_EXTENDED_SESSION_ERROR)]
        [InlineData("31010203", 1, FlashServiceErrorCodes.CHECK_PROGRAMMING_PRECONDITION_ERROR)]
        [InlineData("27", 1, FlashServiceErrorCodes.GET_SEED_ERROR)]
        [InlineData("36", 2, FlashServiceErrorCodes.TransferDataError)]
        [InlineData("37", 2, FlashServiceErrorCodes.TransferDataError)]
        [InlineData("31010202", 3, FlashServiceErrorCodes.DataIntegrityCheckFailure)]
        [InlineData("3101FF01", 3, FlashServiceErrorCodes.ProgrammingDependenciesCheckFailure)]
        public void ARefusedReflashStepEndsInTheFinishStepWithItsCode(string refusedRequest, int failedStep, FlashServiceErrorCodes code)
        {
            Open();
            refused = refusedRequest;
            Assert.Equal((code, failedStep.ToString()), Reflash());
        }

        /// <summary>A reflash started when the link is down fails its first step with the connection error.</summary>
        [Fact]
        public void AReflashWithTheLinkClosedFailsItsFirstStep()
        {
            Open();
            comm.CloseConnection();
            Assert.Equal((FlashServiceErrorCodes.ECU_FLASH_CONNECTION_ERROR, "0"), Reflash());
        }

        private class OtherActionData : DiagnosticFrameworkStateMachine.IActionData { }

        /// <summary>A good finish whose input data is of another type (taken as NoError) passes on NoError.</summary>
        [Fact]
        public void AGoodFinishOnInputOfAnotherTypePassesOnNoError()
        {
            Open();
            KeyCycleService.Instance.Initialize(new CommsGatewayRegistry());   // as the connection service does at start
            var finish = new ECUFlashFinishState(comm, new CYLADORDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric), ProgressType.SingleTime, "finish");
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("ok\nok\nok\n"));   // the technician confirms the key cycle
            try { Assert.Equal(FlashServiceErrorCodes.NoError, ((ECUFlashStateActionData)finish.ExecuteAction(new OtherActionData()).Result).Status); }
            finally { Console.SetIn(oldIn); }
        }

        /// <summary>Runs the reflash of a small hex file; returns Reflash's status and the numbers of the steps reported failed.</summary>
        private (FlashServiceErrorCodes, string) Reflash()
        {
            var flash = new MPCMECUFlashService(new ECUFlashServiceContext(new Vehicle(controller), comm, dir, null), UnitGroup.UnitGroupMetric);
            var steps = flash.PrepareForFlashing(new ECUFlashConnectionConfig()).FlashingSteps;
            var failed = new List<string>();
            flash.ProgressChanged += (s, e) => { if (e.StepStatus == FlashingStateStatus.Failed) lock (failed) failed.Add(e.StateDescription); };
            File.WriteAllText(Path.Combine(dir, "app.hex"), ":0600000001020304050610\n:00000001FF\n");
            var status = ((ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "app.hex")).Result).Status;
            lock (failed) return (status, string.Join(",", failed.Select(f => steps.FindIndex(step => step.Description == f))));
        }

        /// <summary>
        /// An FnP write the module refuses fails with both parameters listed; a refusal as out of range (0x31) stops the write
        /// there, so the second parameter is not sent.
        /// </summary>
        [Theory]
        [InlineData(0x22, 2)]
        [InlineData(0x31, 1)]
        public void RefusedFnPWriteFailsWithEachParameterListed(byte nrc, int writesSent)
        {
            build = "00B";
            var fnp = (FnPService)Open().GetFeatureService("FNP");
            foreach (var element in fnp.BuildTree().Cast<EltaNia.Models.Feature.FnPElement>()) element.ECMValue = "9";
            (refused, refusalCode) = ("2E", nrc);
            var result = fnp.WriteAdjustments(false).Result;
            Assert.Equal((WriteAdjustmentStatus.Failure, 2), (result.Status, result.FailedParameters.Count));
            Assert.Equal(writesSent, requests.Count(r => r[0] == 0x2E));
        }

        /// <summary>A fault read the module refuses comes back as a failed read (null), not as a unit with no faults.</summary>
        [Fact]
        public void RefusedFaultReadIsAFailedRead()
        {
            var system = Open();
            refused = "1902";
            Assert.Null(((DTCService)system.GetFeatureService("FAULTS")).ReadDTCs());
        }

        /// <summary>A dataplate field the module refuses to read is listed as failed.</summary>
        [Fact]
        public void RefusedDataplateReadIsListedAsFailed()
        {
            var system = Open();
            refused = "22F18C";
            Assert.Equal(Status.Failed, ((DataplateService)system.GetFeatureService("DATAPLATE")).ReadDataplate().Single().ReadStatus.Status);
        }

        /// <summary>A module that refuses the extended session on connect is not asked for security access; the connection stands.</summary>
        [Fact]
        public void RefusedSessionOnConnectAsksNoSecurityAccess()
        {
            refused = "1003";
            Open();
            Assert.DoesNotContain(requests, r => r[0] == 0x27);
        }

        private sealed class Vehicle : IVehicleSystem
        {
            public Vehicle(Controller controller) { Controller = controller; }
            public string Id => "CYLADOR1";
            public string Title => Id;
            public string Description => Id;
            public string ProductType => Id;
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
