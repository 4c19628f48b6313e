using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;

namespace FUSIONServices.Services.Features
{
    /// <summary>
    /// FUSION implementation of an IDataService of type <see cref="UDSDataService"/>
    /// </summary>
    public class FUSIONDataService : UDSDataService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="service">IComms service</param>
        /// <param name="metadataService"><see cref="IMetadataService"/> service to use</param>
        /// <param name="unitGroup"><see cref="UnitGroup"/> to use</param>
        public FUSIONDataService(CommServices.Services.Comms.ICommService service, MetadataServices.Metadata.IMetadataService metadataService, BaseServices.Models.UnitGroup unitGroup) : base(service, metadataService, unitGroup)
        {
        }
    }
}
