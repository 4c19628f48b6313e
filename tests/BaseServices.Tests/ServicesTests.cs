using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.BackgroundServices;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>
    /// The shared services beside the connection: unit conversion over the shipped metadata,
    /// settings, background services and the key-cycle prompts on the console dialogs.
    /// </summary>
    public class ServicesTests
    {
        [Fact]
        public void UnitsFollowTheUnitGroupOfTheirFamily()
        {
            var uom = new UOMService(DataTests.Shipped(), UnitGroup.UnitGroupUSA);

            Assert.Equal("degF", uom.GetCurrentUnit("degC", "TEMPERATURE"));
            Assert.Equal("mi", uom.GetCurrentUnit("km"));
            Assert.Equal("km", uom.GetCurrentUnit("km", "TEMPERATURE"));
            uom.CurrentUnitGroup = UnitGroup.UnitGroupMetric;
            Assert.Equal("degC", uom.GetCurrentUnit("degF", "TEMPERATURE"));
            Assert.False(uom.ConvertToCurrent("x", "degF", "TEMPERATURE", out object value));
            Assert.Equal("x", value);
        }

        [Fact]
        public void SettingsNotifyListenersAndLeaveTestEnvironmentOnlyOnce()
        {
            var handler = AppSettingsHandler.Instance;
            var changes = 0;
            handler.OnSettingChanged += (s, e) => changes++;

            handler.SetReleaseEnvironment(ReleaseEnvironment.Staging);
            handler.SetReleaseEnvironment(ReleaseEnvironment.Production);

            Assert.Equal(ReleaseEnvironment.Staging, handler.CurrentSettings.ReleaseEnvironment);
            Assert.Equal(1, changes);
        }

        private sealed class Background : IBackgroundService
        {
            public bool Starts = true;
            public IBackgroundServiceContext Context => null;
            public Guid ServiceType { get; } = Guid.NewGuid();
            public bool IsRunning { get; private set; }
            public Task<bool> Start() => Task.FromResult(IsRunning = Starts);
            public Task Stop() { IsRunning = false; return Task.CompletedTask; }
        }

        [Fact]
        public async Task BackgroundServicesReportThoseThatFailToStartAndStopWhenUnregistered()
        {
            var handler = BackgroundServiceHandler.Instance;
            var good = new Background();
            var bad = new Background { Starts = false };

            Assert.True(await handler.RegisterBackgroundService(good, true));
            await handler.RegisterBackgroundService(bad);
            Assert.Contains(bad.ServiceType, await handler.StartAll());
            Assert.DoesNotContain(good.ServiceType, await handler.StartAll());
            await handler.UnregisterClientById(good.ServiceType);

            Assert.False(good.IsRunning);
            Assert.False(await handler.StartService(good.ServiceType));
            await handler.UnregisterClientById(bad.ServiceType);
        }

        private sealed class KeyComm : DataTests.SimulatedEcuComm
        {
            public readonly List<string> Calls = new List<string>();
            public override void SuspendConnection() => Calls.Add("suspend");
            public override Task<ICommsResult> ResumeConnection()
            {
                Calls.Add("resume");
                return Task.FromResult<ICommsResult>(new CommsResult(true));
            }
        }

        [Fact]
        public async Task KeyCycleSuspendsPromptsOnTheConsoleAndResumes()
        {
            var comm = new KeyComm();
            comm.Values["KEY_CYCLE_TIME"] = 0;
            KeyCycleService.Instance.Initialize(new CommsGatewayRegistry());
            Console.SetIn(new StringReader("ok\nok\nok\nok\n"));

            Assert.True(await KeyCycleService.Instance.ShowKeyCycle(comm, 30, new List<string> { "KEY_CYCLE_TIME" }));
            Assert.Equal(new[] { "suspend", "resume" }, comm.Calls);
            Assert.False(await KeyCycleService.Instance.ShowKeyCycle(null));
        }
    }
}
