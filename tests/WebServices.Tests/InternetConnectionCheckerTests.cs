using System.Collections.Generic;
using System.Threading;
using WebServices;
using Xunit;

public class InternetConnectionCheckerTests
{
    [Fact]
    public async System.Threading.Tasks.Task ReportsConnectivityWhenAnyUriAnswers()
    {
        using (var server = new TestServer())
        {
            Assert.True(await new InternetConnectionChecker(null, new List<string> { "http://127.0.0.1:1/", server.Url }).IsConnectedToInternet(1000));
            Assert.False(await new InternetConnectionChecker(null, new List<string> { server.Url + "fail" }).IsConnectedToInternet(1000));
        }
    }

    [Fact]
    public void MonitoringRaisesChangesOnly()
    {
        var server = new TestServer();
        var states = new List<bool>();
        var changed = new AutoResetEvent(false);
        using (var checker = new InternetConnectionChecker("ctx", new List<string> { server.Url }))
        {
            checker.ConnectionStatusChanged += (s, e) => { Assert.Equal("ctx", e.State); states.Add(e.IsConnected); changed.Set(); };
            checker.StartMonitoringConnectivity(50, 1000);
            Assert.True(changed.WaitOne(10000));
            Thread.Sleep(300);
            server.Dispose();
            Assert.True(changed.WaitOne(10000));
            checker.StopMonitoringConnectivity();
        }
        Assert.Equal(new List<bool> { true, false }, states);
    }
}
