/*
 * Plain settings holder pairing a working directory path with a database file name.
 */
namespace DiagnosticsDataStore
{
    public class DiagnosticsDataStoreContext
    {
        public string WorkingDirectoryPath { get; set; }
        public string DatabaseFileName { get; set; }
    }
}
