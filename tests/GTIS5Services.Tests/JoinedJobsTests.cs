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
            using (var sim = new SimGtis5())
            {
                // Opened as the connection service opens a system: its data service is initialized.
                Assert.True(sim.System.OpenService(sim.Controller, new Dictionary<string, ICommService>()).IsSuccess);
                var monitor = ((IDTSFContainerService)sim.System.GetFeatureService("SPECIALFEATURES")).GetService("3584");
                var feature = monitor.ReadInitialState();
                var coolant = feature.Sections.OfType<DTSFMonitorSection>().Single(s => s.Type == DTSFFeatureSectionType.Monitors).Monitors.Single();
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
