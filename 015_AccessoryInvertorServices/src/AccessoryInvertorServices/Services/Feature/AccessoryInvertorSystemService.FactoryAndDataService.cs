/*
 * Builds a system service whose constructor sets the inherited feature factory and data service to
 * the accessory invertor versions, giving the working directory to one and the unit group to the
 * other.
 */
using AccessoryInvertorServices.Factory;
using BaseServices.Models;
using CommServices.Services.Comms;
using BaseServices.Services;


namespace AccessoryInvertorServices.Services.Feature
{
    public class AccessoryInvertorSystemService : SystemService
    {
        public AccessoryInvertorSystemService(ICommService commService, string workingDir, UnitGroup unitGroup)
            : base(commService)
        {
            _featureFactory = new AccessoryInvertorFeatureServiceFactory(workingDir);
            // Takes both the comm service and its metadata service from the inherited _commService
            // field rather than from the commService parameter.
            _dataService = new AccessoryInvertorDataService(_commService, _commService.MetadataService, unitGroup);
        }
    }
}
