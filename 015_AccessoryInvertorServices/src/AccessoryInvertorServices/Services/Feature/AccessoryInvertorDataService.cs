/*
 * UDS data service for the accessory invertor that adds no behaviour and passes the comm service,
 * metadata service and unit group straight to UDSDataService.
 */
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature;
using EltaNia.Services;
using BaseServices.Models;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace AccessoryInvertorServices.Services.Feature
{
    public class AccessoryInvertorDataService : UDSDataService
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
    public AccessoryInvertorDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
      : base(service, metadataService, unitGroup)
    {
    }
    }
}
