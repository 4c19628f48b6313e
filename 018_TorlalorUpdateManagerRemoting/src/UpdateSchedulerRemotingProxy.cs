/*
 * Wraps a remote scheduler object. Every IUpdateScheduler member first rejects use after disposal,
 * then confirms the update service is running, and only then forwards the call to a transparent
 * proxy bound to RemotingConstants.UpdateSchedulerUri. The constructor registers the instance in
 * the shared Providers collection and Cleanup removes it. Initialize must run before any member is
 * used, because it creates the remote reference. Neither check is cached, so a service stopped
 * between two calls shows up as ServiceNotRunningErrorException on the next one.
 */
using System;
using System.Runtime.Remoting;

namespace Torlalor.UpdateManager.Remoting
{
    internal sealed class UpdateSchedulerRemotingProxy : ServiceRemotingProxy, IUpdateScheduler
    {
        /// <summary>
        /// This stays null until Initialize runs. A member called on a proxy that was built but
        /// never initialized passes both checks and then throws NullReferenceException when it
        /// dereferences this field.
        /// </summary>
        private IUpdateScheduler _underlyingProxy;

        /// <summary>
        /// Registration happens at construction, before Initialize, so an instance whose Initialize
        /// throws is still in Providers until it is disposed.
        /// </summary>
        public UpdateSchedulerRemotingProxy()
        {
            // add this remoting proxy to our collection for tracking purposes
            // (it will be automatically removed when it is disposed since it derives from ServiceRemotingProxy)
            // (but since this is an IDisposable object we need to explicitly dispose it if the client doesn't)
            Providers.Add(this);
        }

        /// <summary>
        /// The removal sits in try so that base.Cleanup in the finally still runs if taking this
        /// instance out of Providers throws.
        /// </summary>
        protected override void Cleanup()
        {
            try
            {
                Providers.Remove(this);
            }
            finally
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Activator.GetObject only builds a transparent proxy for the URI and does not contact the
        /// service. A wrong URI or a service that is down is therefore detected on the first
        /// forwarded call, not here.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _underlyingProxy = (IUpdateScheduler)Activator.GetObject(typeof(IUpdateScheduler), RemotingConstants.UpdateSchedulerUri);
        }

        #region IUpdateScheduler Members

        /// <summary>
        /// Each getter is one nested conditional that tests disposal before the service. A disposed
        /// proxy throws ObjectDisposedException even when the service is also down, and the remote
        /// value is read only when both checks pass. Every getter below has the same shape.
        /// </summary>
        public Remoting.ScheduleInfo Schedule
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.Schedule
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            // The setter repeats the getter's checks as statements. The value is sent as given,
            // with no null or range check on this side.
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.Schedule = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        /// <summary>
        /// This property is read-only on this proxy, so there is no setter to forward. Each read
        /// returns whatever the remote object reports at the moment of the call.
        /// </summary>
        public bool Delayed
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.Delayed
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
        }

        /// <summary>
        /// The TimeSpan goes to the service unchecked, so a zero or negative span is left for the
        /// remote side to handle.
        /// </summary>
        public void DelayNotification(TimeSpan delayTime)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.DelayNotification(delayTime);
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        /// <summary>
        /// The guard order matches the other members: disposal, then service state, then the
        /// forwarded call. Exceptions raised by the remote call itself are not caught here.
        /// </summary>
        public void ResumeSchedule()
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.ResumeSchedule();
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        /// <summary>
        /// Each read is a separate remote round trip preceded by its own service query. Reading
        /// several of these flags in a row therefore does not give a consistent snapshot.
        /// </summary>
        public bool RestartDelayed
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.RestartDelayed
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
        }

        public bool AppRunningDelayed
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.AppRunningDelayed
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
        }

        /// <summary>
        /// This passes the TimeSpan through unchecked, as DelayNotification does, but to a
        /// different remote member.
        /// </summary>
        public void RestartDelayNotification(TimeSpan delayTime)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.RestartDelayNotification(delayTime);
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        public void AppRunningDelayNotification(TimeSpan delayTime)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.AppRunningDelayNotification(delayTime);
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        public void RestartResumeSchedule()
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.RestartResumeSchedule();
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        /// <summary>
        /// The proxy keeps no state besides the remote reference, so it has nothing local to reset
        /// here and simply forwards the call.
        /// </summary>
        public void AppRunningResumeSchedule()
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.AppRunningResumeSchedule();
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        /// <summary>
        /// The getter and setter each check the service separately. An increment such as
        /// RestartDelayedAttempts++ makes two service queries and two remote calls, and another
        /// client can change the value in between.
        /// </summary>
        public int RestartDelayedAttempts
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.RestartDelayedAttempts
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.RestartDelayedAttempts = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        /// <summary>
        /// This proxy does not change the DateTime in either direction. It does no time zone
        /// conversion and no check for a default value.
        /// </summary>
        public System.DateTime RestartDelayedFirstUpdateTime
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.RestartDelayedFirstUpdateTime
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.RestartDelayedFirstUpdateTime = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        /// <summary>
        /// Reads and writes are split into independent remote calls here, the same way as
        /// RestartDelayedAttempts.
        /// </summary>
        public int AppRunningDelayedAttempts
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.AppRunningDelayedAttempts
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.AppRunningDelayedAttempts = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        public System.DateTime AppRunningDelayedFirstUpdateTime
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.AppRunningDelayedFirstUpdateTime
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.AppRunningDelayedFirstUpdateTime = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        /// <summary>
        /// This setter and SetManualInstallationStatus below are distinct remote members. The proxy
        /// forwards each one to its own counterpart and does not route one through the other.
        /// </summary>
        public bool IsManualInstallation
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.IsManualInstallation
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.IsManualInstallation = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        public void SetManualInstallationStatus(bool isManualInstallation)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);


            if (RemotingProvider.IsServiceRunning())
            {
                _underlyingProxy.SetManualInstallationStatus(isManualInstallation);
            }
            else
            {
                throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            }
        }

        /// <summary>
        /// A false result can only come from the remote value. When the service is down, the getter
        /// throws rather than returning a default.
        /// </summary>
        public bool DefaultScheduleTypeRequired
        {
            get => Disposed
                    ? throw new ObjectDisposedException(GetType().Name)
                    : RemotingProvider.IsServiceRunning()
                        ? _underlyingProxy.DefaultScheduleTypeRequired
                        : throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
            set
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
            
            
                if (RemotingProvider.IsServiceRunning())
                {
                    _underlyingProxy.DefaultScheduleTypeRequired = value;
                }
                else
                {
                    throw new UpdateManager.Errors.ServiceNotRunningErrorException(UpdateManager.Errors.RemotingErrors.ServiceNotRunning);
                }
            }
        }

        #endregion
    }
}
