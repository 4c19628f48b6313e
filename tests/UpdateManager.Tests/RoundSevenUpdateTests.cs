using System;
using Torlalor.UpdateManager.UpdateService;
using Xunit;

namespace UpdateManager.Tests
{
    // Shares the service's settings file with SchedulerTests, so it runs in that class's collection.
    [Collection("Test collection for UpdateManager.Tests.SchedulerTests")]
    public class RoundSevenUpdateTests
    {
        [Fact]
        public void PushFrequencyTheServiceSavesSurvivesRestart()
        {
            // As UpdateService does after a push round: the push app's frequency is set and saved.
            using (var push = new PushScheduler { Frequency = TimeSpan.FromHours(6) })
                push.SaveSettings();
            Torlalor.UpdateManager.UpdateService.Properties.Settings.Default.Reload();
            using (var restarted = new PushScheduler())
            {
                restarted.LoadSettings();
                Assert.Equal(TimeSpan.FromHours(6), restarted.Frequency);
                restarted.Frequency = TimeSpan.FromDays(1);
                restarted.SaveSettings();
            }
        }
    }
}
