/*
 * Creates offline feature services on demand by feature id and caches each one, so repeat requests
 * for an id return the same instance. Only work-order and calibration ids are supported, and any
 * other id throws.
 */
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace VelriVex.Factory
{
    class OfflineFeatureFactory : BaseOfflineFeaureFactory
    {
        /// <summary>
        /// Keyed by the exact id requested, so "WorkOrder" and "WORKORDER" each get a separate
        /// cached instance.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _serviceDictionaryByFeatureId;
        public OfflineFeatureFactory(string workingDir, string baseDir, ITranslationMetadataService translationMetadataService) : base(workingDir, baseDir, translationMetadataService)
        {
            _serviceDictionaryByFeatureId = new Dictionary<string, IFeatureService>();
        }

        public override IFeatureService Get(string featureId)
        {
            IFeatureService featureService;

            // A null featureId makes the Dictionary throw ArgumentNullException here, before the
            // switch is reached.
            if (_serviceDictionaryByFeatureId.ContainsKey(featureId))
            {
                featureService = _serviceDictionaryByFeatureId[featureId];
            }
            else
            {
                switch (featureId)
                {
                    case "WorkOrder":
                    case "WORKORDER":
                        featureService = new WorkorderService(_baseDir, _translationMetadataService);
                        _serviceDictionaryByFeatureId.Add(featureId, featureService);
                        break;
                    case "spdecu":
                    case "CALIBRATION":
                        // The last three constructor arguments are passed as null. Calibration
                        // gets the working directory, while work orders get the base directory.
                        featureService = new ZenvivanSpeedEcuCalibrationService(_workingDirectory, _translationMetadataService, null, null, null);
                        _serviceDictionaryByFeatureId.Add(featureId, featureService);
                        break;
                    default:
                        // Unsupported ids are never cached, so every retry with the same id throws
                        // again.
                        throw new ArgumentException("Unsupported feature: " + featureId);
                }
            }

            return featureService;
        }
    }
}
