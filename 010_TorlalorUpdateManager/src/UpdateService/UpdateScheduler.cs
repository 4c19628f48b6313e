using System;
using System.Threading;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateService.Properties;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.UpdateService
{
    /// <summary>
    /// Raises ScheduleElapsed when the next scheduled check (or a delayed reminder of it) is due,
    /// and RestartScheduleElapsed / AppRunningScheduleElapsed when a reminder postponed because a
    /// restart was needed or the application was running is due.
    /// </summary>
    internal sealed class UpdateScheduler : DisposableMarshalByRefObject, IUpdateScheduler
    {
        private readonly object sync = new object();
        private readonly Timer timer;
        private bool running;
        private DateTime lastCheckTime;
        private DateTime delayedNotificationTime;
        private DateTime restartDelayedNotificationTime;
        private DateTime appRunningDelayedNotificationTime;
        private ScheduleInfo schedule;

        public UpdateScheduler()
        {
            timer = new Timer(OnTimer);
            Schedule = new ScheduleInfo();
        }

        public event EventHandler ScheduleElapsed;
        public event EventHandler RestartScheduleElapsed;
        public event EventHandler AppRunningScheduleElapsed;

        /// <summary>A schedule the update manager sets (through remoting) times the next check from now on.</summary>
        public ScheduleInfo Schedule { get => schedule; set => Postpone(() => schedule = value); }
        public bool Delayed { get; private set; }
        public bool RestartDelayed { get; private set; }
        public bool AppRunningDelayed { get; private set; }
        public int RestartDelayedAttempts { get; set; }
        public DateTime RestartDelayedFirstUpdateTime { get; set; }
        public int AppRunningDelayedAttempts { get; set; }
        public DateTime AppRunningDelayedFirstUpdateTime { get; set; }
        public bool IsManualInstallation { get; set; }
        public bool DefaultScheduleTypeRequired { get; set; }

        public void SetManualInstallationStatus(bool isManualInstallation) => IsManualInstallation = isManualInstallation;

        public void DelayNotification(TimeSpan delayTime) => Postpone(() => { Delayed = true; delayedNotificationTime = DateTime.Now + delayTime; });

        public void ResumeSchedule() => Postpone(() => Delayed = false);

        public void RestartDelayNotification(TimeSpan delayTime) => Postpone(() => { RestartDelayed = true; restartDelayedNotificationTime = DateTime.Now + delayTime; });

        public void RestartResumeSchedule() => Postpone(() => RestartDelayed = false);

        public void AppRunningDelayNotification(TimeSpan delayTime) => Postpone(() => { AppRunningDelayed = true; appRunningDelayedNotificationTime = DateTime.Now + delayTime; });

        public void AppRunningResumeSchedule() => Postpone(() => AppRunningDelayed = false);

        public void LoadSettings()
        {
            Settings s = Settings.Default;
            Schedule = s.Schedule ?? new ScheduleInfo();
            lastCheckTime = s.LastCheckTime;
            Delayed = s.Delayed;
            delayedNotificationTime = s.DelayedNotificationTime;
            RestartDelayed = s.RestartDelayed;
            restartDelayedNotificationTime = s.RestartDelayedNotificationTime;
            RestartDelayedAttempts = s.RestartDelayedAttempts;
            RestartDelayedFirstUpdateTime = s.RestartDelayedFirstUpdateTime;
            AppRunningDelayed = s.AppRunningDelayed;
            appRunningDelayedNotificationTime = s.AppRunningDelayedNotificationTime;
            AppRunningDelayedAttempts = s.AppRunningDelayedAttempts;
            AppRunningDelayedFirstUpdateTime = s.AppRunningDelayedFirstUpdateTime;
            IsManualInstallation = s.IsManulInstallation;
            DefaultScheduleTypeRequired = s.DefaultScheduleTypeRequired;
        }

        public void SaveSettings()
        {
            Settings s = Settings.Default;
            s.Schedule = Schedule;
            s.LastCheckTime = lastCheckTime;
            s.Delayed = Delayed;
            s.DelayedNotificationTime = delayedNotificationTime;
            s.RestartDelayed = RestartDelayed;
            s.RestartDelayedNotificationTime = restartDelayedNotificationTime;
            s.RestartDelayedAttempts = RestartDelayedAttempts;
            s.RestartDelayedFirstUpdateTime = RestartDelayedFirstUpdateTime;
            s.AppRunningDelayed = AppRunningDelayed;
            s.AppRunningDelayedNotificationTime = appRunningDelayedNotificationTime;
            s.AppRunningDelayedAttempts = AppRunningDelayedAttempts;
            s.AppRunningDelayedFirstUpdateTime = AppRunningDelayedFirstUpdateTime;
            s.IsManulInstallation = IsManualInstallation;
            s.DefaultScheduleTypeRequired = DefaultScheduleTypeRequired;
            s.Save();
        }

        public void Start() => Postpone(() => running = true);

        public void Stop() => Postpone(() => running = false);

        public override object InitializeLifetimeService() => null;

        protected override void Cleanup() => timer.Dispose();

        private void Postpone(Action change)
        {
            lock (sync)
            {
                change();
                Arm();
            }
        }

        private DateTime NextCheckTime => Delayed ? delayedNotificationTime : Schedule.GetNextCheckTime(lastCheckTime);

        private void Arm()
        {
            if (Disposed)
                return;
            if (!running)
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            DateTime next = NextCheckTime;
            if (RestartDelayed && restartDelayedNotificationTime < next)
                next = restartDelayedNotificationTime;
            if (AppRunningDelayed && appRunningDelayedNotificationTime < next)
                next = appRunningDelayedNotificationTime;
            long due = (long)Math.Min(Math.Max(0, (next - DateTime.Now).TotalMilliseconds), int.MaxValue);
            timer.Change(due, Timeout.Infinite);
        }

        private void OnTimer(object state)
        {
            EventHandler handlers = null;
            DateTime now;
            lock (sync)
            {
                if (!running)
                    return;
                now = DateTime.Now;
                if (NextCheckTime <= now)
                {
                    lastCheckTime = now;
                    handlers += ScheduleElapsed;
                }
                if (RestartDelayed && restartDelayedNotificationTime <= now)
                    handlers += RestartScheduleElapsed;
                if (AppRunningDelayed && appRunningDelayedNotificationTime <= now)
                    handlers += AppRunningScheduleElapsed;
            }
            // The handlers read the delayed flags (the service postpones a due reminder again when no
            // user is logged on); a due reminder that its handler did not postpone again is done.
            Raise(handlers);
            lock (sync)
            {
                Delayed &= delayedNotificationTime > now;
                RestartDelayed &= restartDelayedNotificationTime > now;
                AppRunningDelayed &= appRunningDelayedNotificationTime > now;
                Arm();
            }
        }

        private void Raise(EventHandler handlers)
        {
            try
            {
                handlers?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, ex);
            }
        }
    }
}
