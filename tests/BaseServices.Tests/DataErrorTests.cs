using System.Collections.Generic;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using Newtonsoft.Json;
using System.Data.SQLite;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>
    /// The data service when the unit does not answer or refuses: reads left unanswered, negative
    /// responses, refused writes, edits outside the limits and computed values without an input.
    /// </summary>
    public class DataErrorTests
    {
        /// <summary>A unit that gives no value for the ids in Refused and answers their reads and writes with a negative response (7F xx 31).</summary>
        private sealed class RefusingComm : DataTests.SimulatedEcuComm
        {
            public readonly HashSet<string> Refused = new HashSet<string>();

            public override List<ParameterValue> Read(List<string> ids) => base.Read(ids.Where(id => !Refused.Contains(id)).ToList());

            public override IParameterReadResult ReadEx(string id, bool useCachedIfAvailable = true) =>
                Refused.Contains(id) ? new ParameterReadResult(id, Status.Failed, 0x31, null) : new ParameterReadResult(id, Status.OK, 0, Read(id));

            public override string Write(string id, ParameterValue value) => Refused.Contains(id) ? "7F 2E 31" : base.Write(id, value);

            public override List<string> Write(Dictionary<string, ParameterValue> values)
            {
                foreach (var pair in values.Where(p => !Refused.Contains(p.Key))) Values[pair.Key] = pair.Value.Value;
                return values.Keys.Where(Refused.Contains).ToList();
            }
        }

        private static ParameterValue Value(string id, object value) => new ParameterValue { Id = id, Type = ValueDataType.UINT16, Value = value };

        [Fact]
        public void AParameterTheUnitLeavesUnansweredIsListedFailedAndShowsNoStaleValue()
        {
            var comm = new RefusingComm();
            comm.Values["MAX_SPEED"] = 42;
            comm.Values["ENGINE_HOURS"] = 2;
            var data = DataTests.Data(comm);
            IParameter hours = data.Read("ENGINE_HOURS", ReadWriteFlags.None);
            comm.Refused.Add("ENGINE_HOURS");
            var failed = new List<string>();

            // The live-data monitor's read: the answered value comes back, the silent one is listed and marked timed out.
            IParameterGroup read = data.Read(new List<string> { "MAX_SPEED", "ENGINE_HOURS" }, ref failed, ReadWriteFlags.None);

            Assert.Equal(new[] { "ENGINE_HOURS" }, failed);
            Assert.Equal(Status.Timeout, hours.ReadStatus.Status);
            Assert.Equal(Status.Failed, data.Read("ENGINE_HOURS", ReadWriteFlags.None).ReadStatus.Status);
        }

        [Fact]
        public void ANegativeResponseToAReadIsListedFailedWithItsCode()
        {
            var comm = new RefusingComm();
            comm.Values["MAX_SPEED"] = 42;
            comm.Refused.Add("ENGINE_HOURS");
            var failed = new List<string>();

            List<IParameterReadResult> results = DataTests.Data(comm).ReadEx(new List<string> { "MAX_SPEED", "ENGINE_HOURS" }, ref failed, ReadWriteFlags.None);

            Assert.Equal(new[] { "ENGINE_HOURS" }, failed);
            Assert.Equal(0x31, results[1].ErrorCode);
        }

        [Fact]
        public void AReadRuleWhoseInputTheUnitDoesNotAnswerBlocksTheRead()
        {
            var comm = new RefusingComm();
            comm.Values["Guarded"] = 7;
            comm.Refused.Add("MAX_SPEED");
            var data = new DataTests.EcuDataService(comm);
            string rule = JsonConvert.SerializeObject(new { Id = "AT_42", Type = "SimpleRule", RuleAccessType = "Read", DependencyParameterId = "MAX_SPEED", Operator = "Equal", OperandType = "FixedValue", Operand = "42" });
            data.MetadataService.SystemMetadata.ExecuteQuery("INSERT INTO Rules (ID, Metadata) VALUES ('AT_42', @m)", new SQLiteParameter("@m", JsonConvert.SerializeObject(new { Id = "AT_42", Type = "SimpleRule", Rule = rule })));

            Assert.Equal(Status.Accessdenied, data.Read("Guarded", ReadWriteFlags.None).ReadStatus.Status);
        }

        [Fact]
        public void AWriteTheUnitRefusesIsReportedAndKeepsTheShownValue()
        {
            var comm = new RefusingComm();
            comm.Values["MAX_SPEED"] = 42;
            comm.Values["ENGINE_HOURS"] = 2;
            var data = DataTests.Data(comm);
            IParameter speed = data.Read("MAX_SPEED", ReadWriteFlags.None);
            IParameter hours = data.Read("ENGINE_HOURS", ReadWriteFlags.None);
            comm.Refused.Add("ENGINE_HOURS");

            // The FnP batch write: only the refused adjustment is listed failed, the other one is shown as written.
            Assert.Equal(new[] { "ENGINE_HOURS" }, data.Write(new Dictionary<string, object> { ["MAX_SPEED"] = Value("MAX_SPEED", 60), ["ENGINE_HOURS"] = Value("ENGINE_HOURS", 1) }, ReadWriteFlags.None));
            Assert.Equal("7F 2E 31", data.Write("ENGINE_HOURS", Value("ENGINE_HOURS", 1), ReadWriteFlags.None));

            Assert.Equal("60", comm.Values["MAX_SPEED"].ToString());
            Assert.Equal(60, speed.RawValue.Value);
            Assert.Equal(2, hours.RawValue.Value);
            // A batch write that fails on the link reports its values as failed, not as written.
            Assert.Equal(new[] { "MAX_SPEED" }, DataTests.Data(new DataTests.SimulatedEcuComm()).Write(new Dictionary<string, object> { ["MAX_SPEED"] = Value("MAX_SPEED", 60) }, ReadWriteFlags.None));
        }

        [Theory]
        [InlineData("MAX_SPEED", "300", BlockingRuleType.MAX_INCLUSIVE)]
        [InlineData("MAX_SPEED", "-1", BlockingRuleType.MIN_INCLUSIVE)]
        [InlineData("ECMSN", "ABCDEFGH", BlockingRuleType.MAX_STRING_LENGTH)]
        public void AnEditOutsideItsLimitsIsRefusedAndNotKeptForSaving(string id, string edit, BlockingRuleType refusal)
        {
            var comm = new DataTests.SimulatedEcuComm();
            comm.Values[id] = 1;
            var data = DataTests.Data(comm);
            var parameter = (Parameter)data.Read(id, ReadWriteFlags.None);

            RuleEvaluationResult result = data.CanWrite(id, edit);

            Assert.Equal(refusal, result.BlockingRuleType);
            Assert.False(parameter.HasUnsavedValue);
        }

        [Fact]
        public void AnEditOfAnIdWithoutMetadataIsNotRefused()
        {
            Assert.False(DataTests.Data(new DataTests.SimulatedEcuComm()).CanWrite("NO_SUCH_PARAMETER", "5").IsBlocking);
        }

        [Theory]
        [InlineData("Broken", false)]
        [InlineData("Scaled", true)]
        public void AComputedParameterGetsNoValueWithoutAValidExpressionOrAnAnsweredInput(string id, bool inputSilent)
        {
            var comm = new RefusingComm();
            comm.Values["MAX_SPEED"] = 40;
            if (inputSilent) comm.Refused.Add("MAX_SPEED");

            Assert.Null(new DataTests.EcuDataService(comm).ReadComputed(id));
        }
    }
}
