/*
 * Declares a source that lists the supported features and returns a feature service by its name.
 */
using System.Collections.Generic;
using BaseServices.Services;
using Common.Models;

namespace EvsaNia.Features;

internal interface IFeatureProvider
{
	List<SupportedFeature> GetSupportedFeature();
	IFeatureService GetFeatureService(string name);
}
