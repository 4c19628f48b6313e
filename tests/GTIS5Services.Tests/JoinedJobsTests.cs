using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Xunit;

namespace GTIS5Services.Tests
{
    public class JoinedJobsTests
    {
        [Fact]
        public void MonitorSpecialFeatureShowsTheValuesItReadsWhileRunningAndStops()
        {
            // The monitor feature's id is a hidden string: its placeholder is the key's number.
            using (var sim = new SimGtis5(SimGtis5.Parameter("COOLANT_TEMP", "UINT8"), SimGtis5.Feature("3584", "{\"Id\":\"3584\",\"Mnemonic\":\"MON\",\"SectionInfo\":["
                + "{\"Type\":\"Monitors\",\"Monitors\":[\"COOLANT_TEMP\"]},{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Action\":\"DT_INPUT_BTNSTART\"}]}]}")))
            {
                // Opened as the connection service opens a system: its data service is initialized.
                Assert.True(sim.System.OpenService(new Controller { SystemType = "GTIS5", SystemId = "GTIS5_LORNETIA", CommType = CommType.J2534 }, new Dictionary<string, ICommService>()).IsSuccess);
                var monitor = ((IDTSFContainerService)sim.System.GetFeatureService("SPECIALFEATURES")).GetService("3584");
                var feature = monitor.ReadInitialState();
                var coolant = feature.Sections.OfType<DTSFMonitorSection>().Single().Monitors.Single();
                var button = feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single();
                Assert.Equal("90", coolant.DisplayValue);

                Assert.True(monitor.PerformAction(button).Success);
                Assert.Null(sim.Comm.Write("COOLANT_TEMP", new ParameterValue("COOLANT_TEMP", ValueDataType.UINT8, 95)));
                Assert.True(SpinWait.SpinUntil(() => coolant.DisplayValue == "95", 5000), coolant.DisplayValue);

                Assert.True(monitor.PerformAction(button).Success);
                Assert.False(((DTSFService)monitor).IsTestRunning);
            }
        }
    }
}
