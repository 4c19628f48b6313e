/*
 * Creates a feature service by feature id, passing it the given data and metadata services.
 */
using BaseServices.Services;
using MetadataServices.Metadata;

namespace BaseServices.Factory
{
    public interface IFeatureFactory 
    {
        IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService);
    }
}
