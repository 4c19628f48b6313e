using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using MetadataServices.Services;
using Newtonsoft.Json;
using System.Data.SQLite;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>
    /// The base data service's rules and display formats over a stand-in ECU: the parameters come from the shipped
    /// metadata, those of formats and expressions that no shipped parameter has from the test's data service.
    /// </summary>
    public class DataTests
    {
        internal class SimulatedEcuComm : CommService
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public SimulatedEcuComm() : base(System.IO.Path.GetTempPath(), Shipped()) { }

            public override Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
            {
                _controller = controller;   // an open comm service knows its controller
                return Task.FromResult<ICommsResult>(new CommsResult(true));
            }

            public override List<ParameterValue> Read(List<string> ids)
            {
                var values = new List<ParameterValue>();
                foreach (string id in ids)
                {
                    if (Values.TryGetValue(id, out object value)) { values.Add(new ParameterValue { Id = id, Type = ValueDataType.UINT16, Value = value }); }
                }
                return values;
            }

            public override ParameterValue Read(string id, bool useCachedIfAvailable = true) => Read(new List<string> { id }).FirstOrDefault();

            public override string Write(string id, ParameterValue value)
            {
                Values[id] = value.Value;
                return null;
            }

            // The link drops during a batch write.
            public override List<string> Write(Dictionary<string, ParameterValue> values) => throw new System.TimeoutException();
        }

        // The program's metadata service over the shipped metadata (MSCM's), in a folder of its own.
        internal static IMetadataService Shipped() => new MetadataService(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "base-" + System.Guid.NewGuid().ToString("N"))).FullName, "MSCM", "MSCM");

        // The program's data service over the comm service's metadata.
        internal static DataService Data(ICommService comm) => new DataService(comm, comm.MetadataService, UnitGroup.UnitGroupUK, new UOMService(comm.MetadataService, UnitGroup.UnitGroupUK));

        /// <summary>The parameters of display formats, expressions and read rules that no shipped parameter has; the others are the shipped ones.</summary>
        internal sealed class EcuDataService : DataService
        {
            public EcuDataService(ICommService comm) : base(comm, comm.MetadataService, UnitGroup.UnitGroupUK) { }

            protected override ParameterProperties ReadProperties(string paramId) =>
                paramId == "Scaled" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.DOUBLE, ReadExp = new ExpInfo { Exp = "(MAX_SPEED + 3) * 0.5", ExpParameters = new Dictionary<string, string> { ["s"] = "MAX_SPEED" } } }
                : paramId == "Level" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.DOUBLE, DisplayFormat = "%D..." }
                : paramId == "Version" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.BYTEARRAY, BitLength = 16, DisplayFormat = "Binary Coded Decimal" }
                : paramId == "Ver4" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.BYTEARRAY, BitLength = 32, DisplayFormat = "Unsigned integer version number with Slashed" }
                : paramId == "HexId" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.BYTEARRAY, BitLength = 32, DisplayFormat = "Decimal Hex ASCII" }
                : paramId == "Moving" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.DOUBLE, ReadExp = new ExpInfo { Exp = "MAX_SPEED || 0", ExpParameters = new Dictionary<string, string> { ["s"] = "MAX_SPEED" } } }
                : paramId == "Guarded" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.UINT16, Rules = new List<string> { "AT_42" } }
                : paramId == "Broken" ? new ParameterProperties { Id = paramId, DataType = ValueDataType.DOUBLE, ReadExp = new ExpInfo { Exp = "(MAX_SPEED + 3", ExpParameters = new Dictionary<string, string> { ["s"] = "MAX_SPEED" } } }
                : base.ReadProperties(paramId);

            // Computed parameters are read as the system data services read them.
            public IParameter ReadComputed(string id) => InternalReadNonStandardParameter(GetProperties(id), ReadWriteFlags.None);
        }

        [Fact]
        public void ComputedParameterEvaluatesItsExpressionOverTheReadValues()
        {
            var comm = new SimulatedEcuComm();
            comm.Values["MAX_SPEED"] = 40;

            IParameter scaled = new EcuDataService(comm).ReadComputed("Scaled");

            Assert.Equal(21.5, scaled.RawValue.Value);

            // Any nonzero value is true in a logical OR, not only 1.
            Assert.Equal(1.0, new EcuDataService(comm).ReadComputed("Moving").RawValue.Value);
        }

        [Theory]
        [InlineData("Equal", "42")]
        [InlineData("GreaterThan", "41")]
        public void AReadRuleOfTheMetadataBlocksTheRead(string ruleOperator, string operand)
        {
            var comm = new SimulatedEcuComm();
            comm.Values["MAX_SPEED"] = 42;
            comm.Values["Guarded"] = 7;
            var data = new EcuDataService(comm);
            string rule = JsonConvert.SerializeObject(new { Id = "AT_42", Type = "SimpleRule", RuleAccessType = "Read", DependencyParameterId = "MAX_SPEED", Operator = ruleOperator, OperandType = "FixedValue", Operand = operand });
            // The metadata names a rule's type as the rule types are named ("SimpleRule").
            data.MetadataService.SystemMetadata.ExecuteQuery("INSERT INTO Rules (ID, Metadata) VALUES ('AT_42', @m)", new SQLiteParameter("@m", JsonConvert.SerializeObject(new { Id = "AT_42", Type = "SimpleRule", Rule = rule })));

            // FnP and live data get no value for a parameter whose read rule holds.
            Assert.Equal(Status.Accessdenied, data.Read("Guarded", ReadWriteFlags.None).ReadStatus.Status);
        }

        [Fact]
        public void DisplayFormatsShowTheValueAsTheScreensShowIt()
        {
            var comm = new SimulatedEcuComm();
            comm.Values["Level"] = 12.3456;
            comm.Values["Version"] = new byte[] { 0x12, 0x05 };
            comm.Values["Ver4"] = new byte[] { 1, 2, 3, 4 };
            comm.Values["HexId"] = new byte[] { 0x01, 0x23, 0x0A, 0x00 };
            var data = new EcuDataService(comm);

            // Live data and FnP show a "%D..." parameter with one decimal per dot (three here).
            Assert.Equal(12.3456.ToString("F3") + "%", data.Read("Level", ReadWriteFlags.None).DisplayValue);
            // The dataplate shows a BCD software version by its digits, two per byte; the percent format's "D" must not take it.
            Assert.Equal("1205", data.Read("Version", ReadWriteFlags.None).DisplayValue);
            // A four-byte software version on the dataplate: the bytes as read, from the first.
            Assert.Equal("1.2.3.4", data.Read("Ver4", ReadWriteFlags.None).DisplayValue);
            // A byte array shown in hex on the dataplate or live data keeps each byte's leading zero.
            Assert.Equal("01230A00", data.Read("HexId", ReadWriteFlags.None).DisplayValue);
        }
    }
}
