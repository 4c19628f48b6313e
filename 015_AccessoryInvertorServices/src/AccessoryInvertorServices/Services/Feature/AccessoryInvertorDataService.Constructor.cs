/*
 * Derives a data service from UDSDataService without adding behaviour; its constructor forwards
 * the comm service, metadata service and unit group unchanged to the base constructor.
 */
using BaseServices.Models;
using CommServices.Services.Comms;
using BaseServices.Services;
using MetadataServices.Metadata;
using EltaNia.Services;

namespace AccessoryInvertorServices.Services.Feature
{
    public class AccessoryInvertorDataService : UDSDataService
    {
        public AccessoryInvertorDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {

        }
    }
}
