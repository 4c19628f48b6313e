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
            comm.Values["MAX_SPEED"] = 10;
            var data = DataTests.Data(comm);
            // Opened as a system opens its data service; the monitor takes parameters once it is.
            data.Initialize();
            var monitor = new MonitorService("m", data);

            Assert.True(monitor.AddParameter("MAX_SPEED"));
            Assert.False(monitor.AddParameter("Unknown"));
            monitor.Start(20);
            comm.Values["MAX_SPEED"] = 77;
            var watch = Stopwatch.StartNew();
            while (!Equals(monitor.Parameters["MAX_SPEED"].RawValue.Value, 77) && watch.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(20);
            }
            monitor.Stop();

            Assert.Equal(77, monitor.Parameters["MAX_SPEED"].RawValue.Value);
            Assert.False(monitor.IsRunning);
        }
    }
}
