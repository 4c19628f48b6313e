using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using Torlalor.UpdateManager.Contracts;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateService;
using Xunit;

namespace UpdateManager.Tests
{
    public class RemotingTests
    {
        [Fact]
        public void ProxiesReachServiceObjectsOverIpc()
        {
            // The service side as UpdateService.OnStart publishes it, behind its prerequisites gate.
            var properties = new Hashtable
            {
                ["name"] = RemotingConstants.ServiceChannelName, ["portName"] = RemotingConstants.ServicePortName,
                ["secure"] = RemotingConstants.UseSecureChannels, ["protectionLevel"] = RemotingConstants.ProtectionLevel,
                ["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)).Value
            };
            var serverChannel = new IpcChannel(properties, null, new BinaryServerFormatterSinkProvider { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full });
            ChannelServices.RegisterChannel(serverChannel, false);
            var scheduler = new UpdateScheduler();
            RemotingServices.Marshal(scheduler, RemotingConstants.UpdateSchedulerName);
            RemotingServices.Marshal(new UpdateApplication(), RemotingConstants.UpdateAppName);
            try
            {
                RemotingProvider._runningUnderTestEnvironment = true;
                RemotingProvider._isServiceRunningTest = true;
                var schedulerProxy = RemotingProvider.GetProvider<IUpdateScheduler>();
                Assert.True(RemotingServices.IsTransparentProxy(schedulerProxy.GetType().GetField("_underlyingProxy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(schedulerProxy)));
                schedulerProxy.AppRunningDelayNotification(TimeSpan.FromHours(1));
                schedulerProxy.AppRunningDelayedAttempts = 5;
                Assert.True(scheduler.AppRunningDelayed);
                Assert.Equal(5, schedulerProxy.AppRunningDelayedAttempts);
                Assert.True(RemotingProvider.GetProvider<IUpdateApplication>().ResetCultureInfo(CultureInfo.InvariantCulture));

                RemotingProvider._isServiceRunningTest = false;
                Assert.Throws<ServiceNotRunningErrorException>(() => schedulerProxy.Delayed);
                Assert.Throws<ServiceNotRunningErrorException>(() => RemotingProvider.GetProvider<IUpdateInstaller>());
                Assert.Throws<ArgumentException>(() => RemotingProvider.GetProvider<IDisposable>());
                ((IDisposable)schedulerProxy).Dispose();
                Assert.Throws<ObjectDisposedException>(() => schedulerProxy.Delayed);
            }
            finally
            {
                RemotingProvider._runningUnderTestEnvironment = false;
                RemotingServices.Disconnect(scheduler);
                ChannelServices.UnregisterChannel(serverChannel);
            }
        }
    }
}
