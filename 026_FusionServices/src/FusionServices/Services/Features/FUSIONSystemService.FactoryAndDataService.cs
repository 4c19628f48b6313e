using BaseServices.Services;
using CommServices.Services.Comms;
using FUSIONServices.Factory;

namespace FUSIONServices.Services.Features
{
    /// <summary>
    /// FUSION implementation of an ISystemService
    /// </summary>
    public class FUSIONSystemService : SystemService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commService">Comms service</param>
        /// <param name="workingDir">Path to use for the working directory</param>
        /// <param name="unitGroup">Default unit group to use for the <see cref="BaseServices.Services.IDataService"/></param>
        public FUSIONSystemService(ICommService commService, string workingDir, BaseServices.Models.UnitGroup unitGroup)
            : base(commService)
        {
            _featureFactory = new FUSIONFeatureServiceFactory(workingDir);
            // The base constructor runs before this body, so _commService is read after base
            // setup; its metadata service and the caller's unit group go to the data service.
            _dataService = new FUSIONDataService(_commService, _commService.MetadataService, unitGroup);
        }
    }
}
