/*
 * Wraps a diagnostics data store service in the background service lifecycle used by diagnostic
 * sessions. The constructor copies the database file name and working directory into one store
 * context. Every Start reuses that context to build a fresh DiagnosticsDataStoreService on a
 * thread-pool thread, and Stop closes that store asynchronously. IsRunning is true only after a
 * Start succeeded and before the next Stop. Failures in Start or Stop are logged rather than
 * thrown, and Start reports success as a bool.
 */
using EltaNia.Models;
using EltaNia.Services.DiagnosticsSession;
using BaseServices.Services.BackgroundServices;
using Common;
using Common.Models;
using DiagnosticsDataStore;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace EltaNia.Services.BackgroundServices.ZenvivanDDSBGService
{
    /// <summary>
    /// Background service for the diagnostics data store
    /// </summary>
    public class ZenvivanDDSBackgroundService : EltaNia.Services.DiagnosticsSession.IDiagnosticSessionBackgroundService,
                                                        BaseServices.Services.BackgroundServices.IBackgroundService
    {
        /// <summary>
        /// Resource string set once in the constructor and passed as the source key of every log
        /// entry this class writes.
        /// </summary>
        private readonly string SERVICE_KEY;
        /// <summary>
        /// Diagnostics data store service
        /// </summary>
        DiagnosticsDataStoreService diagnosticsDataStoreService;

        /// <summary>
        /// Diagnostics data store context
        /// </summary>
        readonly DiagnosticsDataStoreContext diagnosticsDataStoreContext;

        /// <summary>
        /// ZenvivanDDSBackgroundService service context
        /// </summary>
        public IBackgroundServiceContext Context { get; private set; }

        /// <summary>
        /// DDS Background service Type
        /// </summary>
        public Guid ServiceType { get; private set; }


        /// <summary>
        /// Provides Background service status
        /// </summary>
        public bool IsRunning { get; private set; }


        /// <summary>
        /// ZenvivanDDSBackgroundService Service Constructor
        /// </summary>
        /// <param name="context">ZenvivanDDSBGServiceContext</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZenvivanDDSBackgroundService(ZenvivanDDSBGServiceContext context)
        {
            SERVICE_KEY = EltaNiaRes.VelrelorDDSService;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, LoggerTemplate.METHOD_STARTED, SERVICE_KEY, SERVICE_KEY, null, null, null), Applications.Core.LogLevel.DEBUG);
            ServiceType = context.ServiceType;
            IsRunning = false;
            Context = context;

            // Built once and kept readonly, so every restart opens the store at the same directory
            // and file name; the strings are copied here, so later changes to the passed context's
            // properties have no effect.
            diagnosticsDataStoreContext = new DiagnosticsDataStoreContext();
            diagnosticsDataStoreContext.DatabaseFileName = context.DatabaseFileName;
            diagnosticsDataStoreContext.WorkingDirectoryPath = context.WorkingDirectoryPath;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, LoggerTemplate.METHOD_COMPLETED, SERVICE_KEY, SERVICE_KEY, null, null, null), Applications.Core.LogLevel.DEBUG);
        }

        /// <summary>
        /// Function to start ZenvivanDDSBackgroundService service
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> Start()
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, LoggerTemplate.METHOD_STARTED, SERVICE_KEY, EltaNiaRes.DDSBKGmethodStart, null, null, null), Applications.Core.LogLevel.DEBUG);
            // Calling Start while running closes the current store first, so a restart replaces it
            // instead of leaving it open beside a new one; Stop logs its own exceptions instead of
            // throwing them.
            if (IsRunning)
            {
                await Stop();
            }
            try
            {
                // The store service constructor runs on a thread-pool thread, and any exception it
                // throws is rethrown at this await and handled by the catch below.
                await Task.Run(() => CreateNewDiagnosticDataStoreService());
                // Set only after the store service exists, so a failed construction leaves
                // IsRunning false.
                IsRunning = true;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG,
                                                        LoggerTemplate.METHOD_COMPLETED, SERVICE_KEY, EltaNiaRes.DDSBKGmethodStart,
                                                        null, new ReturnValue { Type = EltaNiaRes.boolText, Value = true }, null), Applications.Core.LogLevel.DEBUG);

            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, string.Format(LoggerTemplate.METHOD_EXCEPTION, exception), SERVICE_KEY, EltaNiaRes.DDSBKGmethodStart, null, null, null), Applications.Core.LogLevel.ERROR);
                diagnosticsDataStoreService = null;
                IsRunning = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to stop ZenvivanDDSBackgroundService service
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task Stop()
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, LoggerTemplate.METHOD_STARTED, SERVICE_KEY, EltaNiaRes.DDSBKGmethodStop, null, null, null), Applications.Core.LogLevel.DEBUG);
            // A repeated Stop, or a Stop before any successful Start, returns here without closing
            // anything or writing the completion log entry.
            if (!IsRunning)
            {
                return;
            }
            try
            {
                if (diagnosticsDataStoreService != null)
                {
                    // The close must finish before IsRunning turns false; on success the field
                    // keeps the closed instance until the next Start replaces it.
                    await diagnosticsDataStoreService.CloseDataStoreAsync();
                }

                IsRunning = false;
            }
            catch (Exception exception)
            {
                // A failed close is logged and swallowed, and the service is still marked stopped
                // with its store reference dropped, so the next Start builds a new store.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, string.Format(LoggerTemplate.METHOD_EXCEPTION, exception), SERVICE_KEY, EltaNiaRes.DDSBKGmethodStop, null, null, null), Applications.Core.LogLevel.ERROR);
                diagnosticsDataStoreService = null;
                IsRunning = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, LoggerTemplate.METHOD_COMPLETED, SERVICE_KEY, EltaNiaRes.DDSBKGmethodStop, null, null, null), Applications.Core.LogLevel.DEBUG);
        }

        /// <summary>
        /// Function to Create ZenvivanDDSBGService
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateNewDiagnosticDataStoreService()
        {
            // Stores the new service in the field that Stop later closes.
            diagnosticsDataStoreService = new DiagnosticsDataStoreService(diagnosticsDataStoreContext);
        }
    }
}
