/*
 * Maps a feature identifier to a feature service and keeps one instance per identifier for the
 * factory's lifetime. The first Get for "BATTERYDASHBOARD" or "FAULTS" builds the service from
 * that call's data and metadata services and stores it, and later calls return the stored
 * instance.
 */
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using MetadataServices.Metadata;
using NexusServices.Services;
using System;
using System.Collections.Generic;

namespace NexusServices.Factory
{
    public class NexusFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Keyed by the exact featureId. The default Dictionary comparer and the switch are both
        /// case-sensitive, so "faults" is rejected.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _features;
        public NexusFeatureServiceFactory(string workingDir) : base(workingDir)
        {
            _features = new Dictionary<string, IFeatureService>();
        }

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            IFeatureService featureService;

            // A cached hit ignores the dataService and metadataService passed in this call.
            if (_features.ContainsKey(featureId))
            {
                featureService = _features[featureId];
            }
            else
            {
                switch (featureId)
                {
                    case "BATTERYDASHBOARD":
                        featureService = new BatteryDashboardService(dataService, metadataService);
                        _features.Add(featureId, featureService);
                        break;
                    case "FAULTS":
                        featureService = new NexusDTCService(dataService, metadataService);
                        _features.Add(featureId, featureService);
                        break;
                    // Unknown ids throw before anything is added, so a failed call leaves the
                    // cache unchanged.
                    default:
                        throw new ArgumentException("NexusFeatureServiceFactory:CreateService() - invalid feature type " + featureId);
                }
            }

            return featureService;
        }
    }
}
