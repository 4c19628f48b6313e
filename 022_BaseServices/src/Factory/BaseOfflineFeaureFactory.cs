/*
 * Abstract base for offline feature factories. The constructor stores a working directory, a base
 * directory and a translation metadata service in protected fields, and subclasses build a feature
 * service from an ID alone in Get.
 */
using MetadataServices.Metadata;

namespace BaseServices.Factory
{
    /// <summary>
    /// Abstract factory used to create services, where all data comes from metadata
    /// </summary>
    public abstract class BaseOfflineFeaureFactory : IOfflineFeatureFactory
    {
        protected string _workingDirectory;
        protected string _baseDir;
        protected ITranslationMetadataService _translationMetadataService;

        protected BaseOfflineFeaureFactory(string workingDir, string baseDir,ITranslationMetadataService translationMetadataService)
        {
            _baseDir = baseDir;
            _workingDirectory = workingDir;
            _translationMetadataService = translationMetadataService;
        }

        public abstract Services.IFeatureService Get(string featureId);
    }
}
