namespace DiagnosticsDataStore
{
    /// <summary>
    /// Cloud state of a record, as kept in its IsPushedToCloud column. A new record holds 0 and
    /// waits to be pushed; the store's MarkRecordAsPushed writes 1.
    /// </summary>
    public enum CloudStatus : uint
    {
        Failed = 0,
    }

    /// <summary>
    /// Sync state a data source gives a new record; the same column as <see cref="CloudStatus"/>.
    /// </summary>
    public enum DataSyncState : uint
    {
        NotInitialized = CloudStatus.Failed,
    }

    /// <summary>
    /// What happens to a record, by its StorageType column, once it is pushed. 0 keeps it local.
    /// </summary>
    public enum TransmitTypes : uint
    {
        /// <summary>Kept in the store, marked as pushed.</summary>
        CloudBound = 1,
        /// <summary>Deleted from the store.</summary>
        OffBoard = 2,
    }

    /// <summary>
    /// The kinds of data kept in the store; the same column as <see cref="TransmitTypes"/>.
    /// </summary>
    public enum DiagnosticsDataStoreType : uint
    {
        DiagSession = TransmitTypes.CloudBound,
    }
}
