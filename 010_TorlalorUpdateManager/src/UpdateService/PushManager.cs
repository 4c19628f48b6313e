using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Torlalor.UpdateManager.PushLib;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.UpdateService
{
    /// <summary>
    /// Runs one push round: asks the user's push application for the push updates that apply,
    /// downloads them through BITS (or copies them from the network), and installs those the user
    /// accepts. The update manager locks it out (IUpdateSync) while it installs updates itself.
    /// </summary>
    internal sealed class PushManager : DisposableMarshalByRefObject, IUpdateSync
    {
        /// <summary>Minutes the push waits when it cannot go on now.</summary>
        public const double PushSchedulerDelayTime = 10;

        private readonly object sync = new object();
        private readonly UpdateInstaller updateInstaller;
        private BitsJobManager bitsJobManager;
        private bool updatesLocked;
        private volatile bool stopRequested;

        public PushManager(UpdateInstaller updateInstaller)
        {
            this.updateInstaller = updateInstaller;
        }

        public event EventHandler PusAppLaunchRequested;
        public event EventHandler<PushDelayRequestedEventArgs> PushDelayRequested;
        public event EventHandler PushAttemptFail;

        public bool CurrentlyProcessing { get; private set; }

        public bool PushInstalling { get; private set; }

        public void Initialize()
        {
            bitsJobManager = new BitsJobManager();
        }

        public bool LockUpdates()
        {
            lock (sync)
            {
                if (PushInstalling || updatesLocked)
                    return false;
                return updatesLocked = true;
            }
        }

        public void UnlockUpdates()
        {
            lock (sync)
                updatesLocked = false;
        }

        public void StopPushDownload() => stopRequested = true;

        /// <summary>
        /// Returns the push frequency that the push application asks for, or
        /// UpdateManagerConstants.UndefinedPushFrequency when no round ran.
        /// </summary>
        public TimeSpan Process()
        {
            TimeSpan frequency = UpdateManagerConstants.UndefinedPushFrequency;
            CurrentlyProcessing = true;
            stopRequested = false;
            try
            {
                if (!RemotingProvider.IsPushAppRunning())
                    PusAppLaunchRequested?.Invoke(this, EventArgs.Empty);
                IPushApp pushApp = RemotingProvider.GetProvider<IPushApp>();
                pushApp.GetProxySettings(out ProxyInfo proxy, out ProxyMode proxyMode);
                CommunicationProvider.Proxy = proxy;
                CommunicationProvider.ProxyMode = proxyMode;
                if (!pushApp.CanCheckForUpdates())
                    return frequency;
                List<Update> updates = pushApp.GetAvailablePushUpdates(out frequency);
                var downloaded = new List<Update>();
                foreach (Update update in updates)
                {
                    if (stopRequested)
                        return frequency;
                    if (pushApp.PushUpdateApplies(update) && Download(pushApp, update))
                        downloaded.Add(update);
                }
                if (downloaded.Count > 0)
                    Install(pushApp, downloaded);
            }
            catch (Errors.PushUINotRunningErrorException)
            {
                PushAttemptFail?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                CurrentlyProcessing = false;
            }
            return frequency;
        }

        private bool Download(IPushApp pushApp, Update update)
        {
            Directory.CreateDirectory(update.LocalDirectory);
            if (update.UpdateLocation == UpdateLocation.Network || update.UpdateLocation == UpdateLocation.UNCPath)
            {
                foreach (FileInformation file in update.Files)
                    pushApp.CopyFromNetwork(file.Location, Path.Combine(update.LocalDirectory, file.FileName));
                update.DownloadResult = DownloadResult.Downloaded;
                return true;
            }
            var job = new PushUpdateJob(update);
            bool done = bitsJobManager.DownloadFilesOneByOne_Sequential(job, update.Files);
            update.DownloadResult = job.DownloadResult;
            return done;
        }

        private void Install(IPushApp pushApp, List<Update> updates)
        {
            lock (sync)
            {
                if (updatesLocked)
                {
                    PushDelayRequested?.Invoke(this, new PushDelayRequestedEventArgs(TimeSpan.FromMinutes(PushSchedulerDelayTime)));
                    return;
                }
                PushInstalling = true;
            }
            try
            {
                if (pushApp.ShowNotificationDialog(PushNotificationFormType.UpdatesAvailable, updates[0], 0) != DialogResult.OK)
                {
                    PushDelayRequested?.Invoke(this, new PushDelayRequestedEventArgs(TimeSpan.FromMinutes(PushSchedulerDelayTime)));
                    return;
                }
                bool someFailed = false;
                foreach (Update update in updates)
                {
                    pushApp.OnUpdateInstalling(update);
                    update.OnInstalling();
                    update.UpdateResult = updateInstaller.InstallUpdate(update, out _);
                    update.OnInstalled();
                    bool failed = update.UpdateResult != UpdateResult.Success && update.UpdateResult != UpdateResult.ILSTAHInstallerError;
                    if (failed)
                        pushApp.OnUpdateInstallationFailed(update);
                    else
                        pushApp.OnUpdateInstalled(update);
                    someFailed |= failed;
                }
                pushApp.OnAllUpdatesInstalled(someFailed);
            }
            finally
            {
                PushInstalling = false;
            }
        }

        public override object InitializeLifetimeService() => null;

        protected override void Cleanup() => bitsJobManager?.Dispose();
    }
}
