using EltaNia.Services;
using MetadataServices.Metadata;

namespace GEN45Services.Services
{
    /// <summary>The features and parameters (FnP) of a GEN4.5 system, as the shared FnP service serves them.</summary>
    internal class GEN45FnPService : FnPService
    {
        public GEN45FnPService(BaseServices.Services.IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService) { }
    }
}
