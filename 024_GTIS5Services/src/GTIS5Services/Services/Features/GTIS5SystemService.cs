/*
 * Sets up the system-level service over a comm service. It adds a feature service factory rooted
 * at the working directory and a data service that combines the comm service's metadata with
 * system metadata read from the base directory.
 */
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using GTIS5Services.Factory;

namespace GTIS5Services.Services.Features
{
    public class GTIS5SystemService : SystemService
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public GTIS5SystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup)
            : base(commService)
        {
            _featureFactory = new GTIS5FeatureServiceFactory(workingDir);
            // Uses _commService after the base constructor has run.
            var systemMetadataService = new AcceleraSystemMetadataService(baseDir, _commService.MetadataService);
            _dataService = new GTIS5DataService(_commService, _commService.MetadataService, unitGroup, systemMetadataService);
        }
    }
}
