using BaseServices.Factory;
using BaseServices.Services;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using VCCUServices.Services.Features;

namespace VCCUServices.Factory
{
    /// <summary>
    /// Factory class for VCCU feature services.
    /// </summary>
    public class VCCUFeatureServiceFactory : BaseFeatureFactory
    {
        #region Private Member Variables

        /// <summary>
        /// Keeps track of instances of feature services based on their keys.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _knownFeatures;

        #endregion Private Member Variables

        /// <summary>
        /// Constructor initializes the feature cache.
        /// </summary>
        /// <param name="workingDir">Working directory of the application.</param>
        public VCCUFeatureServiceFactory(string workingDir)
            : base(workingDir)
        {
            _knownFeatures = new Dictionary<string, IFeatureService>();
        }

        /// <summary>
        /// Gets an instance of the feature service based on the feature service name.
        /// </summary>
        /// <param name="featureId">Feature service name.</param>
        /// <param name="dataService">The data service for populating the feature.</param>
        /// <param name="metadataService">The metadata service.</param>
        /// <returns>Feature service object.</returns>
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            // One instance per feature id is created and reused; later calls ignore the
            // dataService and metadataService they are given.
            if (_knownFeatures.ContainsKey(featureId))
            {
                return _knownFeatures[featureId];
            }
            IFeatureService feature;
            switch (featureId)
            {
                // The DTSF container, which the special features screen asks for as SPECIALFEATURES,
                // is the only feature supported; any other id throws and nothing is cached for it.
                case "DTSFContainer":
                case "SPECIALFEATURES":
                    feature = new VCCUDTSFContainerService(featureId, dataService, metadataService);
                    break;
                default:
                    throw new ArgumentException("Feature service is not defined for " + featureId);
            }
            // Caching is not synchronized, so concurrent first calls for the same id could race on
            // Add.
            _knownFeatures.Add(featureId, feature);
            return feature;
        }
    }
}
