/*
 * Remoting client for IUpdateApplication built on ServiceRemotingProxy's shared channel and
 * instance list. The constructor registers the instance, and Initialize opens the channel and
 * fetches the proxy for RemotingConstants.UpdateAppUri. The one interface method forwards only
 * after checks for disposal and for the service running.
 */
using System;
using System.Runtime.Remoting;
using System.Security.Principal;
using Torlalor.UpdateManager.Errors;
using System.Globalization;
using Torlalor.UpdateManager.Utilities;
using Torlalor.UpdateManager.Contracts;

namespace Torlalor.UpdateManager.Remoting
{
    internal sealed class UpdateApplicationRemotingProxy : ServiceRemotingProxy, IUpdateApplication
    {
        private IUpdateApplication _provider;

        public UpdateApplicationRemotingProxy()
            : base()
        {
            try
            {
                // If registration fails, it is logged at Level1 and construction continues without
                // tracking this instance.
                Providers.Add(this);
            }
            catch
            {
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(LogMessagesLevel.Level1, Resources.UPDRemotingClientAddCollectionFailed));
            }
        }

        protected override void Cleanup()
        {
            try
            {
                // Removal happens first, and the base Cleanup runs in finally, so it sees the
                // reduced count even if Remove throws.
                Providers.Remove(this);
            }
            finally
            {
                base.Cleanup();
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // No Ping follows, so an unreachable endpoint only shows up on the first
            // ResetCultureInfo call.
            _provider =
                (IUpdateApplication)Activator.GetObject(typeof(IUpdateApplication), RemotingConstants.UpdateAppUri);
        }

        public bool ResetCultureInfo(CultureInfo cultureInfo)
        {
            if (Disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // The guard checks that the service is running, not the push application.
            if (!RemotingProvider.IsServiceRunning())
                throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunningError);

            return _provider.ResetCultureInfo(cultureInfo);
        }
    }
}
