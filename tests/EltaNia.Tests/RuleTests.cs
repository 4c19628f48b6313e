using BaseServices.Models;
using Common;
using EltaNia.Services;
using Newtonsoft.Json;
using Xunit;

namespace EltaNia.Tests
{
    public class RuleTests
    {
        // The read rules that a parameter's metadata names are looked up by their ids and decide its read: a rule
        // on the coolant (90 on the sim) with the limit 50 denies it, the same rule with the limit 100 lets it through.
        [Fact]
        public void ReadRuleLookedUpByItsIdDecidesTheRead()
        {
            string rule(string id, string limit) => JsonConvert.SerializeObject(new { Id = id, Type = "SimpleRule", Rule = JsonConvert.SerializeObject(new
                { Id = id, Type = "SimpleRule", RuleAccessType = "Read", DependencyParameterId = "COOLANT_TEMP", Operator = "GreaterThan", OperandType = "FixedValue", Operand = limit }) });
            using (var sim = new SimSystem(SimSystem.Parameter("MAX_SPEED", "UINT8", ",\"Rules\":[\"HOT\"]"), SimSystem.Parameter("IDLE_SHUTDOWN", "UINT8", ",\"Rules\":[\"WARM\"]"),
                SimSystem.Sql("INSERT INTO Rules (ID, Metadata) VALUES ('HOT', @p0), ('WARM', @p1)", rule("HOT", "100"), rule("WARM", "50"))))
            {
                var data = new SimDataService(sim.Comm, sim.Metadata, new ZenvivanSystemMetadataService(sim.Dir, sim.Metadata));
                Assert.Equal(Status.Accessdenied, data.Read("IDLE_SHUTDOWN", ReadWriteFlags.ForceReadFromController).ReadStatus.Status);
                Assert.Equal(Status.Success, data.Read("MAX_SPEED", ReadWriteFlags.ForceReadFromController).ReadStatus.Status);
            }
        }
    }
}
