/*
 * Adapts the DTSF container for this unit. One fixed id gets a local certificate injection service
 * built on the same data and metadata services. The list of supported DTSFs is trimmed according
 * to the kind of data service in use.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VCCUServices.Services.Features.DTSF;

namespace VCCUServices.Services.Features
{
    public class VCCUDTSFContainerService : DTSFContainerService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VCCUDTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDTSFService GetService(string id)
        {
            // Only an exact match on this id is redirected; any other id, including null, falls
            // through to the base lookup.
            if (id == "052f1a34-3c1c-4e9f-85d7-80706b8bfed0")
            {
                return new CCU_Certification_Injection(id, _dataService, _metadataService);
            }
            else
            {
                return base.GetService(id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            List<SupportedDTSF> filteredDTSFs = new List<SupportedDTSF>();
            foreach(SupportedDTSF dtsf in metadata.SupportedDTSFs)
            {
                // Entries with FTIS set are kept only when the data service is a VCCUDataService,
                // entries without it are always kept, and the metadata order is preserved.
                if (dtsf.FTIS != null)
                {
                    if (_dataService is VCCUDataService) filteredDTSFs.Add(dtsf);
                }
                else
                {
                    filteredDTSFs.Add(dtsf);
                }
            }

            return filteredDTSFs;
        }
    }
}
