using BaseServices.Services;
using MetadataServices.Metadata;

namespace BaseServices.Factory
{
    /// <summary>
    /// Abstract factory used to create services from base services
    /// </summary>
    public abstract class BaseFeatureFactory : IFeatureFactory
    {
        protected string _workingDirectory;

        protected BaseFeatureFactory(string workingDir)
        {
            _workingDirectory = workingDir;
        }

        /// <summary>
        /// Online features are built from the data and metadata services passed in each call, not
        /// ones stored here.
        /// </summary>
        public abstract IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService);
    }
}
