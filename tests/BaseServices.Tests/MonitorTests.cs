using System.Diagnostics;
using System.Threading;
using BaseServices.Models;
using BaseServices.Services;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>
    /// Monitors a parameter of the simulated ECU: MonitorService keeps reading it through the data
    /// service until stopped.
    /// </summary>
    public class MonitorTests
    {
        [Fact]
        public void MonitorFollowsTheEcuValueUntilStopped()
        {
            var comm = new DataTests.SimulatedEcuComm();
            comm.Values["Speed"] = 10;
            var data = new DataTests.EcuDataService(comm);
            // Opened as a system opens its data service; the monitor takes parameters once it is.
            data.Initialize();
            var monitor = new MonitorService("m", data);

            Assert.True(monitor.AddParameter("Speed"));
            Assert.False(monitor.AddParameter("Unknown"));
            monitor.Start(20);
            comm.Values["Speed"] = 77;
            var watch = Stopwatch.StartNew();
            while (!Equals(monitor.Parameters["Speed"].RawValue.Value, 77) && watch.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(20);
            }
            monitor.Stop();

            Assert.Equal(77, monitor.Parameters["Speed"].RawValue.Value);
            Assert.False(monitor.IsRunning);
        }
    }
}
