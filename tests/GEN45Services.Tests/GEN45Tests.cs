using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using CommServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using GEN45Services.Services;
using GEN45Services.Services.Comms;
using GEN45Services.Services.ECUFlashing.ECUFlashServices;
using GEN45Services.Services.Features;
using Xunit;

namespace GEN45Services.Tests
{
    /// <summary>A GEN4.5 controller on the adapter stand-in: a small UDS ECU that answers sessions, security, DID reads and writes and DTC reads.</summary>
    [Collection("adapter")]
    public class GEN45Tests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gen45" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> requests = new List<byte[]>();
        private readonly Controller controller = new Controller
        {
            RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN",
            PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "GEN45", SystemId = "GEN45", SystemType = "GEN45",
        };
        private byte[] did = { 0x62, 0xF1, 0x90, 7, 9 };
        private byte lampStatus;
        private GEN45CommService comm;

        public GEN45Tests()
        {
            if (!MsgLogger.Instance.IsInitialized) MsgLogger.Instance.Initialize(new StreamWriter(Path.Combine(Path.GetTempPath(), "gen45.log")) { AutoFlush = true }, Applications.Core.LogLevel.Warning);
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            {
                requests.Add(r);
                switch (r[0])
                {
                    case 0x3E: return new byte[] { 0x7E, r[1] };
                    case 0x10: return new byte[] { 0x50, r[1], 0, 0x32, 0x01, 0xF4 };
                    case 0x27: return new byte[] { 0x67, r[1], 0, 0, 0, 0 };
                    case 0x31: return new byte[] { 0x71, r[1], r[2], r[3] };
                    case 0x22: return did;
                    case 0x2E: return did[0] == 0x7F ? did : new byte[] { 0x6E, r[1], r[2] };
                    case 0x19 when r[1] == 0x04: return new byte[] { 0x59, 0x04, 0x12, 0x34, 0x05, 0x09, 0x02, 0x01, 0x00, 0x02, 0x07, 0x00, 0x02, 0x08 };
                    case 0x19: return r[1] == 0x06 ? new byte[] { 0x59, 0x06, 0x12, 0x34, 0x05, 0x09, 0x03, 0, 0, 0, 0x04, 0, lampStatus } : new byte[] { 0x59, 0x02, 0xFF, 0x12, 0x34, 0x05, 0x09, 0xAA };
                    default: return new byte[] { 0x7F, r[0], 0x11 };
                }
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new GEN45CommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(controller, false).Result.IsSuccess);
        }

