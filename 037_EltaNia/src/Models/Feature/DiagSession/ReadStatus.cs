using Common.Models;
using DiagnosticsDataStore;
using MetadataServices.Models;

namespace EltaNia.Models.Feature.DiagSession
{
    /// <summary>
    /// The numeric values are explicit and ordered from no data to all data, so they can be
    /// compared or stored as numbers.
    /// </summary>
    public enum ReadStatus
    {
        Failure = 0, //Read NA (read failure)
        PartiallySuccess = 1, //Read some (partial read success)
        Success = 2 //Read all (complete read success)
    }
}
