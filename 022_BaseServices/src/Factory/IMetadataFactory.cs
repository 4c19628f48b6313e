/*
 * Returns a metadata service for a system type and a working directory.
 */
using MetadataServices.Metadata;

namespace BaseServices.Factory
{
    public interface IMetadataFactory
    {
        IMetadataService Get(string systemType, string workingDir);
    }
}
