/*
 * Keeps one process-wide registry of background services, at most one per ServiceType Guid, and
 * starts or stops them on request. Every read or change of the list happens under _SyncLock, while
 * the async Start and Stop calls on services are awaited after the lock is released. StartAll and
 * StopAll work on a copy of the list taken at the start, so changes made during their loops are
 * not seen by them. Each public operation writes diagnostic enter and exit messages through
 * MsgLogger.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Applications.Core;
using Common.Models;
using BaseServices.Services;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.BackgroundServices
{
    public sealed class BackgroundServiceHandler
    {
        #region Member Variables

        /// <summary>
        /// Lazy with its default thread-safety mode runs the private constructor once, even when
        /// several threads read Instance for the first time together.
        /// </summary>
        private static readonly Lazy<BackgroundServiceHandler> _Instance = new Lazy<BackgroundServiceHandler>(() => new BackgroundServiceHandler());
        /// <summary>
        /// Runtime type name, passed as the class name in every log message.
        /// </summary>
        private readonly string CLSNAME;
        /// <summary>
        /// Guarded by _SyncLock; RegisterBackgroundService keeps at most one entry per ServiceType.
        /// </summary>
        private readonly List<IBackgroundService> _Clients;
        private readonly object _SyncLock;

        #endregion

        #region Properties

        public static BackgroundServiceHandler Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _Instance.Value; }
        }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        private BackgroundServiceHandler()
        {
            _SyncLock = new object();
            _Clients = new List<IBackgroundService>();
            this.CLSNAME = $"{GetType().Name}";
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds the service only if no service with the same ServiceType is registered. A duplicate
        /// is ignored and the call still returns true without starting anything. With autoStart on
        /// a new service, the result is that service's own Start result, and the exit log is
        /// skipped on that path. Example: registering A, then another service with A's Guid and
        /// autoStart true, returns true and the second is never started.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> RegisterBackgroundService(IBackgroundService service, bool autoStart = false)
        {
            const string MTHNAME = "RegisterBackgroundService";

            if (service == null)
            {
                throw new ArgumentNullException($"[{nameof(service)}]");
            }

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DIAG))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "AutoStart", Value = autoStart, Type = "System.Boolean" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Enter", CLSNAME, MTHNAME, args), LogLevel.DIAG);
            }

            IBackgroundService addedService = null;

            lock (_SyncLock)
            {
                // The duplicate check and the add share one lock, so two concurrent registrations
                // with the same ServiceType cannot both be added.
                if (_Clients.Find(e => e.ServiceType.Equals(service.ServiceType)) == null)
                {
                    // Add the service to the list
                    _Clients.Add(service);

                    addedService = service;
                }
            }

            if (addedService != null && autoStart)
            {
                return await addedService.Start();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Exit", CLSNAME, MTHNAME, null, new ReturnValue() { Type = "System.Boolean", Value = true }), LogLevel.DIAG);

            return true;
        }

        /// <summary>
        /// Removes the service from the list under the lock, then awaits its Stop outside it. Stop
        /// is called whether or not the service is running, unlike StopAll. If Stop throws, the
        /// exception reaches the caller and the service stays removed. An unknown Guid only
        /// produces the log messages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task UnregisterClientById(Guid serviceType)
        {
            const string MTHNAME = "UnregisterClientById";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Enter", CLSNAME, MTHNAME, new List<Argument>()
                {
                    { new Argument(){ Name = "ServiceType", Value = serviceType, Type = "System.Guid"} }
                }), LogLevel.DIAG);
            }

            IBackgroundService service = null;

            lock (_SyncLock)
            {
                service = _Clients.Find(e => e.ServiceType.Equals(serviceType));

                if (service != null)
                {
                    _Clients.Remove(service);
                }
            }

            // If the service was found, stop it
            if (service != null)
            {
                await service.Stop();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Exit", CLSNAME, MTHNAME), LogLevel.DIAG);
        }

        /// <summary>
        /// Returns false when no service with that ServiceType is registered, otherwise whatever
        /// the service's Start returns. The exit message is written before Start is awaited.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> StartService(Guid serviceType)
        {
            const string MTHNAME = "StartService";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Enter", CLSNAME, MTHNAME, new List<Argument>()
                {
                    { new Argument(){ Name = "ServiceType", Value = serviceType, Type = "System.Guid"} }
                }), LogLevel.DIAG);
            }

            IBackgroundService service = null;

            lock (_SyncLock)
            {
                service = _Clients.Find(e => e.ServiceType.Equals(serviceType));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Exit", CLSNAME, MTHNAME), LogLevel.DIAG);

            if (service != null)
            {
                return await service.Start();
            }

            return false;
        }

        /// <summary>
        /// Stops the matching service but leaves it registered, so StartService can start it again;
        /// an unknown Guid is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task Stop(Guid serviceType)
        {
            const string MTHNAME = "Stop";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DIAG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Enter", CLSNAME, MTHNAME, new List<Argument>()
                {
                    { new Argument(){ Name = "ServiceType", Value = serviceType, Type = "System.Guid"} }
                }), LogLevel.DIAG);
            }

            IBackgroundService service = null;

            lock (_SyncLock)
            {
                service = _Clients.Find(e => e.ServiceType.Equals(serviceType));
            }

            if (service != null)
            {
                await service.Stop();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Exit", CLSNAME, MTHNAME), LogLevel.DIAG);
        }

        /// <summary>
        /// Starts all services
        /// </summary>
        /// <returns>Ids of services that failed to start</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<List<Guid>> StartAll()
        {
            const string MTHNAME = "StartAll";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Enter", CLSNAME, MTHNAME), LogLevel.DIAG);

            var result = new List<Guid>();

            // Get a copy of the client list
            List<IBackgroundService> clients;
            lock (_SyncLock)
            {
                // The copy lets the loop await without holding the lock, and concurrent
                // registrations cannot invalidate the enumeration.
                clients = new List<IBackgroundService>(this._Clients);
            }

            // Services start one at a time in registration order, each awaited before the next.
            // Example: if A returns true, B false and C true, the result holds only B's
            // ServiceType. An exception from Start ends the loop and reaches the caller, leaving
            // later services unstarted.
            foreach (var client in clients)
            {
                if (!await client.Start())
                {
                    result.Add(client.ServiceType);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Exit", CLSNAME, MTHNAME), LogLevel.DIAG);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task StopAll()
        {
            const string MTHNAME = "StopAll";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Enter", CLSNAME, MTHNAME), LogLevel.DIAG);

            // Get a copy of the client list
            List<IBackgroundService> clients;
            lock (_SyncLock)
            {
                clients = new List<IBackgroundService>(this._Clients);
            }

            foreach (var client in clients)
            {
                // Only services reporting IsRunning are stopped. Any exception from Stop is
                // swallowed, so one failing service does not keep the rest from being stopped.
                if (client.IsRunning)
                {
                    try
                    {
                        await client.Stop();
                    }
                    catch { }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DIAG, "Exit", CLSNAME, MTHNAME), LogLevel.DIAG);
        }

        /// <summary>
        /// Empties the registry without stopping any service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ClearAll()
        {
            lock (_SyncLock)
            {
                _Clients.Clear();
            }
        }

        /// <summary>
        /// Reset handler by stopping and removing all services
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Reset()
        {
            // Task.Run runs StopAll on the thread pool, so its continuations do not need the
            // calling thread while it blocks here. GetAwaiter().GetResult() rethrows the original
            // exception rather than an AggregateException.
            Task.Run(() => StopAll()).GetAwaiter().GetResult();
            // The list is cleared only after StopAll has finished with every running service.
            lock (_SyncLock)
            {
                _Clients.Clear();
            }
        }

        #endregion
    }
}
