using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EltaNia.Models.Workorder;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services;
using EltaNia.Services.Comms;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using Newtonsoft.Json;
using Xunit;

namespace EltaNia.Tests
{
    /// <summary>Tests that use what is process-wide: the adapter stand-in's unit, and the user's application-data folder that a capture sets.</summary>
    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }

    /// <summary>What the user's job gets when the unit refuses, does not answer, or a rule or the metadata says no.</summary>
    public class ErrorPathTests
    {
        [Fact]
        public void DataplateListsAnUnansweredParameterAsFailedAndLeavesOutOneWithoutMetadata()
        {
            using (var sim = new SimSystem(SimSystem.Feature("DATAPLATE", "{\"Id\":\"DATAPLATE\",\"Parameters\":[\"ECMSN\",\"TRIM\",\"NO_METADATA\"]}"),
                SimSystem.Parameter("TRIM", "UINT8")))
            {
                var plate = new DataplateService(sim.Data, sim.Metadata).ReadDataplate();
                Assert.Equal(new[] { "ECMSN", "TRIM" }, plate.Select(p => p.ID));
                Assert.Equal(Status.Failed, plate.Last().ReadStatus.Status);
            }
        }

        // A fault whose code the metadata does not list is shown as unknown, with the SPN/FMI and count the unit sends.
        [Fact]
        public void FaultOfACodeTheMetadataLacksIsListedAsUnknown()
        {
            using (var sim = new SimSystem(SimSystem.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")))
            {
                var fault = new DTCService(sim.Data, sim.Metadata).ReadDTCs().Single();
                Assert.Equal(("@LIT_M_UNKNOWN_DTC@", "@LIT_M_UNKNOWN_DTC@", "110", "0", "3"), (fault.Id, fault.Description, fault.SPN, fault.FMI, fault.Count));
            }
        }

        // An FnP entry past the parameter's maximum is refused with the limit tooltip and is not written.
        [Fact]
        public void FnPEntryPastTheMaximumIsRefusedAndNotWritten()
        {
            using (var sim = new SimSystem())
            {
                var fnp = new FnPService(sim.Data, sim.Metadata);
                var speed = (FnPElement)fnp.BuildTree().Single();
                speed.ECMValue = "300";
                fnp.WriteAdjustments(false).Wait();
                Assert.Contains("255", speed.ToolTip);
                Assert.Equal("90", sim.Comm.Read("MAX_SPEED").Value.ToString());
            }
        }

        // The limit rules a parameter's metadata names: the tightest low and the tightest high bound refuse a value outside
        // them, the high one here set by another parameter's value (the coolant, 90 on the sim) below a fixed 100.
        [Theory]
        [InlineData("5", "SPEED_MIN", "10")]
        [InlineData("95", "SPEED_BY_COOLANT", "90")]
        public void LimitRulesRefuseAValueOutsideTheTightestBounds(string value, string rule, string limit)
        {
            string limitRule(string id, string type, string operandType, string operand) => JsonConvert.SerializeObject(new { Id = id, Type = "LimitRule", Rule = JsonConvert.SerializeObject(new
                { Id = id, LimitType = type, OperandType = operandType, Operand = operand }) });
            using (var sim = new SimSystem(SimSystem.Parameter("MAX_SPEED", "UINT8", ",\"Rules\":[\"SPEED_MIN\",\"SPEED_MAX\",\"SPEED_BY_COOLANT\"]"),
                SimSystem.Sql("INSERT INTO Rules (ID, Metadata) VALUES ('SPEED_MIN', @p0), ('SPEED_MAX', @p1), ('SPEED_BY_COOLANT', @p2)",
                    limitRule("SPEED_MIN", "Low", "Constant", "10"), limitRule("SPEED_MAX", "High", "Constant", "100"), limitRule("SPEED_BY_COOLANT", "High", "Parameter", "COOLANT_TEMP"))))
            {
                var data = new SimDataService(sim.Comm, sim.Metadata, new ZenvivanSystemMetadataService(sim.Dir, sim.Metadata));
                var result = data.ValidateParameterLimitRules("MAX_SPEED", value);
                Assert.Equal((true, rule, limit), (result.IsBlocking, result.BlockingRuleID, result.LimitingValue));
            }
        }
    }

    /// <summary>The same jobs on a unit behind the adapter stand-in, over the UDS comm service the program creates for it.</summary>
    [Collection("adapter")]
    public class RefusingUnitTests : IDisposable
    {
        public void Dispose() => RP1210ExplorerWrapper.Instance.Ecu = null;

        // The shipped MAX_SPEED with a DID: a unit behind the adapter is read and written through one, and the shipped row has none.
        private static readonly Action<System.Data.SQLite.SQLiteConnection> SpeedWithItsDid = SimSystem.Parameter("MAX_SPEED", "UNSIGNED",
            ",\"DID\":\"0101\",\"BitLength\":8,\"Min\":0,\"Max\":255,\"ScalarMultiplier\":1,\"IncludeInTemplate\":true");

        // The unit answers sessions, tester present and reads (0x5A); a write or a routine gets the reply given at the time.
        private static ZenvivanUDSCommsService Connect(SimSystem sim, Func<byte[]> writeOrRoutineReply)
        {
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 0x01, 0xF4 }
                : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 0x5A } : r[0] == 0x2E || r[0] == 0x31 ? writeOrRoutineReply() : new byte[] { 0x7F, r[0], 0x11 };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new ZenvivanUDSCommsService(sim.Dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E",
                SystemCategory = "ZENVAZA", SystemId = "ZENVAZA", SystemType = "ZENVAZA" };   // the metadata the sim system made
            Assert.True(comm.OpenConnection(controller, false).Result.IsSuccess);
            return comm;
        }

        // The unit refuses the FnP write (7F 2E 22): the whole write failed, the parameter is listed with the value the
        // technician entered, and no key cycle is asked for.
        [Fact]
        public void FnPWriteTheUnitRefusesFailsWithTheParameterListedAndNoKeyCycle()
        {
            using (var sim = new SimSystem(SpeedWithItsDid))
            {
                var comm = Connect(sim, () => new byte[] { 0x7F, 0x2E, 0x22 });
                var statuses = new List<ECUConnectionStatus>();
                comm.CommServiceConnectionStatusChanged += (s, e) => statuses.Add(e);
                var fnp = new FnPService(new SimDataService(comm, sim.Metadata), sim.Metadata);
                ((FnPElement)fnp.BuildTree().Single()).ECMValue = "80";
                var result = fnp.WriteAdjustments(false).Result;
                Assert.Equal((WriteAdjustmentStatus.AllFailed, "80"), (result.Status, result.FailedParameters["MAX_SPEED"]));
                Assert.DoesNotContain(ECUConnectionStatus.Suspended, statuses);
            }
        }

        // Send a template to the unit: a value the unit refuses (7F 2E 22) is listed for the failed-transfer dialog under its
        // FnP name, with the template's value.
        [Fact]
        public void TemplateValueTheUnitRefusesIsListedAfterTheTransfer()
        {
            using (var sim = new SimSystem(SpeedWithItsDid))
            {
                sim.Comm.Write("MAX_SPEED", new Common.Models.ParameterValue((byte[])null) { Id = "MAX_SPEED", Type = ValueDataType.UINT8, Value = "70" });   // the unit holds 90
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = WorkorderTests.NewImage(sim, orders, out var order);
                image.IFileName = image.IName;
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments { ImageVersion = "1.0.0", SystemTag = "Simulator", ToolInstance = "01" }, CancellationToken.None, out _));
                var template = orders.BuildNewTemplateProperties(image);
                template.TName = "Template_" + Guid.NewGuid().ToString("N");
                Assert.True(orders.CreateTemplate(template, image, "1"));

                var unit = new WorkorderService(new SimDataService(Connect(sim, () => new byte[] { 0x7F, 0x2E, 0x22 }), sim.Metadata), sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                Assert.Equal(ErrorCodes.SUCCESS, unit.TransferTemplateToSCM(template, out var failed));
                Assert.Equal(("MAX_SPEED", "70"), (failed.Single().Name, failed.Single().WriteValue));
            }
        }

        // A diagnostic test (a footer start/stop button and a status log) and its routine, start and stop alike.
        private const string FanTest = "{\"Id\":\"FAN_TEST\",\"Mnemonic\":\"FAN_TEST\",\"OperationParameterId\":\"0201\",\"SectionInfo\":[{\"Type\":\"Status\"},"
            + "{\"Type\":\"DTSFOperation\",\"StatusInfo\":[{\"Key\":34,\"Mnemonic\":\"DT_STATUS_KEY_ON\"}]},"
            + "{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Action\":\"DT_INPUT_BTNSTART\"}]}]}";
        private const string FanRoutine = "{\"Id\":\"RID_0201\",\"InputArgs\":[{\"Id\":\"SID\",\"BytePosition\":0,\"BitLength\":8,\"CodedValue\":49,\"Type\":\"CodedValue\"},"
            + "{\"Id\":\"START\",\"BytePosition\":1,\"BitLength\":8,\"CodedValue\":1,\"Type\":\"CodedValue\"},{\"Id\":\"RID\",\"BytePosition\":2,\"BitLength\":16,\"CodedValue\":513,\"Type\":\"CodedValue\"}]}";

        // A diagnostic test's start that the unit refuses (7F 31 22) shows the status the test's metadata maps the code
        // to; a start with no answer shows the unknown status. Neither leaves the test running.
        [Theory]
        [InlineData(new byte[] { 0x7F, 0x31, 0x22 }, "DT_STATUS_KEY_ON")]
        [InlineData(new byte[0], "DT_STATUS_UNKNOWN")]
        public void DiagnosticTestStartThatFailsShowsItsStatusAndDoesNotRun(byte[] reply, string status)
        {
            using (var sim = new SimSystem(SimSystem.Feature("FAN_TEST", FanTest), SimSystem.Sql("INSERT INTO Routines (ID, Metadata) VALUES ('RID_0201', @p0)", FanRoutine)))
            {
                var fan = new DTSFService("FAN_TEST", new SimDataService(Connect(sim, () => reply), sim.Metadata), sim.Metadata);
                var feature = fan.ReadInitialState();
                var result = fan.PerformAction(feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single());
                Assert.Equal((false, false), (result.Success, fan.IsTestRunning));
                Assert.Equal(status, feature.Sections.OfType<DTSFStatusSection>().Single().Status.Trim());
            }
        }

        // A stop that the unit refuses leaves the test running (the button stays a stop) and shows the status the code maps to.
        [Fact]
        public void DiagnosticTestStopThatTheUnitRefusesLeavesItRunning()
        {
            using (var sim = new SimSystem(SimSystem.Feature("FAN_TEST", FanTest), SimSystem.Sql("INSERT INTO Routines (ID, Metadata) VALUES ('RID_0201', @p0)", FanRoutine)))
            {
                var reply = new byte[] { 0x71, 0x01, 0x02, 0x01 };
                var fan = new DTSFService("FAN_TEST", new SimDataService(Connect(sim, () => reply), sim.Metadata), sim.Metadata);
                var feature = fan.ReadInitialState();
                var button = feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single();
                Assert.True(fan.PerformAction(button).Success);
                reply = new byte[] { 0x7F, 0x31, 0x22 };
                Assert.False(fan.PerformAction(button).Success);
                Assert.True(fan.IsTestRunning);
                Assert.EndsWith("DT_STATUS_KEY_ON", feature.Sections.OfType<DTSFStatusSection>().Single().Status.Trim());
            }
        }
    }
}
