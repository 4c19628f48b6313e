using System.Collections.Generic;
using System.Threading;
using BaseServices.Models;
using EltaNia.Services;
using MetadataServices.Metadata;

namespace GEN45Services.Services
{
    /// <summary>Work orders of a GEN4.5 system, kept in the work-order database of the system's metadata service.</summary>
    internal class GEN45WorkorderService : WorkorderService
    {
        public GEN45WorkorderService(BaseServices.Services.IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            DBService = (dataService as GEN45DataService).GEN45SystemMetadataService.GetWorkOrderDBService();
            InitializeRecords();
        }

        /// <summary>The unit's serial number and product id, which a new work order and its images carry.</summary>
        protected override IParameterGroup GetParameterValues()
        {
            List<string> failedParameters = null;
            return _dataService.Read(new List<string> { "ECMSN", "ProductId" }, ref failedParameters, ReadWriteFlags.UseParameterCache, true, default(CancellationToken));
        }
    }
}
