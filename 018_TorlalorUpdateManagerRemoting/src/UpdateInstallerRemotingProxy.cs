using System;
using System.Runtime.Remoting;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// Client-side wrapper around the installer object in the service. Every call first fails fast
    /// on disposal and then on a stopped service, and only then crosses the IPC channel.
    /// </summary>
    internal sealed class UpdateInstallerRemotingProxy : ServiceRemotingProxy, IUpdateInstaller
    {
        private IUpdateInstaller _underlyingProxy;

        public UpdateInstallerRemotingProxy()
        {
            // add this remoting proxy to our collection for tracking purposes
            // (it will be automatically removed when it is disposed since it derives from ServiceRemotingProxy)
            // (but since this is an IDisposable object we need to explicitly dispose it if the client doesn't)
            try
            {
                // If adding to the collection throws, the failure is only logged and construction
                // still succeeds.
                Providers.Add(this);
            }
            catch (Exception ex)
            {
                // The message logged here is the collection-removal failure one, even though this
                // path follows a failed add.
                Logger.DefaultInstance.TryLog(this, LogMessages.GetLogMessage(InstallerMessages.Log_ObjectRemoveFromObjectCollectionFailure));
            }
        }

        protected override void Cleanup()
        {
            try
            {
                // Removal sits in try/finally so that base cleanup still runs if removal throws.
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

            // Activator.GetObject builds a transparent proxy without contacting the service. A
            // wrong URI or a dead service shows up only on the first member call.
            _underlyingProxy = (IUpdateInstaller)Activator.GetObject(typeof(IUpdateInstaller), RemotingConstants.UpdateInstallerUri);
        }

        public UpdateResult InstallUpdate(Update update, out int returnCode)
        {
            if(Disposed) throw new ObjectDisposedException(GetType().Name);

            // The service state is checked again on every call, because it can stop after the
            // proxy was handed out.
            if (!RemotingProvider.IsServiceRunning())
            {
                throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
            }
            // The service assigns returnCode; on a remoting failure the exception propagates and
            // no result is returned.
            return (_underlyingProxy.InstallUpdate(update, out returnCode));            
        }

        
        /// <summary>
        /// Call on the service to start a self update, with the update and the client procID.
        /// </summary>
        public bool StartSelfUpdate(Update update, int procId)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);

            if (!RemotingProvider.IsServiceRunning())
            {
                throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
            }
            return (_underlyingProxy.StartSelfUpdate(update,procId));
        }

        
        /// <summary>
        /// Tells the service that the self update has completed, passing the file name to delete and the client procID.
        /// </summary>
        /// <param name="selfUpdateFilenameToDelete"></param>
        /// <param name="procId"></param>
        public bool OnSelfUpdateCompleted(string selfUpdateFilenameToDelete, int procId)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);

            if (!RemotingProvider.IsServiceRunning())
            {
                throw new ServiceNotRunningErrorException(RemotingErrors.ServiceNotRunning);
            }
            return (_underlyingProxy.OnSelfUpdateCompleted(selfUpdateFilenameToDelete,procId));
        }
    }


}
