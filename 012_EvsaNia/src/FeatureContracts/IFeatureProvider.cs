/*
 * Contract for listing supported features and fetching the service for a named feature.
 */
using System.Collections.Generic;
using Common.Models;

namespace FeatureContracts
{
    internal interface IFeatureProvider
    {
        List<SupportedFeature> GetSupportedFeature();
        BaseServices.Services.IFeatureService GetFeatureService(string featureName);
    }
}
