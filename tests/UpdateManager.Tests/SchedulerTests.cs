using System;
using System.Threading;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateService;
using Xunit;

namespace UpdateManager.Tests
{
    public class SchedulerTests
    {
        [Fact]
        public void UpdateAndPushSchedulersFire()
        {
            using (var check = new ManualResetEventSlim())
            using (var restart = new ManualResetEventSlim())
            using (var push = new ManualResetEventSlim())
            using (var updateScheduler = new UpdateScheduler())
            using (var pushScheduler = new PushScheduler())
            {
                updateScheduler.ScheduleElapsed += (s, e) => check.Set();
                bool delayedWhenDue = false;
                // The service's handler reads the flag to postpone a due reminder when no user is logged on.
                updateScheduler.RestartScheduleElapsed += (s, e) => { delayedWhenDue = updateScheduler.RestartDelayed; restart.Set(); };
                pushScheduler.ScheduleElapsed += (s, e) => push.Set();

                updateScheduler.Start();
                Assert.True(check.Wait(5000), "a machine that never checked checks at once");
                updateScheduler.RestartDelayNotification(TimeSpan.FromMilliseconds(100));
                Assert.True(updateScheduler.RestartDelayed);
                Assert.True(restart.Wait(5000) && delayedWhenDue);
                Assert.True(SpinWait.SpinUntil(() => !updateScheduler.RestartDelayed, 5000), "a reminder its handler did not postpone is done");

                pushScheduler.Delay = TimeSpan.FromMilliseconds(100);
                pushScheduler.Start();
                Assert.True(push.Wait(5000));
            }
        }

        [Fact]
        public void StoppedOrDelayedSchedulerDoesNotFire()
        {
            using (var check = new ManualResetEventSlim())
            using (var updateScheduler = new UpdateScheduler())
            {
                updateScheduler.ScheduleElapsed += (s, e) => check.Set();
                updateScheduler.DelayNotification(TimeSpan.FromHours(1));
                updateScheduler.Start();
                Assert.False(check.Wait(300));
                updateScheduler.Stop();
                updateScheduler.ResumeSchedule();
                Assert.False(check.Wait(300));
            }
        }

        [Fact]
        public void PushFrequencySetWhileRunningTimesNextRound()
        {
            using (var push = new ManualResetEventSlim())
            using (var pushScheduler = new PushScheduler())
            {
                pushScheduler.ScheduleElapsed += (s, e) => push.Set();
                pushScheduler.Start();
                // A push round run from the update manager ("push now") brings the push application's frequency.
                pushScheduler.Frequency = TimeSpan.FromMilliseconds(100);
                Assert.True(push.Wait(5000));
            }
        }

        [Fact]
        public void ScheduleSetWhileRunningTimesNextCheck()
        {
            // As the service starts: its settings hold a weekly schedule and a last check three days ago.
            var settings = Torlalor.UpdateManager.UpdateService.Properties.Settings.Default;
            settings.LastCheckTime = DateTime.Now.AddDays(-3);
            settings.Schedule = new ScheduleInfo { Frequency = ScheduleFrequency.Weekly };
            settings.Delayed = false;
            using (var check = new ManualResetEventSlim())
            using (var updateScheduler = new UpdateScheduler())
            {
                updateScheduler.LoadSettings();
                updateScheduler.ScheduleElapsed += (s, e) => check.Set();
                updateScheduler.Start();
                Assert.False(check.Wait(300));
                // The update manager switches to daily checks: the one due the day after the last check is overdue.
                updateScheduler.Schedule = new ScheduleInfo { Frequency = ScheduleFrequency.Daily };
                Assert.True(check.Wait(5000));
            }
            settings.Reload();
        }

        [Fact]
        public void CheckDelayedBeforeTheServiceStopsIsStillDelayedWhenItStartsAgain()
        {
            // As the service does when it starts and stops: the scheduler loads its settings, where a check is overdue, and saves them.
            var settings = Torlalor.UpdateManager.UpdateService.Properties.Settings.Default;
            settings.LastCheckTime = DateTime.Now.AddYears(-1);
            using (var stopped = new UpdateScheduler())
            {
                stopped.LoadSettings();
                stopped.DelayNotification(TimeSpan.FromHours(1));
                stopped.SaveSettings();
            }
            settings.Reload();
            using (var check = new ManualResetEventSlim())
            using (var restarted = new UpdateScheduler())
            {
                restarted.LoadSettings();
                restarted.ScheduleElapsed += (s, e) => check.Set();
                restarted.Start();
                Assert.False(check.Wait(300), "the overdue check waits for its delay");
                restarted.Stop();
                restarted.ResumeSchedule();
                restarted.SaveSettings();
            }
        }

        [Fact]
        public void DueCheckThatItsHandlerPostponesComesAgain()
        {
            int checks = 0;
            using (var again = new ManualResetEventSlim())
            using (var updateScheduler = new UpdateScheduler())
            {
                // As the service's handler does when no user is logged on: a due delayed check is postponed again.
                updateScheduler.ScheduleElapsed += (s, e) => { if (++checks == 1) updateScheduler.DelayNotification(TimeSpan.FromMilliseconds(100)); else again.Set(); };
                updateScheduler.DelayNotification(TimeSpan.FromMilliseconds(100));
                updateScheduler.Start();
                Assert.True(again.Wait(5000));
            }
        }

        [Fact]
        public void PushRoundThatFailsAfterAskingForADelayRunsAgainAfterIt()
        {
            int rounds = 0;
            using (var again = new ManualResetEventSlim())
            using (var pushScheduler = new PushScheduler())
            {
                // As the service's push round does when no user is logged on: it sets the delay, then fails.
                pushScheduler.ScheduleElapsed += (s, e) =>
                {
                    if (++rounds > 1) { again.Set(); return; }
                    pushScheduler.Delay = TimeSpan.FromMilliseconds(100);
                    throw new NoActiveUserException("no user");
                };
                pushScheduler.Delay = TimeSpan.FromMilliseconds(10);
                pushScheduler.Start();
                Assert.True(again.Wait(5000));
            }
        }
    }
}
