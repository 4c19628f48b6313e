/*
 * Reuses all data access from its base service and only reports FusionConstants.SYSTEM_TYPE as its
 * system type.
 */
using CommServices.Services.Comms;
using FusionServices.Models;
using MetadataServices.Metadata;
using BaseServices.Models;
using GTIS5Services.Models;
using GTIS5Services.Services.Features;

namespace FusionServices.Services.Features
{
    public class FusionDataService : GTIS5DataService
    {
        /// <summary>
        /// Passes its arguments to the base unchanged.
        /// </summary>
        public FusionDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup) 
            : base(service, metadataService, unitGroup)
        { }

        public override string GetSystemType()
        {
            return FusionConstants.SYSTEM_TYPE;
        }
    }
}
