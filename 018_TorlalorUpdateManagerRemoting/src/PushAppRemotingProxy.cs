/*
 * Forwards IPushApp calls over an IPC remoting channel to the remote object at
 * RemotingConstants.PushUiUri. All instances in a process share one static channel and one static
 * list of live instances. The constructor adds the instance to the list. Initialize opens the
 * channel if needed, then fetches and pings the remote proxy. Cleanup removes the instance and
 * closes the channel once the list is empty. Every interface method except ExitPushUI rejects use
 * after disposal, throws if the push application is not running, and only then calls the remote
 * object, so Initialize must run before any of them.
 */
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.UpdateModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Windows.Forms;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.Remoting
{
    internal sealed class PushAppRemotingProxy : DisposableObject, IPushApp
    {
        /// <summary>
        /// Guards s_providers. Add and Remove on the list itself run inside this lock, and so do
        /// the null checks in the constructor and Cleanup.
        /// </summary>
        private static readonly object _lockProviders = new object();
        /// <summary>
        /// One channel for the whole process, shared by every instance. The first Initialize opens
        /// it, and Cleanup of the last tracked instance closes it.
        /// </summary>
        private static IpcChannel s_ipcChannel;
        /// <summary>
        /// Holds the live instances and decides when the channel may close. It is null before the
        /// first construction and again after the last instance is cleaned up.
        /// </summary>
        private static List<PushAppRemotingProxy> s_providers;

        /// <summary>
        /// Set by Initialize; until then it is null, and every forwarding method depends on it.
        /// </summary>
        private IPushApp _provider;

        /// <summary>
        /// Only the read of the reference is locked; work done on the returned list is unguarded
        /// unless the caller already holds _lockProviders. The constructor holds that lock, and
        /// Monitor locks are reentrant, so taking the lock again here does not deadlock.
        /// </summary>
        private static List<PushAppRemotingProxy> Providers
        {
            get
            {
                lock (_lockProviders)
                    return s_providers;
            }
        }

        public PushAppRemotingProxy()
        {
            lock (_lockProviders)
            {
                // The list is created lazily here, and also after Cleanup has nulled it, so a
                // proxy created after all earlier ones were disposed starts a fresh list.
                if (s_providers == null)
                    s_providers = new List<PushAppRemotingProxy>();
                // If Add fails, the failure is logged at Level1 and construction still succeeds.
                // The instance is then untracked, so its Cleanup has nothing to remove.
                try
                {
                    Providers.Add(this);
                }
                catch
                {
                    Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(LogMessagesLevel.Level1, Resources.UPDRemotingClientAddCollectionFailed));
                }
            }
        }

        /// <summary>
        /// The count test sits in finally, so it runs even if Remove throws. With two tracked
        /// proxies, the first Cleanup leaves Count at 1 and the channel stays open. The second
        /// brings Count to 0, closes the channel and nulls the list.
        /// </summary>
        protected override void Cleanup()
        {
            lock (_lockProviders)
            {
                try
                {
                    if (s_providers != null)
                        s_providers.Remove(this);
                }
                finally
                {
                    // Close the channel when all objects are closed.
                    if (s_providers != null && s_providers.Count == 0)
                    {
                        // The channel may still be null if no tracked instance ever called
                        // Initialize, so closing is skipped.
                        if (s_ipcChannel != null)
                            CloseChannel();
                        s_providers = null;
                    }
                }
            }
        }

        public void Initialize()
        {
            // Disposal is checked before anything touches the shared channel, so a disposed proxy
            // cannot reopen a channel that Cleanup already closed.
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Only the first initialized instance opens the channel; later instances reuse the
            // registered one.
            if (s_ipcChannel == null)
                OpenChannel();

            // Activator.GetObject builds a transparent proxy locally without contacting the remote
            // side, so an unreachable endpoint is not detected here.
            _provider =
                (IPushApp)Activator.GetObject(typeof(IPushApp), RemotingConstants.PushUiUri);

            // This real round trip makes a missing or unreachable remote object fail inside
            // Initialize, not on the first later call.
            _provider.Ping();
        }

        /// <summary>
        /// Public and static, so callers can close the shared channel directly. Instances still
        /// tracked in s_providers then have no channel until Initialize opens one again.
        /// </summary>
        public static void CloseChannel()
        {
            if (s_ipcChannel != null)
            {
                Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(LogMessagesLevel.Level4, Resources.UPDIpcChannelClosing));
                // Stops the channel's listener before the channel is unregistered from
                // ChannelServices.
                s_ipcChannel.StopListening(null);
                ChannelServices.UnregisterChannel(s_ipcChannel);
                // Clearing the field lets the next OpenChannel create and register a new channel.
                s_ipcChannel = null;
            }
        }

        /// <summary>
        /// Does nothing if a channel already exists, so repeated calls register at most one channel
        /// through this field.
        /// </summary>
        public static void OpenChannel()
        {
            if (s_ipcChannel == null)
            {
                Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(LogMessagesLevel.Level4, Resources.UPDIpcChannelOpening));
                // Create a header collection to hold the new channel's configuration elements.
                var headerCollection = new Hashtable
                {
                    // Populate the channels configuration:
                    // 1) Specify a name for the channel.
                    {"name", RemotingConstants.PushUIClientChannelName},
                    // 2) Specify a name for the port.
                    {"portName", RemotingConstants.PushUIClientPortName},
                    // 3) Indicate that the channel should use secure channels to create a protected connection.
                    {"secure", RemotingConstants.UseSecureChannels},
                    // 4) Indicate that the messages must be sent through a protected connection.
                    {"protectionLevel", RemotingConstants.ProtectionLevel},
                    // 5) Indicate to not encrypt messages.
                    {"encrypt", false}
                };

                // Authorize the authenticated users group to access the channel.
                var ntAccount = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null)
                    .Translate(typeof(NTAccount)) as NTAccount;
                // The Authenticated Users well-known SID is translated to its local account name,
                // because the authorizedGroup property takes an account name rather than a SID.
                headerCollection.Add("authorizedGroup", ntAccount.Value);

                // Construct a server connection provider.
                var sinkProvider = new BinaryServerFormatterSinkProvider
                {
                    // Set a filter level to allow only basic remoting types to be deserialized.
                    TypeFilterLevel = TypeFilterLevel.Low
                };

                // Create a new IPC channel (named pipe) using this configuration.
                s_ipcChannel = new IpcChannel(headerCollection, null, sinkProvider);

                // Bind this instance of the IPC channel and begin listening for messages on it.
                ChannelServices.RegisterChannel(s_ipcChannel, false);
            }
        }

        /// <summary>
        /// Two guards run before the remote call: ObjectDisposedException if this proxy was
        /// disposed, then PushUINotRunningErrorException if RemotingProvider reports the push app
        /// is not running. The methods below repeat the same pair.
        /// </summary>
        public void Ping()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Passing this check does not rule out a remoting failure in the call after it; such
            // exceptions propagate to the caller unchanged.
            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.Ping();
        }

        public void ShowErrorDialog(int errorCode)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.ShowErrorDialog(errorCode);
        }

        public void ShowErrorReminderDialog(int errorCode)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.ShowErrorReminderDialog(errorCode);
        }

        /// <summary>
        /// Both out values are filled only by the remote call; if either guard throws, the caller's
        /// variables are not assigned.
        /// </summary>
        public void GetProxySettings(out ProxyInfo proxyInfo, out ProxyMode proxyMode)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.GetProxySettings(out proxyInfo, out proxyMode);
        }

        public bool CanCheckForUpdates()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.CanCheckForUpdates();
        }

        /// <summary>
        /// The update list is the remote method's return value, and pushFrequency is assigned
        /// through the same remote call.
        /// </summary>
        public List<Update> GetAvailablePushUpdates(out TimeSpan pushFrequency)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.GetAvailablePushUpdates(out pushFrequency);
        }

        /// <summary>
        /// The Update argument is marshalled to the remote side, and the result is the remote
        /// method's answer.
        /// </summary>
        public bool PushUpdateApplies(Update update)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.PushUpdateApplies(update);
        }

        public void CopyFromNetwork(string sourceFileName, string destinationFileName)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.CopyFromNetwork(sourceFileName, destinationFileName);
        }

        /// <summary>
        /// Returns the DialogResult produced on the remote side; postponeCount is passed through
        /// unchanged.
        /// </summary>
        public DialogResult ShowNotificationDialog(PushNotificationFormType type, Update update,
            int postponeCount)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.ShowNotificationDialog(type, update, postponeCount);
        }

        /// <summary>
        /// The bool comes straight from the remote side; this proxy keeps no record of which
        /// products were locked.
        /// </summary>
        public bool LockProduct(string productId)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.LockProduct(productId);
        }

        public void UnlockProduct(string productId)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.UnlockProduct(productId);
        }

        public bool CheckProductIsRunning(string productId)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.CheckProductIsRunning(productId);
        }

        public string GetProductName(string productId)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.GetProductName(productId);
        }

        public void ShowProductRunningDialog(string productName)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.ShowProductRunningDialog(productName);
        }

        public void CloseProductRunningDialog()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.CloseProductRunningDialog();
        }

        /// <summary>
        /// Returns whatever DialogResult the remote side reports; nothing is cached here.
        /// </summary>
        public DialogResult ProductRunningFormCancelled()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.ProductRunningFormCancelled();
        }

        public void ShowInstallDialog()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.ShowInstallDialog();
        }

        /// <summary>
        /// The installing, installed, failed and all-installed notifications pass their arguments
        /// straight through after the same two guards.
        /// </summary>
        public void OnUpdateInstalling(Update installingUpdate)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.OnUpdateInstalling(installingUpdate);
        }

        public void OnUpdateInstalled(Update installedUpdate)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.OnUpdateInstalled(installedUpdate);
        }

        public void OnUpdateInstallationFailed(Update failedUpdate)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.OnUpdateInstallationFailed(failedUpdate);
        }

        public void OnAllUpdatesInstalled(bool someFailed)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            _provider.OnAllUpdatesInstalled(someFailed);
        }

        /// <summary>
        /// Unlike the other methods, this one does not throw when the push app is not running; it
        /// skips the remote call and returns normally.
        /// </summary>
        public void ExitPushUI()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (RemotingProvider.IsPushAppRunning())
                _provider.ExitPushUI();
        }

        /// <summary>
        /// Uses the same two guards as the other forwarding methods, and the result is the remote
        /// method's answer.
        /// </summary>
        public bool IsShowHistoryEnabled(string productId)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!RemotingProvider.IsPushAppRunning())
                throw new PushUINotRunningErrorException(RemotingErrors.PushUINotRunningError);

            return _provider.IsShowHistoryEnabled(productId);
        }
    }
}
