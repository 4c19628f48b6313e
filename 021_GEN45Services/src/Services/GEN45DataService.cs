using System.Collections.Generic;
using BaseServices.Models;
using CommServices.Services.Comms;
using EltaNia.Services;
using EltaNia.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;

namespace GEN45Services.Services
{
    /// <summary>
    /// The data service of a GEN4.5 system: the UDS data service of the shared part, with the
    /// routine definitions of the comm service, the work-order database of the system and, where
    /// given, the system metadata service its rules are read through.
    /// </summary>
    public class GEN45DataService : AcceleraUDSDataService
    {
        internal GEN45SystemMetadataService GEN45SystemMetadataService { get; }

        internal GEN45DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup, GEN45SystemMetadataService systemMetadataService, ZenvivanSystemMetadataService rulesMetadataService = null)
            : base(service, metadataService, unitGroup, rulesMetadataService)
        {
            GEN45SystemMetadataService = systemMetadataService;
        }

        /// <summary>Ready once the base is initialized, as the families' data services are.</summary>
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            base.Initialize(subSystemCommServices);
            IsInitialized = true;
        }

        /// <summary>The definition of a routine, as the comm service reads it from the metadata; null when it has none.</summary>
        public RoutineProperties GetRoutineProperties(string id) => (CommService as IZenvivanUDSCommsService)?.GetRoutineProperties(id);
    }
}
