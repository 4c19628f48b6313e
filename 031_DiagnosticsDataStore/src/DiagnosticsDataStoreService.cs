using Applications.Core;
using Common;
using Common.GenericTypes;
using Common.Models;
using MetadataServices;
using MetadataServices.Models;
using MetadataServices.Services;
using Newtonsoft.Json;
using SecurityServices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using WebServices;

namespace DiagnosticsDataStore
{
    /// <summary>
    /// Main service class responsible for managing diagnostics data.
    /// </summary>
    /// <remarks>
    /// This service provides the following key functionalities:
    /// 1. Manages client registration and unregistration for diagnostics data storage.
    /// 2. Handles the add/get and delete records from the data store.
    /// 3. Checks for internet connectivity to determine whether to push or retain data
    ///    (when applicable, based on SynchronizationPolicies)
    /// 4. Runs asynchronous tasks to push records to the registered client(s)
    ///    via PushToCloudAsync when internet connectivity is available.
    /// 5. Implements retry logic for failed record pushes to handle errors that occur.
    /// 6. Provides proper disposal of data store resources and associated asynchronous
    ///    working threads.
    /// </remarks>
    /// <seealso cref="IDisposable" />
    public class DiagnosticsDataStoreService : IDisposable
    {
        // datastore service name
        private readonly string _serviceName;

        // thread used to manage internet connectivity status
        private readonly InternetConnectionChecker _connChecker;

        // maintains diagnostic records for each registered sync client
        // based on synchronization policies of the client. uses the protocols
        // and table structures managed by the MetadataServices library.
        private readonly DiagnosticDataStoreDBService _dataStore;

        // tracks clients for push operations. a dictionary of thread management
        // grouped by id of the sync client associated to the thread(s).
        private readonly ConcurrentDictionary<Guid, (
            IDiagnosticsDataSyncClient Client,
            CancellationTokenSource Cts,
            Task Task
            )> _registeredClients;

        // tracks internet connectivity
        private volatile bool _isOnline;
        private bool _disposed; // tracks whether the object has been disposed


        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsDataStoreService"/> class.
        /// </summary>
        /// <param name="context">The context containing necessary initialization parameters.</param>
        /// <exception cref="ArgumentNullException">Thrown when the context parameter is null.</exception>
        /// <remarks>
        /// This constructor performs the following initialization tasks:
        /// 1. Validates the input context.
        /// 2. Initializes the registered client dictionary.
        /// 3. Sets up the internet connection checker and its event handler.
        /// 4. Determines the initial online status.
        /// 5. Initializes the data store.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DiagnosticsDataStoreService(DiagnosticsDataStoreContext context)
        {
            _serviceName = "DiagnosticsDataStoreService";
            string methodName = nameof(DiagnosticsDataStoreService);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The dictionary exists before any registration can happen. The store is opened last,
            // so a failure in the connection checker leaves no open store.
            _registeredClients = new();

            _connChecker = new InternetConnectionChecker();
            _connChecker.ConnectionStatusChanged += OnConnectionStatusChanged;
            // The connectivity check blocks construction until it completes, with 3000 passed to
            // it. The handler is attached beforehand so later status changes update the flag.
            _isOnline = _connChecker.IsConnectedToInternet(3000).Result;

            _dataStore = new(
                context.WorkingDirectoryPath,
                context.DatabaseFileName
                );
            // Once the store is open, later changes reach OnConnectionStatusChanged from the
            // checker's monitoring thread.
            _connChecker.StartMonitoringConnectivity(5000, 3000);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
        }

        /// <summary>
        /// Asynchronously closes the data store and cleans up all resources.
        /// </summary>
        /// <returns>A Task representing the asynchronous operation.</returns>
        /// <remarks>
        /// This method performs the following steps:
        /// 1. Cancels all client tasks
        /// 2. Waits for all client tasks to complete
        /// 3. Detaches from the connection checker
        /// 4. Disposes of the data store
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task CloseDataStoreAsync()
        {
            string methodName = nameof(CloseDataStoreAsync);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));

            // All loops are cancelled first so they wind down in parallel, and are then awaited
            // together.
            foreach (var kvp in _registeredClients)
            {
                kvp.Value.Cts.Cancel();
            }

