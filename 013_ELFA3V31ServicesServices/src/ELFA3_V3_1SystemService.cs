/*
 * Sets up a system service that adds two parts to the base SystemService built from the comm
 * service: a feature factory tied to a working directory, and a data service fed by the comm
 * service, its metadata service and the unit group.
 */
using AcceleraCommon.Utilities;
using EltaNia.Services.Feature;
using BaseServices.Services;
using BaseServices.Services.CommandReceiver;
using CommServices.Services.Comms;
using Diagnostics.DiagnosticBase.Services.Diagnostic;
using Diagnostics.DiagnosticFramework.Services.Diagnostic;
using Diagnostics.DiagnosticStateMachine.Services.Diagnostic;
using ELFA3_V3_1Services.Factory;
using ELFA3_V3_1Services.Services.DataManager;
using ELFA3_V3_1Services.Test.Factory;
using ELFA3_V3_1Services.Test.Services;
using BaseServices.Models;

namespace ELFA3_V3_1Services.Services
{
    public class ELFA3_V3_1SystemService: SystemService
    {
        public ELFA3_V3_1SystemService(ICommService commService, string workingDir,BaseServices.Models.UnitGroup unitGroup) : base(commService)
        {
            // workingDir is passed on as given, with no check here for null or empty paths.
            _featureFactory = new ELFA3_V3_1FeatureServiceFactory(workingDir);
            // This runs after base(commService), so _commService is read in whatever state the
            // base constructor left it.
            _dataService = new ELFA3_V3_1DataService(_commService, _commService.MetadataService, unitGroup);           
        }
    }
}
