/*
 * Holds synchronization settings, with the constructor setting retries to -1 and the cycle time to
 * 2000 ms.
 */
namespace DiagnosticsDataStore
{
    public class SynchronizationPolicies
    {
        public SynchronizationPolicies()
        {
            MaxRetries = -1;
            SyncCycleTimeMs = 2000;
        }
        public int MaxRetries { get; set; }
        public uint SyncCycleTimeMs { get; set; }

    }
}
