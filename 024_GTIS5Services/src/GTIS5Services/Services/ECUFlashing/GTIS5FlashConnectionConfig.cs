/*
 * Extends the base flash connection config with an ODX-F path. The path is set once in the
 * constructor, with no null check, and cannot be changed afterwards.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;

namespace GTIS5Services.Services.ECUFlashing
{
    public class GTIS5FlashConnectionConfig : ECUFlashConnectionConfig
    {
        public string ODXFPath
        {
            get;
        }

        public GTIS5FlashConnectionConfig(string odxfPath)
        {
            ODXFPath = odxfPath;
        }
    }
}
