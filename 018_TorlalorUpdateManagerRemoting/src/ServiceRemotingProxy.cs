using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// Base class for proxies to the background service. All derived proxies share one IPC channel,
    /// which is closed when the last registered instance is cleaned up.
    /// </summary>
    internal abstract class ServiceRemotingProxy : DisposableObject
    {
        private static readonly object _lockProviders = new object();
        private static IpcChannel s_ipcChannel;
        /// <summary>
        /// Derived constructors are responsible for adding themselves to this list. The base class
        /// never adds to it.
        /// </summary>
        private static List<ServiceRemotingProxy> s_providers;

        /// <summary>
        /// Add and Remove from derived classes run inside the lock; Add creates the list when there
        /// is none, and Cleanup checks the count inside the same lock.
        /// </summary>
        protected static class Providers
        {
            public static void Add(ServiceRemotingProxy provider)
            {
                lock (_lockProviders)
                {
                    if (s_providers == null)
                        s_providers = new List<ServiceRemotingProxy>();
                    s_providers.Add(provider);
                }
            }

            public static void Remove(ServiceRemotingProxy provider)
            {
                lock (_lockProviders)
                    s_providers?.Remove(provider);
            }
        }

        /// <summary>
        /// A derived class must remove itself before calling this method, or the count never
        /// reaches zero and the channel stays open.
        /// </summary>
        protected override void Cleanup()
        {
            lock (_lockProviders)
            {
                // Close the channel when all objects are closed.
                if (s_providers != null && s_providers.Count == 0)
                {
                    if (s_ipcChannel != null)
                        CloseChannel();
                    s_providers = null;
                }
            }
        }

        /// <summary>
        /// Opens the shared channel when none is open. Derived classes bind their remote object
        /// after calling this method.
        /// </summary>
        public virtual void Initialize()
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (s_ipcChannel == null)
                OpenChannel();
        }

        /// <summary>
        /// Does nothing when no channel is open, so repeated calls are harmless.
        /// </summary>
        public static void CloseChannel()
        {
            if (s_ipcChannel != null)
            {
                Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage(LogMessagesLevel.Level4, Resources.UPDIpcChannelClosing));
                s_ipcChannel.StopListening(null);
                ChannelServices.UnregisterChannel(s_ipcChannel);
                s_ipcChannel = null;
            }
        }

        /// <summary>
        /// Each proxy base class has its own channel name and port name. This lets this channel and
        /// the notification app channel be registered at the same time.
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
                    {"name", RemotingConstants.ClientChannelName},
                    // 2) Specify a name for the port.
                    {"portName", RemotingConstants.ClientPortName},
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
    }
}
