/*
 * Creates feature services by feature id and keeps one instance per id. Get validates its three
 * arguments, then, while holding a lock on the cache, returns the cached service or builds a new
 * one and stores it. Only "CALIBRATION" is recognized; any other id throws.
 */
using System.Collections.Generic;
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using Common.Exceptions;
using MetadataServices.Metadata;

namespace GTIS5Services.Factory
{
    internal class GTIS5FeatureServicesRepository : BaseFeatureFactory
    {
        /// <summary>
        /// Keyed by feature id only. Every caller shares it, and access is guarded by locking on
        /// the dictionary itself.
        /// </summary>
        private Dictionary<string, IFeatureService> _featuresCache = new Dictionary<string, IFeatureService>();

        public GTIS5FeatureServicesRepository(string workingDir) : base(workingDir)
        {
        }

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new DiagnosticException(DiagnosticErrorCodes.INVALID_PARAMS, "featureId cannot be null or empty");
            }
            if (dataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.INVALID_PARAMS, "dataService cannot be null");
            }
            if (metadataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.INVALID_PARAMS, "metadataService cannot be null");
            }

            IFeatureService result = null;
            lock (_featuresCache)
            {
                // A cache hit ignores the dataService and metadataService passed in. It returns
                // the instance built with the services from the first call for that id.
                if (_featuresCache.TryGetValue(featureId, out result)) return result;

                switch (featureId)
                {
                    case "CALIBRATION":
                        result = new AcceleraSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService, null, null, null);
                        break;
                    default:
                        // An unknown id throws inside the lock, so nothing is cached for it and
                        // the same id fails again on every call.
                        throw new DiagnosticException("GTIS5FeatureServicesRepository:Get() - invalid feature type " + featureId);
                }

                if (result != null) _featuresCache.Add(featureId, result);
            }
            return result;
        }
    }
}
