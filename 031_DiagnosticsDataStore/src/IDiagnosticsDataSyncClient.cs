namespace DiagnosticsDataStore
{
    using System;

    /// <summary>
    /// Provides datasources clients a means to report diagnostics data for central storage
    /// </summary>
    public interface IDiagnosticsDataSyncClient
    {
        /// <summary>
        /// Gets the unique ID assigned to the client.
        /// </summary>
        Guid ClientID { get; }

        /// <summary>
        /// Contains the policies telling the data store what type of data synchronization to do with
        /// the synchronous data attached to this synchronization policy
        /// </summary>
        SynchronizationPolicies SynchronizationPolicies { get; }

        /// <summary>
        /// Pushes a record into cloud storage.
        /// </summary>
        System.Threading.Tasks.Task<PushResult> PushToCloudAsync(MetadataServices.Models.DiagnosticsDataRecord record);
    }
}
