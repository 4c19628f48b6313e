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
            using (var sim = new TelmerioSim())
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
            using (var sim = new TelmerioSim())
            {
                var test = ((OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("SPECIALFEATURES", sim.Data, sim.Metadata)).GetService("SF_SAEJ1939PowertrainControl");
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
            using (var sim = new TelmerioSim())
            {
                var test = ((OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("SPECIALFEATURES", sim.Data, sim.Metadata)).GetService("SF_SAEJ1939PowertrainControl");
                var log = (DTSFGRidInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single();
                // Each column binds the row property its log field is read into.
                Assert.Equal(new[] { nameof(GridItem.Mode), nameof(GridItem.Duration), nameof(GridItem.Source) }, log.Columns.Select(c => c.BindingPropertyName));
            }
        }

        [Fact]
        public void ChargeSessionHistoryShowsTheActiveChargeAndActiveSessionDurationsInTheirColumns()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("SF_ChargeSessionHistory", "{\"Id\":\"SF_ChargeSessionHistory\",\"SectionInfo\":[{\"Type\":\"Inputs\",\"Inputs\":[{\"Id\":\"SESSIONS\",\"Type\":\"GRID\",\"Columns\":[" +
                "{\"Mnemonic\":\"TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ACTIVECHRG\"},{\"Mnemonic\":\"TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ACTIVSESN\"}]}]}]}")))
            {
                var test = ((OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("SPECIALFEATURES", sim.Data, sim.Metadata)).GetService("SF_ChargeSessionHistory");
                var sessions = (DTSFGRidInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single();
                Assert.Equal(new[] { nameof(GridItem.ActiveChargeDuration), nameof(GridItem.Duration) }, sessions.Columns.Take(2).Select(c => c.BindingPropertyName));
            }
        }
    }
}
