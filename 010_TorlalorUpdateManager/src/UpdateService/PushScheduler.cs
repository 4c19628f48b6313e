using System;
using System.Globalization;
using System.Threading;
using Torlalor.UpdateManager.Contracts;
using Torlalor.UpdateManager.UpdateService.Properties;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.UpdateService
{
    /// <summary>
    /// Raises ScheduleElapsed every Frequency while started; setting Delay moves the next
    /// elapse to that time from now.
    /// </summary>
    internal sealed class PushScheduler : DisposableObject
    {
        private readonly Timer timer;
        private bool running;
        private TimeSpan? delay;
        private TimeSpan frequency;

        public PushScheduler()
        {
            Frequency = TimeSpan.FromDays(1);
            timer = new Timer(OnTimer);
        }

        public event EventHandler ScheduleElapsed;

        /// <summary>A frequency set while started (after a push round run from the update manager) times the next round from now.</summary>
        public TimeSpan Frequency
        {
            get => frequency;
            set
            {
                frequency = value;
                if (running && delay == null)
                    timer.Change(value, Timeout.InfiniteTimeSpan);
            }
        }

        public int PushAttempts { get; set; }

        public TimeSpan Delay
        {
            get => delay ?? Frequency;
            set
            {
                delay = value;
                if (running)
                    timer.Change(value, Timeout.InfiniteTimeSpan);
            }
        }

        public void LoadSettings()
        {
            PushAttempts = Settings.Default.PushAttempts;
            Frequency = Settings.Default.PushFrequency;
        }

        public void SaveSettings()
        {
            Settings.Default.PushAttempts = PushAttempts;
            Settings.Default.PushFrequency = Frequency;
            Settings.Default.Save();
        }

        public void Start()
        {
            running = true;
            timer.Change(Delay, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            running = false;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected override void Cleanup() => timer.Dispose();

        private void OnTimer(object state)
        {
            if (!running)
                return;
            delay = null;
            try
            {
                ScheduleElapsed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.TryLog(this, ex);
            }
            if (running && delay == null)
                timer.Change(Frequency, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// The service's application object: the update manager switches the service's language
    /// through it.
    /// </summary>
    internal sealed class UpdateApplication : DisposableMarshalByRefObject, IUpdateApplication
    {
        public bool ResetCultureInfo(CultureInfo cultureInfo)
        {
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            return true;
        }

        public override object InitializeLifetimeService() => null;
    }
}
