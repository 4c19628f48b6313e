/*
 * Declares the high-level histogram diagnostic as a DTSFService with no overrides, so all its
 * behaviour comes from the base class, given the feature ID, data service and metadata service.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using Common;
using Applications.Core;
using Common.Models;
using System.Runtime.CompilerServices;

namespace ELFA3_V3_1Services.Services.Features.DTSF
{
    class Histograms : EltaNia.Services.DTSF.DTSFService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Histograms(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
        }
    }
}
