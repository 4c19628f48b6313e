/*
 * Builds the ELFA3 system service by choosing a feature factory and a data service from the
 * controller's SystemId. A SystemId of "3.1" gets the V3_1 factory and a V3_1 data service that
 * also takes a system metadata service built on baseDir. Any other value gets the plain ELFA3
 * factory and ELFA3DataService.
 */
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using ELFA3Services.Factory;
using MetadataServices.Models;
using MetadataServices.Services;

namespace ELFA3Services.Services
{
    public class ELFA3SystemService : SystemService
    {
        public ELFA3SystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup)
            : base(commService)
        {
            // The check is exact, case-sensitive string equality, so any other spelling falls
            // through to the plain ELFA3 services.
            if (commService.Controller.SystemId == "3.1")
            {
                _featureFactory = new ELFA3_V3_1FeatureServiceFactory(workingDir);

                var ELFA3_V3_1SystemMetadataService = new ELFA3_V3_1SystemMetadataService(baseDir, _commService.MetadataService);

                _dataService = new ELFA3_V3_1DataService(_commService, _commService.MetadataService, unitGroup, ELFA3_V3_1SystemMetadataService);
            }
            else
            { 
                _featureFactory = new ELFA3FeatureServiceFactory(workingDir);
            
                _dataService = new ELFA3DataService(_commService, _commService.MetadataService, unitGroup);
            }

        }
    }
}
