using System.Linq;
using EltaNia.Models.Feature.DTSF;
using RalviNex.Factory;
using RalviNex.Services.Features;
using Xunit;

namespace RalviNex.Tests
{
    public class RoundThirteenTests
    {
        [Fact]
        public void HeaterTestStartsOnceAGeneratorIsSwitchedOn()
        {
            string Dropdown(string id) => $"{{\"Id\":\"{id}\",\"Type\":\"DROPDOWN\",\"DefaultValue\":\"0\",\"Options\":[{{\"Index\":0,\"Text\":\"OFF\"}},{{\"Index\":1,\"Text\":\"ON\"}}]}}";
            using (var sim = new TelmerioSim(TelmerioSim.Feature("DT_HeaterControlTest", "{\"Id\":\"DT_HeaterControlTest\",\"Mnemonic\":\"H\",\"SectionInfo\":[{\"Type\":\"Inputs\",\"Inputs\":["
                + Dropdown("HeaterEnvGeneratorOneTestCommand") + "," + Dropdown("HeaterEnvGeneratorTwoTestCommand") + "]},{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Type\":\"BUTTON\"}]}]}")))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                // The tests screen asks the container by the metadata's id of the heater test.
                var test = ((OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("DIAGNOSTICSTESTS", sim.Data, sim.Metadata)).GetService("DT_HeaterControlTest");
                var feature = test.ReadInitialState();
                var start = feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single();
                var generator = (DTSFDropdownInput)feature.Sections.OfType<DTSFInputSection>().Single().Inputs[0];
                Assert.False(start.PerformActionCommand.CanExecute(start));
                generator.SelectedOption = generator.Options[1];
                Assert.True(start.PerformActionCommand.CanExecute(start));
            }
        }
    }
}
