using System.Linq;
using EltaNia.Models.Feature.DTSF;
using RalviNex.Factory;
using RalviNex.Services.Features;
using Xunit;

namespace RalviNex.Tests
{
    public class DiagnosticTestFeatureTests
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

        [Fact]
        public void PowerTrainControlLogListsTheNewestKeyOnTimeFirstAndRefreshesTheKeyOnTime()
        {
            string Row(string keyOn) => $"<P ID=\"row\" T=\"Collection\"><Elements><P ID=\"ECM_SA_Key_On_Time\" T=\"UINT32\" V=\"{keyOn}\" /></Elements></P>";
            using (var sim = new TelmerioSim(TelmerioSim.Feature("SaeJ1939PowerTrainControl", "{\"Id\":\"SaeJ1939PowerTrainControl\",\"Mnemonic\":\"P\",\"SectionInfo\":[{\"Type\":\"Inputs\",\"Inputs\":[{\"Id\":\"LOG\",\"Type\":\"GRID\"}]}]}"),
                TelmerioSim.Parameter("ECM_SA_J1939_Control_See_Mode", "UINT8"), TelmerioSim.Parameter("LogParameter_SaeJ1939PowerTrainControl", "Collection"), TelmerioSim.Parameter("KeyOnTime", "UINT32"),
                "<P ID=\"ECM_SA_J1939_Control_See_Mode\" T=\"UINT8\" V=\"1\" />", "<P ID=\"KeyOnTime\" T=\"UINT32\" V=\"1300\" />", "<P ID=\"LogParameter_SaeJ1939PowerTrainControl\" T=\"Collection\"><Elements>" + Row("900") + Row("1200") + Row("85") + "</Elements></P>"))
            {
                var test = ((OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("DIAGNOSTICSTESTS", sim.Data, sim.Metadata)).GetService("SaeJ1939PowerTrainControl");
                var log = (DTSFGRidInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single();
                Assert.Equal(new[] { "1200", "900", "85", null }, log.Items.Select(i => i.KeyOnTimeRawValue));
                // The screen keeps the rows of the first load; its refresh brings the key-on row (the last) up to date too.
                var rows = log.Items.ToList();
                Assert.Equal("1300", rows[3].KeyOnTime);
                sim.Comm.Write("KeyOnTime", new Common.Models.ParameterValue((byte[])null) { Id = "KeyOnTime", Type = Common.ValueDataType.UINT32, Value = "1400" });
                Assert.True(test.PerformAction(new DTSFInput { Action = "RefreshGridData" }).Success);
                Assert.Equal("1400", rows[3].KeyOnTime);
                // The grid the screen shows still lists the newest first, then the key-on row.
                Assert.Equal(new[] { "1200", "900", "85", "1400" }, log.Items.Select(i => i.KeyOnTimeRawValue ?? i.KeyOnTime));
            }
        }

        [Fact]
        public void PowerTrainControlLogShowsModeTripDurationAndSourceInTheirColumns()
        {
            string Column(string name) => $"{{\"Mnemonic\":\"D1 - ECM - Power-Train Control_{name}\"}}";
            using (var sim = new TelmerioSim(TelmerioSim.Feature("SaeJ1939PowerTrainControl", "{\"Id\":\"SaeJ1939PowerTrainControl\",\"Mnemonic\":\"P\",\"SectionInfo\":[{\"Type\":\"Inputs\",\"Inputs\":[{\"Id\":\"LOG\",\"Type\":\"GRID\",\"Columns\":["
                + Column("Mode [3.4.1 - 63]") + "," + Column("Trip Duration [3.4.1 - 69]") + "," + Column("Source Address [3.4.1 - 35]") + "]}]}]}")))
            {
                var test = ((OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("DIAGNOSTICSTESTS", sim.Data, sim.Metadata)).GetService("SaeJ1939PowerTrainControl");
                var log = (DTSFGRidInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single();
                // Each column binds the row property its log field is read into.
                Assert.Equal(new[] { nameof(GridItem.Mode), nameof(GridItem.Duration), nameof(GridItem.Source) }, log.Columns.Select(c => c.BindingPropertyName));
            }
        }
    }
}
