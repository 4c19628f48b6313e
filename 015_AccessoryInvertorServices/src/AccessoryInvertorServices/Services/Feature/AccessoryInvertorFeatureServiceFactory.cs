/*
 * Builds feature services from a string id and caches them, so later Get calls for DATAPLATE,
 * FAULTS, FNP, CALIBRATION or DML return the instance made on the first call. The two DTSF
 * container ids get a new object on every call, and an unknown id throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using AccessoryInvertorServices.Services.Feature;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using BaseServices.Factory;
using BaseServices.Services;
using MetadataServices.Metadata;



namespace AccessoryInvertorServices.Services.Feature
{
    class AccessoryInvertorFeatureServiceFactory : BaseFeatureFactory
    {
        #region Private Members		

        /// <summary>
        /// Keyed by feature id with the default case-sensitive comparer; entries are added only in
        /// Get and are never removed.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _features;

        #endregion

        #region Constructor

        public AccessoryInvertorFeatureServiceFactory(string workingDir) : base(workingDir)
        {
            _features = new Dictionary<string, IFeatureService>();
        }

        #endregion

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            IFeatureService feature;

            // On a cache hit the dataService and metadataService passed now are ignored, and the
            // service keeps the ones from the call that created it. A null featureId throws at
            // this lookup.
            if (_features.ContainsKey(featureId))
            {
                feature = _features[featureId];
            }
            else
            {
                switch (featureId)
                {
                    case "DATAPLATE":
                        feature = new DataplateService(dataService, metadataService);
                        _features.Add(featureId, feature);
                        break;
                    case "FAULTS":
                        feature = new AccessoryInvertorDTCService(dataService, metadataService);
                        _features.Add(featureId, feature);
                        break;
                    case "FNP":
                        feature = new FnPService(dataService, metadataService);
                        _features.Add(featureId, feature);
                        break;
                    case "CALIBRATION":
                        // Only calibration takes the inherited _workingDirectory, and its last
                        // three constructor arguments are null.
                        feature = new ZenvivanSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService, null, null, null);
                        _features.Add(featureId, feature);
                        break;
                    case "DML":
                        feature = new DMLService(dataService, metadataService);
                        _features.Add(featureId, feature);
                        break;
                    case "DIAGNOSTICSTESTS":
                    case "SPECIALFEATURES":
                        // Not cached, so each call builds a container bound to this id and the
                        // current services.
                        feature = new DTSFContainerService(featureId, dataService, metadataService);
                        break;
                    default:
                        // Matching is exact, so "faults" also lands here.
                        throw new ArgumentException("AccessoryInvertorFeatureServiceFactory:CreateService() - invalid feature type " + featureId);
                }
            }

            return feature;
        }
    }
}
