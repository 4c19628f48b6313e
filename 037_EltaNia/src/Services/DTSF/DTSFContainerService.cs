using System.Collections.Generic;
using System.Linq;
using BaseServices.Services;
using Common.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using MetadataServices.Metadata;

namespace EltaNia.Services.DTSF
{
    /// <summary>
    /// The DTSFs (diagnostic tests or special features) that one feature of a system offers, as
    /// its metadata lists them; each is run through its own DTSF service. Families add their own
    /// services and filters.
    /// </summary>
    public class DTSFContainerService : FeatureService, IDTSFContainerService
    {
        public DTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(dataService, metadataService)
        {
            _featureType = featureId;
        }

        /// <summary>The DTSFs the filter keeps, in metadata order, named by their translated mnemonics.</summary>
        public virtual List<SupportedFeature> GetAvailableDTSFs()
        {
            var metadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTSFFeatureMetadata>(_featureType);
            if (metadata?.SupportedDTSFs == null)
            {
                return new List<SupportedFeature>();
            }
            return FilterDTSFs(metadata).Select((dtsf, index) => new SupportedFeature
            {
                Id = dtsf.Id,
                Name = _metadataService.TranslationMetadata.Get(dtsf.Mnemonic),
                DisplayOrder = index
            }).ToList();
        }

        public virtual IDTSFService GetService(string id)
        {
            return new DTSFService(id, _dataService, _metadataService);
        }

        protected virtual List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            return metadata.SupportedDTSFs;
        }
    }
}
