/*
 * Extends the diagnostics sync client with a Guid identity and a push call that returns a bool
 * directly, not a Task.
 */
using DiagnosticsDataStore;
using System;

namespace EltaNia.Services.DiagnosticsSession
{
    public interface IDiagSessionDiagnosticsSyncClient : IDiagnosticsDataSyncClient
    {
        Guid ClientID { get; }
        bool PushToCloudAsync(MetadataServices.Models.DiagnosticsDataRecord record);
    }
}
