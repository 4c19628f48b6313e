using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Windows.Forms;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateService;
using Torlalor.UpdateManager.Utilities;
using Xunit;

namespace UpdateManager.Tests
{
    // Sets RemotingProvider's process-wide test flags, as RemotingTests does, so it runs in that class's collection.
    [Collection("Test collection for UpdateManager.Tests.RemotingTests")]
    public class PushErrorTests
    {
        /// <summary>A stand-in for the user's push application: offers the given updates and records what the push round tells it.</summary>
        private sealed class PushApp : MarshalByRefObject, IPushApp
        {
            public List<Update> Offered = new List<Update>();
            public DialogResult Answer = DialogResult.OK;
            public List<string> Installing = new List<string>(), Failed = new List<string>();
            public bool? SomeFailed;
            public void Ping() { }
            public void GetProxySettings(out ProxyInfo proxyInfo, out ProxyMode proxyMode) { proxyInfo = new ProxyInfo(); proxyMode = ProxyMode.NoProxy; }
            public bool CanCheckForUpdates() => true;
            public List<Update> GetAvailablePushUpdates(out TimeSpan pushFrequency) { pushFrequency = TimeSpan.FromHours(6); return Offered; }
            public bool PushUpdateApplies(Update update) => true;
            public void CopyFromNetwork(string sourceFileName, string destinationFileName) { }
            public DialogResult ShowNotificationDialog(PushNotificationFormType type, Update update, int postponeCount) => Answer;
            public void OnUpdateInstalling(Update installingUpdate) => Installing.Add(installingUpdate.Name);
            public void OnUpdateInstalled(Update installedUpdate) { }
            public void OnUpdateInstallationFailed(Update failedUpdate) => Failed.Add(failedUpdate.Name);
            public void OnAllUpdatesInstalled(bool someFailed) => SomeFailed = someFailed;
            public void ShowErrorDialog(int errorCode) => throw new NotSupportedException();
            public void ShowErrorReminderDialog(int errorCode) => throw new NotSupportedException();
            public bool LockProduct(string productId) => throw new NotSupportedException();
            public void UnlockProduct(string productId) => throw new NotSupportedException();
            public bool CheckProductIsRunning(string productId) => throw new NotSupportedException();
            public string GetProductName(string productId) => throw new NotSupportedException();
            public void ShowProductRunningDialog(string productName) => throw new NotSupportedException();
            public void CloseProductRunningDialog() => throw new NotSupportedException();
            public DialogResult ProductRunningFormCancelled() => throw new NotSupportedException();
            public void ShowInstallDialog() => throw new NotSupportedException();
            public void ExitPushUI() => throw new NotSupportedException();
            public bool IsShowHistoryEnabled(string productId) => throw new NotSupportedException();
            public override object InitializeLifetimeService() => null;
        }

        private static PushApp _hosted;

        /// <summary>The push application with a fresh offer. It is served once for the whole run: a channel registered again under the same name makes Mono's cached client connection fail.</summary>
        private static PushApp App(Update offered, DialogResult answer = DialogResult.OK)
        {
            if (_hosted == null)
            {
                var properties = new Hashtable
                {
                    ["name"] = RemotingConstants.PushUIAppChannelName, ["portName"] = RemotingConstants.PushUIAppPortName,
                    ["secure"] = RemotingConstants.UseSecureChannels, ["protectionLevel"] = RemotingConstants.ProtectionLevel,
                    ["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)).Value
                };
                ChannelServices.RegisterChannel(new IpcChannel(properties, null, new BinaryServerFormatterSinkProvider { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full }), false);
                RemotingServices.Marshal(_hosted = new PushApp(), RemotingConstants.PushUIName);
            }
            _hosted.Offered = new List<Update> { offered };
            _hosted.Answer = answer;
            _hosted.Installing.Clear();
            _hosted.Failed.Clear();
            _hosted.SomeFailed = null;
            return _hosted;
        }

        /// <summary>Runs one push round of the service's push manager, with the push application running or not.</summary>
        private static TimeSpan PushRound(PushManager manager, bool pushAppRunning)
        {
            RemotingProvider._runningUnderTestEnvironment = true;
            RemotingProvider._isPushRunningTest = pushAppRunning;
            try
            {
                return manager.Process();
            }
            finally
            {
                RemotingProvider._runningUnderTestEnvironment = false;
                RemotingProvider._isPushRunningTest = false;
            }
        }

        private static FileUpdate MissingFileUpdate()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            return new FileUpdate { Name = "rules", UpdateLocation = UpdateLocation.Network, LocalDirectory = dir, PrimaryFile = new FileInformation { FileName = "absent.dat" }, DestinationFileName = dir + "target/rules.dat" };
        }

        [Fact]
        public void PushRoundWithoutPushAppCountsAFailedAttempt()
        {
            var manager = new PushManager(new UpdateInstaller());
            bool attemptFailed = false;
            manager.PushAttemptFail += (s, e) => attemptFailed = true;

            Assert.Equal(Torlalor.UpdateManager.UpdateManagerConstants.UndefinedPushFrequency, PushRound(manager, false));
            Assert.True(attemptFailed);
        }

        [Fact]
        public void PushRoundReportsTheUpdateThatFailsToInstall()
        {
            var app = App(MissingFileUpdate());

            PushRound(new PushManager(new UpdateInstaller()), true);

            Assert.Equal(new[] { "rules" }, app.Failed);
            Assert.True(app.SomeFailed);
        }

        [Theory]
        [InlineData(true)]  // the update manager is installing updates itself
        [InlineData(false)] // the user postpones the push updates
        public void LockedOrPostponedPushRoundInstallsNothingAndWaits(bool locked)
        {
            var app = App(MissingFileUpdate(), locked ? DialogResult.OK : DialogResult.Cancel);
            var manager = new PushManager(new UpdateInstaller());
            if (locked)
                Assert.True(manager.LockUpdates());
            TimeSpan? delay = null;
            manager.PushDelayRequested += (s, e) => delay = e.Delay;

            PushRound(manager, true);

            Assert.Equal(TimeSpan.FromMinutes(PushManager.PushSchedulerDelayTime), delay);
            Assert.Empty(app.Installing);
        }
    }
}
