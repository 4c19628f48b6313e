using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using System;

namespace FUSIONServices.Factory
{
    /// <summary>
    /// FUSION implementation of a <see cref="BaseServices.Factory.IFeatureServiceFactory"/>.
    /// </summary>
    internal class FUSIONFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workingDir">Directory path to base sub directories on</param>
        public FUSIONFeatureServiceFactory(string workingDir)
            :base(workingDir)
        {

        }

        /// <summary>
        /// Gets an IFeatureService of a specific type.
        /// </summary>
        /// <param name="featureId">Feature id string</param>
        /// <param name="dataService">Data service to use</param>
        /// <param name="metadataService">Metadata service to use</param>
        /// <returns>The <see cref="IFeatureService"/> returned will be used by Zenvivan Speed</returns>
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            // Ordinal, case-sensitive match against the enum name only; a null or differently
            // cased id falls through to the throw.
            if (featureId == FeatureId.Speed.ToString())
            {
                // Each call builds a new instance rooted at the factory's working directory.
                return new ZenvivanSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
            }
            // The rejected id is appended to the message.
            throw new ArgumentException(Strings.ErrorFeatureIdInvalid + featureId);
        }
    }
}
