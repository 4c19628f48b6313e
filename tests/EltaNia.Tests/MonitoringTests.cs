using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EltaNia.Services;
using Xunit;

namespace EltaNia.Tests
{
    public class MonitoringTests
    {
        [Fact]
        public void LiveDataIsMonitoredUntilStopped()
        {
            using (var sim = new SimSystem())
            {
                var dml = new DMLService(sim.Data, sim.Metadata);
                Assert.Equal(new[] { "COOLANT_TEMP", "VEHICLE_DISTANCE", "ENGINE_HOURS" }, dml.GetAvailableParameters().Select(p => p.ID));
                var read = new ManualResetEventSlim();
                ((DMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => read.Set();
                dml.StartMonitoring(50, new List<string> { "COOLANT_TEMP" });
                Assert.True(read.Wait(5000));
                Assert.Equal("90", dml.MonitoringService.Parameters.Single().DisplayValue);
                dml.StopMonitoring();
                Assert.False(dml.MonitoringService.IsRunning);
                Assert.Empty(dml.MonitoringService.Parameters);
            }
        }
    }
}
