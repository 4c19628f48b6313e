/*
 * Holds the application's factories and builds most of them once in the constructor. They are
 * built from the configuration's working and base directories and one shared translation metadata
 * service.
 */
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services;
using MetadataServices.Metadata;

namespace VelriVex.Factory
{
    class FactoryProvider : IFactoryProvider
    {
        public ISystemFactory SystemFactory { get; set; }
        public IMetadataFactory MetadataFactory { get; set; }
        public IFeatureFactory FeatureFactory { get; set; }
        public ICommFactory CommFactory { get; set; }
        public IEcuFlashFactory ECUFlashFactory { get; set; }
        public IOfflineFeatureFactory OfflineFeatureFactory { get; set; }
        public ReportGeneratorServiceFactory ReportServiceFactory { get; set; }

        public FactoryProvider(AppConfiguration appConfiguration, ITranslationMetadataService translationMetadataService)
        {
            SystemFactory = new SystemFactory(appConfiguration);
            // Set to null here, and FeatureFactory is never assigned in this constructor. Both
            // read as null until a caller sets them through their public setters.
            MetadataFactory = null;
            CommFactory = new CommFactory(appConfiguration.WorkingDir);
            ECUFlashFactory = new EcuFlashFactory(appConfiguration.WorkingDir);
            // The offline feature factory and the report factory receive the same translation
            // metadata service instance.
            OfflineFeatureFactory = new OfflineFeatureFactory(appConfiguration.WorkingDir,
                appConfiguration.BaseDir, translationMetadataService);
            ReportServiceFactory = new ReportGeneratorServiceFactory(translationMetadataService);
        }
    }
}
