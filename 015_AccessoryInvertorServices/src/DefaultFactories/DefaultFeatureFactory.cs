/*
 * Feature factory that adds nothing to AccessoryInvertorFeatureServiceFactory and only forwards
 * the working directory to its constructor.
 */
using System.Runtime.CompilerServices;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using EltaNia.Services.DTSF;
using EltaNia.Services;
using AccessoryInvertorServices.Services.Feature;

namespace DefaultFactories
{
    internal class DefaultFeatureFactory
            : AccessoryInvertorFeatureServiceFactory
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
    public DefaultFeatureFactory(string workingDir)
      : base(workingDir)
    {
    }
    }
}