            // Entries are not removed here, so the dictionary still lists the stopped clients
            // afterwards.
            try
            {
                await Task.WhenAll(_registeredClients.Values.Select(v => v.Task).ToArray());
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"{ex}", _serviceName, methodName));
            }

            // The handler is detached before the store is disposed, so connectivity events
            // arriving during shutdown no longer touch this instance.
            _connChecker.ConnectionStatusChanged -= OnConnectionStatusChanged;

            // The store is disposed only after every loop has finished, because the loops read and
            // write it.
            _dataStore.Dispose();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
        }

        /// <summary>
        /// Registers a new diagnostics data synchronization client.
        /// </summary>
        /// <param name="client">The diagnostics data synchronization client to register.</param>
        /// <param name="authToken">The authentication token for the client.</param>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's credentials.
        /// 2. Removes any existing client registrations with the same ID.
        /// 3. Creates a new cancellation token source for the client.
        /// 4. Starts a new asynchronous task for client synchronization.
        /// 5. Adds the new client registration to the dictionary.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterClient(
            IDiagnosticsDataSyncClient client,
            AuthToken authToken
            )
        {
            string methodName = nameof(RegisterClient);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            // When verification fails, the client is not checked for null and nothing is
            // registered. The call returns silently.
            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                if (client == null)
                {
                    throw new ArgumentNullException(nameof(client));
                }

                // Any earlier loop for the same client ID is removed, cancelled and awaited before
                // the new one starts. This path therefore never runs two sync loops for one ID at
                // the same time.
                if (_registeredClients.TryRemove(
                    client.ClientID,
                    out var existing)
                    )
                {
                    existing.Cts.Cancel();
                    try
                    {
                        // Wait rethrows the loop's end state wrapped in an AggregateException.
                        // This includes a cancellation during Task.Delay. It is logged, so
                        // re-registration still goes ahead.
                        existing.Task.Wait();
                    }
                    catch (Exception ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"{client}: {ex}", _serviceName, methodName));
                    }
                }

                var cts = new CancellationTokenSource();

                // The token is also passed to Task.Run, so if it is cancelled before the task
                // starts, the loop body never runs.
                var task = Task.Run(() => ClientSyncLoopAsync(client, cts.Token), cts.Token);

                // The entry is stored only after the task has started, so shutdown and unregister
                // always find a task to cancel and await.
                _registeredClients[client.ClientID] = (client, cts, task);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
        }

        /// <summary>
        /// Unregisters a diagnostics data synchronization client.
        /// </summary>
        /// <param name="client">The client to unregister.</param>
        /// <param name="authToken">The authentication token for the client.</param>
        /// <remarks>
        /// This method validates the caller's credentials and delegates to UnregisterClientById
        /// if validation succeeds. The client's ID is used to identify the client to unregister.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnregisterClient(
            IDiagnosticsDataSyncClient client,
            AuthToken authToken
            )
        {
            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                // A null client maps to Guid.Empty. This is then looked up like any other ID and
                // removes nothing unless an entry exists under that key.
                UnregisterClientById(client?.ClientID ?? Guid.Empty, authToken);
            }
        }

        /// <summary>
        /// Unregisters a diagnostics data synchronization client by its unique identifier.
        /// </summary>
        /// <param name="clientId">The unique identifier of the client to unregister.</param>
        /// <param name="authToken">The authentication token for the client.</param>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's authentication token
        /// 2. Attempts to remove the client's registration
        /// 3. If removed, cancels the client's synchronization loop
        /// 4. Waits for the client's task to complete
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnregisterClientById(Guid clientId, AuthToken authToken)
        {
            string methodName = nameof(UnregisterClientById);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "clientId", Value = clientId, Type = Conversions.SystemGuidType},
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                // TryRemove ensures that only one caller cancels and waits on a given loop, even
                // when unregister calls race.
                if (_registeredClients.TryRemove(clientId, out var entry))
                {
                    entry.Cts.Cancel();
                    try
                    {
                        // This blocks the caller until the loop has stopped. A loop cancelled
                        // mid-delay ends as cancelled, which surfaces here and is logged.
                        entry.Task.Wait();
                    }
                    catch (Exception ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"{clientId}: {ex}", _serviceName, methodName));
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
        }

        /// <summary>
        /// Asynchronously adds a new diagnostics data record to the data store.
        /// </summary>
        /// <param name="record">The diagnostics data record to add.</param>
        /// <param name="authToken">The authentication token to verify the caller's permissions.</param>
        /// <returns>True if the record was successfully added, false otherwise.</returns>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's credentials
        /// 2. Validates that the record is not null
        /// 3. Attempts to add the record to the data store
        /// 4. Returns the success status of the operation
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> AddDiagnosticsDataRecord(DiagnosticsDataRecord record, AuthToken authToken)
        {
            string methodName = nameof(AddDiagnosticsDataRecord);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument() { Name = "record", Value = record, Type = Conversions.MetadataServicesModelsDiagnosticsDataRecordType },
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                // The null check happens only after verification, so an unverified caller gets
                // false even for a null record.
                if (record == null)
                {
                    throw new ArgumentNullException(nameof(record));
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
                // The store call runs on a pool thread so the caller can await it. Its result is
                // returned unchanged.
                return await Task.Factory.StartNew(() => _dataStore.AddRecord(record));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            return false;
        }

        /// <summary>
        /// Retrieves diagnostics data records for a specific client from the data store.
        /// </summary>
        /// <param name="clientId">The unique identifier of the client whose records are being retrieved.</param>
        /// <param name="authToken">The authentication token to verify the caller's permissions.</param>
        /// <returns>An enumerable collection of DiagnosticsDataRecord objects, or an empty collection if the caller's credentials are not verified.</returns>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's credentials 
        /// 2. Retrieves the records from the data store if the caller is verified
        /// 3. Returns an empty collection if the caller cannot be verified
        /// 4. Logs all relevant parameters and operations
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<DiagnosticsDataRecord> GetDiagnosticsDataRecords(Guid clientId, AuthToken authToken)
        {
            string methodName = nameof(GetDiagnosticsDataRecords);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument() { Name = "clientId", Value = clientId, Type = Conversions.SystemGuidType},
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
                // The store's sequence is returned as is, so any deferred work happens when the
                // caller enumerates it.
                return _dataStore.GetRecords(clientId);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            return Enumerable.Empty<DiagnosticsDataRecord>();
        }

        /// <summary>
        /// Retrieves a specific diagnostics data record for a given client.
        /// </summary>
        /// <param name="clientId">The unique identifier of the client whose record is being retrieved.</param>
        /// <param name="recordId">The unique identifier of the diagnostics record to retrieve.</param>
        /// <param name="authToken">The authentication token to verify the caller's permissions.</param>
        /// <returns>The requested DiagnosticsDataRecord if found and authorized, or null if the caller is not authorized.</returns>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's authentication token
        /// 2. Retrieves the record from the data store if authorized
        /// 3. Returns null if the caller is not authorized
        /// 4. Logs all relevant parameters and operations
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DiagnosticsDataRecord GetDiagnosticsDataRecord(
            Guid clientId,
            System.Ulid recordId,
            AuthToken authToken
            )
        {
            string methodName = nameof(GetDiagnosticsDataRecord);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument() { Name = "clientId", Value = clientId, Type = Conversions.SystemGuidType},
                    new Argument() { Name = "recordId", Value = recordId, Type = Conversions.SystemUlidType},
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
                return _dataStore.GetRecord(clientId, recordId);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            // A null return can mean either an unverified caller or, depending on the store, a
            // missing record.
            return null;
        }

        /// <summary>
        /// Deletes a specific diagnostics data record for a given client if the caller is verified.
        /// </summary>
        /// <param name="clientId">The unique identifier of the client whose record is being deleted.</param>
        /// <param name="recordId">The unique identifier of the diagnostics record to delete.</param>
        /// <param name="authToken">The authentication token to verify the caller's permissions.</param>
        /// <returns>True if the record was deleted, false if the caller is not authorized or the record doesn't exist.</returns>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's authentication token
        /// 2. Attempts to delete the record if the caller is authorized
        /// 3. Returns false if the caller is not authorized
        /// 4. Logs all relevant parameters and operations
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DeleteDiagnosticsRecordForClient(Guid clientId, System.Ulid recordId, AuthToken authToken)
        {
            string methodName = nameof(DeleteDiagnosticsRecordForClient);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument() { Name = "clientId", Value = clientId, Type = Conversions.SystemGuidType},
                    new Argument() { Name = "recordId", Value = recordId, Type = Conversions.SystemUlidType},
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
                return _dataStore.DeleteRecordForClient(clientId, recordId);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            return false;
        }

        /// <summary>
        /// Updates an existing diagnostics data record in the data store.
        /// </summary>
        /// <param name="updatedRecord">The diagnostics data record containing the updated values.</param>
        /// <param name="authToken">The authentication token to verify the caller's permissions.</param>
        /// <returns>True if the record was successfully updated, false if the caller is not authorized.</returns>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's authentication token
        /// 2. Attempts to update the record if the caller is authorized
        /// 3. Returns false if the caller is not authorized
        /// 4. Logs all relevant parameters and operations
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool UpdateDiagnosticsRecord(DiagnosticsDataRecord updatedRecord, AuthToken authToken)
        {
            string methodName = nameof(UpdateDiagnosticsRecord);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument() { Name = "updatedRecord", Value = updatedRecord, Type = Conversions.MetadataServicesModelsDiagnosticsDataRecordType},
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
                // The record is passed through without a null check here, so null handling rests
                // with the store.
                return _dataStore.UpdateRecord(updatedRecord);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            return false;
        }

        /// <summary>
        /// Deletes all diagnostics records for a specific client.
        /// </summary>
        /// <param name="clientId">The unique identifier of the client whose records should be deleted.</param>
        /// <param name="authToken">The authentication token to verify the caller's permissions.</param>
        /// <returns>True if the records were successfully deleted, false if the caller is not authorized.</returns>
        /// <remarks>
        /// This method performs the following operations:
        /// 1. Verifies the caller's authentication token
        /// 2. Attempts to delete the records if the caller is authorized
        /// 3. Returns false if the caller is not authorized
        /// 4. Logs all relevant parameters and operations
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DeleteAllDiagnosticsRecordsForClient(Guid clientId, AuthToken authToken)
        {
            string methodName = nameof(DeleteAllDiagnosticsRecordsForClient);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>()
                {
                    new Argument() { Name = "clientId", Value = clientId, Type = Conversions.SystemGuidType},
                    new Argument() { Name = "authToken", Value = authToken, Type = Conversions.SecurityAuthTokenType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName, args));
            }

            if (DDSRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
                return _dataStore.DeleteAllRecordsForClient(clientId);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Empty, _serviceName, methodName));
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConnectionStatusChanged(
            object sender,
            InternetStateChangedEventArgs e
            )
        {
            // This only stores the latest state. Sync loops notice it at their next check, which
            // is at most about one second later while offline.
            _isOnline = e.IsConnected;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task ClientSyncLoopAsync(
            IDiagnosticsDataSyncClient client,
            CancellationToken cancellationToken
            )
        {
            string methodName = $"{nameof(ClientSyncLoopAsync)}";
            // The ID is captured once, so every store call in this loop uses the same key for the
            // lifetime of the loop.
            var clientId = client.ClientID;
            // A client that supplies no policies gets default SynchronizationPolicies, so the code
            // below never dereferences null.
            SynchronizationPolicies policies = client.SynchronizationPolicies ?? new SynchronizationPolicies();

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "client", Value = client, Type = Conversions.MetadataServicesInterfacesIDiagnosticsDataSyncClientType}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, string.Format("{0}: {1}", Conversions.MsgTraceProcessing, clientId), _serviceName, methodName, args));
            }

            while (!cancellationToken.IsCancellationRequested)
            {
                // While offline, the loop polls the flag once a second instead of querying the
                // store. The flag is volatile, so a change made by the connection event is seen
                // here without a lock.
                if (!_isOnline)
                {
                    // back off on checking internet connectivity
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                    continue;
                }
                // Only records whose StorageType is non-zero and whose IsPushedToCloud casts to
                // CloudStatus.Failed are picked up here. Records in any other cloud status are
                // never pushed by this loop.
                var unsynced = _dataStore.GetRecords(clientId).Where(
                    o => 
                    o.StorageType != 0 &&
                    ((CloudStatus)o.IsPushedToCloud) == CloudStatus.Failed).ToList();
                // If nothing is pending, the loop sleeps one sync cycle. Cancellation during any
                // Task.Delay throws, so the loop then ends as canceled rather than reaching the
                // closing trace line.
                if (!unsynced.Any())
                {
                    await Task.Delay((int)policies.SyncCycleTimeMs, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                foreach (var record in unsynced)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // A negative MaxRetries means retry without limit. Otherwise the loop makes
                    // MaxRetries + 1 attempts: one first try plus the retries. For example,
                    // MaxRetries 2 gives attempts 1, 2 and 3. MaxRetries 0 gives a single attempt.
                    int maxRetries = policies.MaxRetries < 0 ? int.MaxValue : policies.MaxRetries;
                    int attempt = 0;
                    PushResult result = null;

                    // The loop ends on the first success, on cancellation, or once attempt passes
                    // maxRetries. The token is checked before every attempt, so a cancel request
                    // never starts a new push.
                    while (attempt <= maxRetries && !cancellationToken.IsCancellationRequested)
                    {
                        attempt++;
                        try
                        {
                            result = await client.PushToCloudAsync(record).ConfigureAwait(false);
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Push failed record {record.ID} on client {clientId}: {ex}", _serviceName, methodName));
                        }

                        // A null result counts as a failure, whether the push threw or returned
                        // null.
                        if (result?.Success == true)
                        {
                            break;
                        }

                        // The failure details are written back on every failed attempt, not only
                        // the last one. Json.NET turns a null result into the text "null".
                        _dataStore.MarkRecordAsFailed(clientId, record.ID, JsonConvert.SerializeObject(result, Formatting.Indented));
                        // No delay follows the final attempt. The counter has already passed
                        // maxRetries, so the record's outcome is handled at once.
                        if (attempt <= maxRetries)
                        {
                            // A SyncCycleTimeMs of 0 would make retries run back to back, so
                            // retries fall back to 5000 ms instead. The idle and end-of-cycle
                            // delays use SyncCycleTimeMs unchanged.
                            int retryDelay = (int)policies.SyncCycleTimeMs;
                            if (retryDelay == 0)
                            {
                                retryDelay = 5000;
                            }

                            await Task.Delay(retryDelay, cancellationToken).ConfigureAwait(false);
                        }
                    }

                    // Only a successful push changes the record's state. CloudBound records stay
                    // in the store marked as pushed. OffBoard records are deleted. Any other
                    // storage type is left as it was.
                    if (result?.Success == true)
                    {
                        if (((TransmitTypes)record.StorageType) == TransmitTypes.CloudBound)
                        {
                            // mark record as synced
                            _dataStore.MarkRecordAsPushed(clientId, record.ID);
                        }
                        else if (((TransmitTypes)record.StorageType) == TransmitTypes.OffBoard)
                        {
                            // remove record from the store
                            _dataStore.DeleteRecordForClient(clientId, record.ID);
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Push permanently failed for record {record.ID} after {attempt} attempts.", _serviceName, methodName));
                    }

                    // This resets the result so that the next record starts with no outcome from
                    // the record before it.
                    result = null;
                }

                // After a pass over all pending records, the loop waits one sync cycle before
                // querying the store again. Records that failed permanently in this pass are still
                // in Failed status, so they are picked up again on the next pass.
                await Task.Delay((int)policies.SyncCycleTimeMs, cancellationToken).ConfigureAwait(false);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, $"{Conversions.MsgTraceProcessing}: {clientId}", _serviceName, methodName));
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="DiagnosticsDataStoreService"/> class.
        /// </summary>
        /// <remarks>
        /// This method performs SuppressFinalize to prevent the finalizer from running
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="DiagnosticsDataStoreService"/> and optionally disposes of the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        /// <remarks>
        /// This method implements the Dispose Pattern. When disposing is true, it performs the following cleanup tasks:
        /// 1. Closes the data store and cancels all client tasks
        /// 2. Disposes of the internet connection checker
        /// The method ensures that the object is not disposed more than once by tracking the disposal state.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls no-ops.
            if (_disposed) return;

            // Shutdown blocks on the async close, so the sync loops and the store are finished
            // before the connection checker is disposed.
            if (disposing)
            {
                // cancel associated threads and dispose resourcres
                CloseDataStoreAsync().GetAwaiter().GetResult();

                _connChecker?.Dispose();
            }

            // The flag is set only after cleanup has returned. If the close throws, a later
            // Dispose call tries again.
            _disposed = true;
        }
    }
}
