/*
 * Builds and caches feature services for the Fusion system, keyed by feature id. Get checks that
 * the id and both services are present. Then, under a lock on the cache, it returns the stored
 * instance or creates the one matching the id and stores it. Later requests for the same id get
 * that same instance, whatever data and metadata services they pass.
 */
using Common.Exceptions;
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using MetadataServices.Metadata;
using MetadataServices.Services;
using System.Collections.Generic;

namespace FusionServices.Factory
{
    internal class FusionFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Shared by every Get call and also used as the lock object, so two threads asking for the
        /// same id at once cannot both create and add an instance.
        /// </summary>
        private Dictionary<string, IFeatureService> _servicesCache;

        public FusionFeatureServiceFactory(string workingDir) : base(workingDir)
        {
            _servicesCache = new Dictionary<string, IFeatureService>();
        }

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new DiagnosticException(DiagnosticErrorCodes.PARAMETER_IS_NULL, "Service Id");
            }
            if (dataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.PARAMETER_IS_NULL, "Data Service");
            }
            if (metadataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.PARAMETER_IS_NULL, "Metadata Service");
            }
            IFeatureService service = null;
            lock (_servicesCache)
            {
                // On a hit the cached service is returned unchanged, and the services passed in
                // this call are ignored.
                if (!_servicesCache.TryGetValue(featureId, out service))
                {
                    switch (featureId)
                    {
                        case AcceleraTextConstants.BASE_DATAPLATE_ID:
                            service = new EltaNia.Services.DataplateService(dataService, metadataService);
                            break;
                        case AcceleraTextConstants.ECA_CAL_ID:
                            // Only the calibration service receives the working directory given to
                            // this factory's constructor.
                            service = new AcceleraSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
                            break;
                        default:
                            // An unknown id throws while still inside the lock, and nothing is
                            // cached, so a later call with the same id throws again.
                            throw new DiagnosticException("Cannot create Feature Service with Id: " + featureId);
                    }
                    if (service != null)
                    {
                        _servicesCache.Add(featureId, service);
                    }
                }
            }
            return service;
        }
    }
}
