using System.Linq;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Xunit;

namespace EltaNia.Tests
{
    public class DTSFTests
    {
        private const string Tests = "{\"Id\":\"DIAGNOSTICSTESTS\",\"SupportedDTSFs\":[{\"Id\":\"FAN_TEST\",\"Mnemonic\":\"FAN_TEST\"}]}";
        private const string FanTest = "{\"Id\":\"FAN_TEST\",\"Mnemonic\":\"FAN_TEST\",\"OperationId\":\"0201\",\"SectionInfo\":["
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

        [Fact]
        public void ContainerWithoutMetadataOffersNoTests()
        {
            using (var sim = new SimSystem())
                Assert.Empty(new DTSFContainerService("SPECIALFEATURES", sim.Data, sim.Metadata).GetAvailableDTSFs());
        }
    }
}
