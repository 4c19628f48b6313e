/*
 * Groups the factory provider and the application and translation metadata services into one
 * settable holder.
 */
using BaseServices.Factory;
using MetadataServices.Metadata;

namespace BaseServices.Services.Connection
{
    public class ConnectionServiceResources
    {
        // Services
        public IFactoryProvider FactoryProvider { get; set; }
        public IApplicationMetadataService ApplicationMetadataService { get; set; }
        public ITranslationMetadataService TranslationMetadataService { get; set; }
    }
}
