/*
 * Subclasses the same-named feature factory from Services.Feature, adding no members and only
 * passing the working directory to its base constructor.
 */
using EltaNia.Services;
using EltaNia.Services.DTSF;
using BaseServices.Factory;
using BaseServices.Services;
using MetadataServices;
using MetadataServices.Metadata;

namespace AccessoryInvertorServices.Factory
{
    class AccessoryInvertorFeatureServiceFactory : Services.Feature.AccessoryInvertorFeatureServiceFactory
    {
        public AccessoryInvertorFeatureServiceFactory(string workingDir) : base(workingDir)
        {
        }

        
    }
}
