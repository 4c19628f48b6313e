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
            using (var sim = new SimSystem(SimSystem.Feature("DML", "{\"Id\":\"DML\",\"Parameters\":[\"COOLANT_TEMP\",\"ENGINE_HOURS\"]}")))
            {
                var dml = new DMLService(sim.Data, sim.Metadata);
                Assert.Equal(new[] { "COOLANT_TEMP", "ENGINE_HOURS" }, dml.GetAvailableParameters().Select(p => p.ID));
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

        [Fact]
        public void HealthMonitorTellsWhenARuleLimitIsPassed()
        {
            using (var sim = new SimSystem(SimSystem.Feature("CONTROLLERHEALTHMONITOR", "{\"Id\":\"CONTROLLERHEALTHMONITOR\",\"HealthParameters\":[{\"Id\":\"COOLANT\",\"Did\":\"COOLANT_TEMP\",\"StaticMessageTemplate\":\"Coolant {value}\",\"Rules\":[{\"Limit\":{\"operator\":\">\",\"value\":100},\"Message\":\"Coolant hot: {value}\"}]}]}")))   // the coolant's metadata names no DID
            {
                var monitor = new ControllerHealthMonitorService(sim.Data, sim.Metadata);
                var coolant = monitor.InitParameters()["COOLANT"];
                monitor.StartMonitoring();
                Assert.True(SpinWait.SpinUntil(() => coolant.CurrentMessage.Text == "Coolant 90", 5000));
                Assert.Equal(Applications.Core.MessageType.Info, coolant.CurrentMessage.Type);
                sim.Comm.Write("COOLANT_TEMP", new Common.Models.ParameterValue((byte[])null) { Id = "COOLANT_TEMP", Type = Common.ValueDataType.UINT8, Value = "120" });
                Assert.True(SpinWait.SpinUntil(() => coolant.CurrentMessage.Text == "Coolant hot: 120", 5000));
                Assert.Equal(Applications.Core.MessageType.Alert, coolant.CurrentMessage.Type);
                monitor.StopMonitoring();
            }
        }

        [Fact]
        public void BatteryDashboardShowsEachModuleBroadcast()
        {
            using (var sim = new SimSystem(SimSystem.Feature("BATTERYDASHBOARD", "{\"Id\":\"BATTERYDASHBOARD\",\"Fields\":[{\"Id\":\"Temperature\",\"Parameter\":\"COOLANT_TEMP\"}]}")))
            {
                var card = new BatteryDashboardService(sim.Data, sim.Metadata).ReadBatteryDashboard(new Dictionary<int, string> { { 0, "PACK_A" } }).Cards.Single();
                Assert.Equal("90", card.Values["Temperature"].DisplayValue);
            }
        }
    }
}
