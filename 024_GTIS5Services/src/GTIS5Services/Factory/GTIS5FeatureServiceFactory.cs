/*
 * Builds and caches feature services by identifier. Get checks its arguments, then, under a lock
 * on the cache, returns the instance already stored for that identifier or creates one by
 * comparing the identifier with each service's MODULEID. It stores the new instance before
 * returning it. A cached instance keeps the data and metadata services it was first built with.
 * ServiceRouter identifiers are never cached.
 */
using System;
using System.Collections.Generic;
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using Common.Exceptions;
using MetadataServices.Metadata;

namespace GTIS5Services.Factory
{
    /// <summary>
    /// GTIS5 feature service factory.
    /// </summary>
    public class GTIS5FeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Feature service dictionary.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _featureServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="GTIS5FeatureServiceFactory"/> class.
        /// </summary>
        /// <param name="workingDir">Working directory where metadata is located.</param>
        public GTIS5FeatureServiceFactory(string workingDir) : base(workingDir)
        {
            // Keyed by feature identifier with default ordinal comparison, so lookups are
            // case-sensitive.
            _featureServices = new Dictionary<string, IFeatureService>();
        }

        /// <summary>
        /// Gets the requested instance of a feature data service.
        /// </summary>
        /// <param name="featureId">Feature identifier.</param>
        /// <param name="dataService">Dataservice instance.</param>
        /// <param name="metadataService">Metadata service instance.</param>
        /// <returns>Instance of the service requested.</returns>
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            // Arguments are checked before the lock is taken, even when a cached instance would be
            // returned, so a bad call fails and leaves the cache unchanged.
            if (string.IsNullOrEmpty(featureId))
            {
                throw new DiagnosticException(DiagnosticErrorCodes.INVALID_PARAMETER_PASSED_TO_FN, $"{nameof(featureId)} must not be empty");
            }

            if (dataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.INVALID_PARAMETER_PASSED_TO_FN, $"{nameof(dataService)} must not be null");
            }

            if (metadataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.INVALID_PARAMETER_PASSED_TO_FN, $"{nameof(metadataService)} must not be null");
            }

            IFeatureService featureService = null;
            // Lookup, construction and Add all run under one lock, so two threads asking for the
            // same new identifier cannot both build it, and Add never sees a duplicate key.
            lock (_featureServices)
            {
                if (!_featureServices.TryGetValue(featureId, out featureService))
                {
                    // Comparison is ordinal and case-sensitive, and the branches are tried in this
                    // order.
                    if (featureId.Equals(Generic2.GTIS5SpeedCalibrationService.MODULEID))
                    {
                        // Only this service receives the working directory from the base factory.
                        featureService = new Generic2.GTIS5SpeedCalibrationService(_workingDirectory, dataService, metadataService, null, null, null);
                    }
                    else if (featureId.Equals(DataplateService.MODULEID))
                    {
                        featureService = new DataplateService(dataService, metadataService);
                    }
                    else if (featureId.Equals(Services.IBCRDTCService.MODULEID))
                    {
                        featureService = new Services.IBCRDTCService(dataService, metadataService);
                    }
                    else if (featureId.Equals(Services.LORNETIAAuditTrailService.MODULEID))
                    {
                        featureService = new Services.LORNETIAAuditTrailService(dataService, metadataService);
                    }
                    else if (featureId.Equals(WorkOrders.GtisWorkOrderService.MODULEID))
                    {
                        featureService = new WorkOrders.GtisWorkOrderService(dataService, metadataService);
                    }
                    else if (featureId.Equals(DtsfContainers.ServiceRouter.MODULEID))
                    {
                        // Returns before the cache is reached, so every request builds a new
                        // router, which also receives the identifier itself.
                        return new DtsfContainers.ServiceRouter(featureId, dataService, metadataService);
                    }
                    else
                    {
                        // Nothing is cached for an unknown identifier, so a repeat call throws
                        // again.
                        throw new DiagnosticException("Invalid service id given: " + featureId);
                    }

                    if (featureService != null)
                    {
                        _featureServices.Add(featureId, featureService);
                    }
                }
            }

            return featureService;
        }
    }
}
