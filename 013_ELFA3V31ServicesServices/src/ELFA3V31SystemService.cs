/*
 * Wires an ELFA3 V3.1 system onto the base system service. It sets up a feature factory for the
 * working directory and a data service that carries a system metadata service. The work-order
 * database service inside that metadata service is built from baseDir, not workingDir.
 */
using BaseServices.Services.Connection;
using ELFA3_V3_1Services.Factory;
using CommServices.Services.Comms;
using BaseServices.Models;
using EltaNia.Services;
using EltaNia.Services.DTC;
using EltaNia.Services.Metadata;
using MetadataServices.Metadata;
using System.Runtime.CompilerServices;
using CommServices.Services.Vehicle;
using Common;
using Applications.Core;
using Common.Models;

namespace ELFA3_V3_1Services.Services
{
    public class ELFA3V31SystemService : BaseServices.Services.SystemService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3V31SystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup) : base(commService)
        {
            _featureFactory = new ELFA3_V3_1FeatureServiceFactory(workingDir);
            // The system metadata service is passed into the data service, where the workorder
            // service later reads it to get the shared work-order database service.
            ELFA3V31SystemMetadataService systemMetadataService = new ELFA3V31SystemMetadataService(baseDir, _commService.MetadataService);
            _dataService = new ELFA3_V3_1DataService(_commService, _commService.MetadataService, unitGroup, systemMetadataService);
        }
    }
}
