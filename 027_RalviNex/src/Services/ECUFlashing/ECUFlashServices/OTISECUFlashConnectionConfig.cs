/*
 * Adds the serialized MLSList JSON to the flash connection config, fixed at construction.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices
{
    public class OTISECUFlashConnectionConfig : ECUFlashConnectionConfig
    {
        public OTISECUFlashConnectionConfig(string MLSList) { this.MLSList = MLSList; }

        internal string MLSList { get; }
    }
}
