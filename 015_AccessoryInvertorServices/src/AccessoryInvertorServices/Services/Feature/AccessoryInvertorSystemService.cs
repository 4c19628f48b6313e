/*
 * System service that installs, on construction, a FeatureServiceFactory rooted at the working
 * directory and an AccessoryInvertorDataService as its data service.
 */
using System.Runtime.CompilerServices;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using FeatureFactories;

namespace AccessoryInvertorServices.Services.Feature
{
    public class AccessoryInvertorSystemService
        : SystemService
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
    public AccessoryInvertorSystemService(ICommService commService, string workingDir, UnitGroup unitGroup)
      : base(commService)
    {
      this._featureFactory = (BaseServices.Factory.BaseFeatureFactory) new FeatureServiceFactory(workingDir);
      // The data service takes its metadata from the comm service, so both share one metadata
      // source.
      this._dataService = (IDataService) new AccessoryInvertorDataService(this._commService, this._commService.MetadataService, unitGroup);
    }
    }
}
