/*
 * Specialises the UDS data service for this system, differing only in how it reports
 * initialisation.
 */
using EltaNia.Services;
using BaseServices.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using System.Collections.Generic;

namespace NexusServices.Services
{
    public class NexusDataService : UDSDataService, INexusDataService
    {
        private string _className;

        public NexusDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup, NexusSystemMetadataService systemMetadataService = null)
            : base(service, metadataService, unitGroup)
        {
            _className = "NexusDataService";
        }

        /// <summary>
        /// IsInitialized stays false while base initialisation runs and becomes true only if that
        /// returns without throwing.
        /// </summary>
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            IsInitialized = false;
            base.Initialize(subSystemCommServices);
            IsInitialized = true;
        }

    }
}