        public void Dispose()
        {
            comm.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        /// <summary>As SystemFactory joins the family for "Tesla GEN4.5".</summary>
        private GEN45SystemService Open()
        {
            var system = new GEN45SystemService(comm, dir, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        [Fact]
        public void OpeningEntersTheExtendedSessionAndEachDashboardIdGetsItsService()
        {
            // The diagnostic tests and special features the shipped metadata lists; GEN4.5 has no audit trail.
            var system = Open();
            Assert.Contains(requests, r => r[0] == 0x10);
            Assert.Contains(requests, r => r[0] == 0x27);
            Assert.Equal(new[] { "DT_Installation_Angle_Calibration", "DT_eAxle_Shift_Actuator_Test", "SF_Transmission_Adaptive_Shift_Learning_Reset" },
                new[] { "DIAGNOSTICSTESTS", "SPECIALFEATURES" }.SelectMany(f => ((GEN45DTSFContainerService)system.GetFeatureService(f)).GetAvailableDTSFs().Select(d => d.Id)));
            Assert.Throws<ArgumentException>(() => system.GetFeatureService("AUDITTRAIL"));
        }

        [Fact]
        public void FieldsOfOneDidShareOneResponseAndAWriteChangesOnlyItsField()
        {
            Assert.Equal(7.0, comm.Read("F190_A", false).Value);
            Assert.Equal(9.0, comm.Read("F190_B", true).Value);
            Assert.Single(requests, r => r[0] == 0x22);

            Assert.Empty(comm.Write(new Dictionary<string, ParameterValue> { { "F190_B", new ParameterValue("F190_B", ValueDataType.ULong, 66.0, null) } }));
            did = new byte[] { 0x7F, 0x2E, 0x22 };
            Assert.Equal(new[] { "F190_A" }, comm.Write(new Dictionary<string, ParameterValue> { { "F190_A", new ParameterValue("F190_A", ValueDataType.ULong, 1.0, null) } }));
            Assert.Equal(new byte[] { 0x2E, 0xF1, 0x90, 7, 0x42 }, requests.First(r => r[0] == 0x2E));
        }

        [Fact]
        public void AParameterNamedApartFromItsDidIsReadFromThatDid()
        {
            // As the installation-angle calibration reads its standstill state.
            Assert.Equal(7.0, comm.Read("PCMActiveSpeedState", false)?.Value);
            Assert.Equal(new byte[] { 0x22, 0xF1, 0x90 }, requests.Last(r => r[0] == 0x22));
        }

        [Fact]
        public void AParameterNamedApartFromItsDidIsWrittenToThatDid()
        {
            // An FnP save of such a parameter goes out under its DID.
            Assert.Empty(comm.Write(new Dictionary<string, ParameterValue> { { "PCMActiveSpeedState", new ParameterValue("PCMActiveSpeedState", ValueDataType.ULong, 5.0, null) } }));
            Assert.Equal(new byte[] { 0x2E, 0xF1, 0x90, 5 }, requests.First(r => r[0] == 0x2E));
        }

        [Fact]
        public void DtcsGetTheirSpnFmiCodeAndTheCountOfTheirExtendedRecord()
        {
            var dtc = comm.ReadDTCs(0xFF).Single();
            Assert.Equal((0x341200u, (byte)5, 0x1A0972L, 9), (dtc.SPN, dtc.FMI, dtc.Code, dtc.Status));
            var element = new DTCElement();
            ((GEN45DTCService)Open().GetFeatureService("GEN45DTC")).UpdateDTCExtendedDataRecordByDTCNumber(element, dtc);
            Assert.Equal("3", element.Count);
            Assert.Equal(new byte[] { 0x19, 0x06, 0x12, 0x34, 0x05, 0xFF }, requests.Last(r => r[0] == 0x19));
        }

        [Fact]
        public void AFaultWhoseWarningLampIsLitShowsTheLampsColour()
        {
            lampStatus = 0x04;   // the amber lamp, the one the unit supports, is lit
            var element = new DTCElement();
            ((GEN45DTCService)Open().GetFeatureService("GEN45DTC")).UpdateDTCExtendedDataRecordByDTCNumber(element, comm.ReadDTCs(0xFF).Single());
            Assert.Equal("Amber", element.LampColor);
        }

        [Fact]
        public void EachSnapshotRecordOfAFaultKeepsItsOwnFreezeFrameValues()
        {
            var records = comm.ReadFreezeFrameData(comm.ReadDTCs(0xFF).Single());
            Assert.Equal(new[] { 7.0, 8.0 }, records.Values.Select(r => Convert.ToDouble(r[0].Value)));
            Assert.Equal(new[] { 1, 2 }, records.Keys);
        }

        [Fact]
        public void DTSFContainerServesTheShiftTestWithItsResultGridHidden()
        {
            var container = (GEN45DTSFContainerService)Open().GetFeatureService("GEN45DTSF");
            var section = (DTSFInputSection)container.GetService("DT_eAxle_Shift_Actuator_Test").ReadInitialState().Sections.Single(s => s.Type == DTSFFeatureSectionType.InputSection_DataGrid);
            Assert.False(section.IsVisible);
            var grid = (DTSFGRidInput)section.Inputs.Single();
            Assert.Equal(("BIT0", "Id"), (grid.Items.Single().Id, grid.Columns.Single().BindingPropertyName));
        }

        [Theory]
        [InlineData(false, "Alignment Reset")]
        [InlineData(true, "Failed to Reset")]   // the unit refuses the routine
        public void InstallationAngleResetRunsTheOdsRoutineWithDidOne(bool refused, string status)
        {
            var ecu = RP1210ExplorerWrapper.Instance.Ecu;
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => { var reply = ecu(id, r); return refused && r[0] == 0x31 ? new byte[] { 0x7F, 0x31, 0x22 } : reply; };
            var feature = ((GEN45DTSFContainerService)Open().GetFeatureService("GEN45DTSF")).GetService("DT_Installation_Angle_Calibration").ReadInitialState();
            var ods = ((DTSFArrayInput)feature.Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements.Single();
            ods.PerformActionCommand.Execute(ods);
            Assert.Equal(new byte[] { 0x31, 0x01, 0x10, 0xDA, 0x00, 0x01 }, requests.Last());
            Assert.StartsWith(status, feature.Sections.OfType<DTSFStatusSection>().Single().Status);
        }

        [Fact]
        public void AFaultOrSnapshotReadTheUnitRefusesGivesNothing()
        {
            var dtc = comm.ReadDTCs(0xFF).Single();
            var ecu = RP1210ExplorerWrapper.Instance.Ecu;
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x19 ? new byte[] { 0x7F, 0x19, 0x31 } : ecu(id, r);
            Assert.Null(((DTCService)Open().GetFeatureService("FAULTS")).ReadDTCs());
            Assert.Null(comm.ReadFreezeFrameData(dtc));
        }

        [Fact]
        public void AFieldWrittenBeforeItsDidIsReadIsListedFailedAndNothingIsSent()
        {
            // The write keeps the DID's other fields from its last reply: with none there is nothing to write into.
            Assert.Equal(new[] { "F190_A" }, comm.Write(new Dictionary<string, ParameterValue> { { "F190_A", new ParameterValue("F190_A", ValueDataType.ULong, 1.0, null) } }));
            Assert.DoesNotContain(requests, r => r[0] == 0x2E);
        }

        [Fact]
        public void ShiftActuatorTestPollsItsResultIntoTheGrid()
        {
            // The poll runs while the test is marked running (it is marked before the poll thread starts).
            var ecu = RP1210ExplorerWrapper.Instance.Ecu;
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x31 ? new byte[] { 0x71, r[1], r[2], r[3], 1, 5 } : ecu(id, r);
            var test = ((GEN45DTSFContainerService)Open().GetFeatureService("GEN45DTSF")).GetService("DT_eAxle_Shift_Actuator_Test");
            var grid = (DTSFInputSection)test.ReadInitialState().Sections.Single(s => s.Type == DTSFFeatureSectionType.InputSection_DataGrid);
            Assert.True(test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
            System.Threading.SpinWait.SpinUntil(() => grid.IsVisible, 10000);
            Assert.Equal("5", ((DTSFGRidInput)grid.Inputs.Single()).Items.Single().Value);
        }

        [Fact]
        public void AShiftActuatorTestWhoseEntryTheUnitRefusesDoesNotStartPolling()
        {
            var ecu = RP1210ExplorerWrapper.Instance.Ecu;
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => { var reply = ecu(id, r); return r[0] == 0x31 ? new byte[] { 0x7F, 0x31, 0x22 } : reply; };
            var test = ((GEN45DTSFContainerService)Open().GetFeatureService("GEN45DTSF")).GetService("DT_eAxle_Shift_Actuator_Test");
            test.ReadInitialState();
            Assert.False(test.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
            Assert.Single(requests, r => r[0] == 0x31);   // the entry only: no result poll
        }

        [Fact]
        public void FlashOfAFileThatCannotBeReadFailsAndReportsCompletion()
        {
            var system = Open();
            var flash = new GEN45ECUFlashService(new ECUFlashServiceContext(new Vehicle(controller, system), comm, dir, null), UnitGroup.UnitGroupMetric);
            bool completed = false;
            flash.OnReflashCompleted += (s, c) => completed = true;
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig()).Result.Success);
            var result = (ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "missing.hex")).Result;
            Assert.Equal(FlashServiceErrorCodes.FAILED_READING_FLASH_FILE, result.Status);
            Assert.True(completed);
        }

        /// <summary>
        /// The adapter lost during the key cycle (the unit is not resumed) or right after it (the reconnect fails): the finish
        /// step reports Failed with its code, and Reflash returns that code to the screen.
        /// </summary>
        [Theory]
        [InlineData(ECUConnectionStatus.BroadcastMode, FlashServiceErrorCodes.FlashKeyCyleFailed)]
        [InlineData(ECUConnectionStatus.ResumeSuccess, FlashServiceErrorCodes.FlashConnectionInitFailed)]
        public void AnAdapterLostAroundTheKeyCycleFailsTheFinishStepWithItsCode(ECUConnectionStatus lostAt, FlashServiceErrorCodes code)
        {
            var flash = new GEN45ECUFlashService(new ECUFlashServiceContext(new Vehicle(controller, Open()), comm, dir, null), UnitGroup.UnitGroupMetric);
            var failures = new List<IFlashingProgressEventArgs>();
            flash.ProgressChanged += (s, e) => { if (e.StepStatus == FlashingStateStatus.Failed) failures.Add(e); };
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig()).Result.Success);
            KeyCycleService.Instance.Initialize(new CommsGatewayRegistry());   // as the connection service does at start
            comm.CommServiceConnectionStatusChanged += (s, status) => { if (status == lostAt) RP1210ExplorerWrapper.Instance.Teardown(); };
            File.WriteAllText(Path.Combine(dir, "app.hex"), ":020000040000FA\n:080000000102030405060708D4\n:00000001FF\n");
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("ok\nok\nok\n"));   // the technician confirms the key cycle
            try
            {
                var result = (ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "app.hex")).Result;
                Assert.Equal(code, result.Status);
                Assert.Equal(code, failures.Single().Data.Error);
            }
            finally
            {
                Console.SetIn(oldIn);
                RP1210ExplorerWrapper.Instance.Initialize(null);   // the adapter back for the next test
            }
        }

        private class Vehicle : IVehicleSystem
        {
            public Vehicle(Controller controller, ISystemService system) { Controller = controller; SystemService = system; }
            public string Id => "GEN45";
            public string Title => "GEN45";
            public string Description => "";
            public string ProductType => "";
            public Controller Controller { get; }
            public ISystemService SystemService { get; }
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => MemberwiseClone();
        }
    }

    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }
}
