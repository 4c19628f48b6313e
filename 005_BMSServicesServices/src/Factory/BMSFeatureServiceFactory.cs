using BaseServices.Factory;
using BaseServices.Services;
using BMSServices.Services;
using BMSServices.Services.ECUCalibration;
using BMSServices.Services.Features;
using FeatureIds = EltaNia.Models.Constants.Features;
using EltaNia.Services;
using MetadataServices.Metadata;
using System;

namespace BMSServices.Factory
{
    /// <summary>
    /// Creates the battery management system's feature services by feature id.
    /// </summary>
    public class BMSFeatureServiceFactory : BaseFeatureFactory
    {
        public BMSFeatureServiceFactory(string workingDir) : base(workingDir)
        {
        }

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            switch (featureId)
            {
                case FeatureIds.Dataplate:
                    return new DataplateService(dataService, metadataService);
                case FeatureIds.Faults:
                    return new DTCService(dataService, metadataService);
                case FeatureIds.DiagnosticTests:
                case FeatureIds.SpecialFeatures:
                    return new BMSDTSFContainerService(featureId, dataService, metadataService);
                case FeatureIds.Workorder:
                    return new BMSWorkorderService(dataService, metadataService);
                case FeatureIds.EcuCalibrationService:
                    return new BMSSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
                default:
                    throw new ArgumentException("BMSFeatureServiceFactory: invalid feature id " + featureId);
            }
        }
    }
}
