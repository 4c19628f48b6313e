using System;
using Torlalor.UpdateManager.UpdateServiceShared;

namespace Torlalor.UpdateManager.UpdateServiceHost
{
    /// <summary>
    /// Lives in the host's domain; the hosted update service calls it across its domain to ask
    /// for a restart, which it hands on as RestartRequired.
    /// </summary>
    public sealed class UpdateServiceCallbackProxy : MarshalByRefObject, IUpdateServiceCallback
    {
        public event EventHandler<RestartRequiredEventArgs> RestartRequired;

        public void OnRestartRequired(int command)
        {
            RestartRequired?.Invoke(this, new RestartRequiredEventArgs(command));
        }

        public override object InitializeLifetimeService() => null;
    }

    public class RestartRequiredEventArgs : EventArgs
    {
        public RestartRequiredEventArgs(int command)
        {
            Command = command;
        }

        /// <summary>The command that the restarted service is started with.</summary>
        public int Command { get; private set; }
    }
}
