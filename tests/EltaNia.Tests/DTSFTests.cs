using System.Linq;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Xunit;

namespace EltaNia.Tests
{
    public class DTSFTests
    {
        private const string Tests = "{\"Id\":\"DIAGNOSTICSTESTS\",\"SupportedDTSFs\":[{\"Id\":\"FAN_TEST\",\"Mnemonic\":\"FAN_TEST\"}]}";
        private const string FanTest = "{\"Id\":\"FAN_TEST\",\"Mnemonic\":\"FAN_TEST\",\"OperationParameterId\":\"0201\",\"SectionInfo\":["
            + "{\"Type\":\"Monitors\",\"Monitors\":[\"COOLANT_TEMP\"]},"
            + "{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Action\":\"DT_INPUT_BTNSTART\"}]}]}";

        [Fact]
        public void DiagnosticTestIsListedReadAndStartedThenStopped()
        {
            using (var sim = new SimSystem(SimSystem.Feature("DIAGNOSTICSTESTS", Tests), SimSystem.Feature("FAN_TEST", FanTest)))
            {
                IDTSFContainerService container = new DTSFContainerService("DIAGNOSTICSTESTS", sim.Data, sim.Metadata);
                Assert.Equal("FAN_TEST", container.GetAvailableDTSFs().Single().Id);
                IDTSFService test = container.GetService("FAN_TEST");
                DTSFFeature feature = test.ReadInitialState();
                var monitors = feature.Sections.OfType<DTSFMonitorSection>().Single().Monitors;
                Assert.Equal("90", monitors.Single().DisplayValue);
                var button = feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single();
                Assert.True(test.PerformAction(button).Success);
                Assert.True(((DTSFService)test).IsTestRunning);
                Assert.True(test.PerformAction(button).Success);
                Assert.False(((DTSFService)test).IsTestRunning);
                Assert.False(test.PerformAction(new DTSFInput { Action = "OTHER" }).Success);
            }
        }

        // A test whose routine ends on its own (its status parameter falls to 0) unlocks its inputs again, as a stop does.
        [Fact]
        public void InputsAreUnlockedWhenTheRoutineEndsOnItsOwn()
        {
            const string timed = "{\"Id\":\"FAN_TEST\",\"OperationParameterId\":\"0201\",\"StatusParameterId\":\"MAX_SPEED\",\"SectionInfo\":["
                + "{\"Type\":\"Inputs\",\"Inputs\":[{\"Id\":\"SPEED\",\"Type\":\"TEXTBOX\"}]},"
                + "{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Action\":\"DT_INPUT_BTNSTART\"}]}]}";
            using (var sim = new SimSystem(SimSystem.Feature("FAN_TEST", timed)))
            {
                sim.Comm.Write("MAX_SPEED", new Common.Models.ParameterValue((byte[])null) { Id = "MAX_SPEED", Type = Common.ValueDataType.UINT8, Value = "1" });
                var test = new DTSFService("FAN_TEST", sim.Data, sim.Metadata);
                DTSFFeature feature = test.ReadInitialState();
                var input = feature.Sections.OfType<DTSFInputSection>().Single().Inputs.Single();
                Assert.True(test.PerformAction(feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single()).Success);
                Assert.False(input.Enabled);
                sim.Comm.Write("MAX_SPEED", new Common.Models.ParameterValue((byte[])null) { Id = "MAX_SPEED", Type = Common.ValueDataType.UINT8, Value = "0" });
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !test.IsTestRunning, 5000));
                Assert.True(System.Threading.SpinWait.SpinUntil(() => input.Enabled, 1000));
            }
        }

        [Fact]
        public void ContainerWithoutMetadataOffersNoTests()
        {
            using (var sim = new SimSystem())
                Assert.Empty(new DTSFContainerService("SPECIALFEATURES", sim.Data, sim.Metadata).GetAvailableDTSFs());
        }
    }
}
