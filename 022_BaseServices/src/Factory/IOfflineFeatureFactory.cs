/*
 * Creates a feature service from its id alone, with no data or metadata services.
 */
using BaseServices.Services;
using MetadataServices.Metadata;

namespace BaseServices.Factory
{
    public interface IOfflineFeatureFactory
    {
        IFeatureService Get(string featureId);
    }
}
