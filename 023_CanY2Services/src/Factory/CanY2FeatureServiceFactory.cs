/*
 * Picks the IFeatureService for a feature id. A service already held in _featureDict for that id
 * is used first, three fixed ids get a CanY2DTSFContainerService, and any other id gets a new
 * CanY2FeatureService. The incoming id and the returned service are both logged at Trace level.
 */
using System.Collections.Generic;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace CanY2Services.Factory
{
    internal class CanY2FeatureServiceFactory : BaseFeatureFactory
    {
        private string CLASS_NAME = "CanY2FeatureServiceFactory";

        /// <summary>
        /// Keyed by exact feature id; a hit here in Get skips building a new service.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _featureDict = new Dictionary<string, IFeatureService>();

        /// <summary>
        /// The working directory is only handed on to BaseFeatureFactory.
        /// </summary>
        public CanY2FeatureServiceFactory(string workingDir) : base(workingDir) { }


        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            string methodName = nameof(Get);
            IFeatureService featureService;

            // The argument list and message are built only when Trace logging is enabled, so that
            // work is skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))
            {
                List<Argument> argList = new List<Argument>()
                {
                    {new Argument(){Name="featureId", Value=featureId, Type="string" } }
                };
                var msg = Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, CLASS_NAME, CLASS_NAME, methodName, argList, null, null);
                MsgLogger.Instance.WriteLine(msg, Applications.Core.LogLevel.Trace);
            }

            // Uses the dictionary's default case-sensitive string comparison; a null featureId
            // throws ArgumentNullException here.
            if (_featureDict.ContainsKey(featureId))
            {
                featureService = _featureDict[featureId];
            }
            else if (featureId == "CanY2DTSF.CanY2DTSF_Container" || featureId == "CanY2DTSF.CanTrimbleDTSF_Container" || featureId == "SPECIALFEATURES")
            {
                // Only these exact, case-sensitive ids get the container service (the special features screen asks by SPECIALFEATURES).
                featureService = new CanY2Services.Services.Feature.CanY2DTSFContainerService(featureId, dataService, metadataService);
            }
            else
            {
                // Every other id, for example "ABC", gets a fresh CanY2FeatureService; this branch
                // logs and returns on its own rather than reaching the shared exit below.
                featureService = new CanY2Services.Services.Feature.CanY2FeatureService(featureId, dataService, metadataService);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, CLASS_NAME, CLASS_NAME, methodName, null,
                    new ReturnValue() { Type = "IFeatureService", Value = featureService }, null), Applications.Core.LogLevel.Trace);

                return featureService;
            }

            // Shared exit for the dictionary-hit and container branches, which logs the chosen
            // service as the return value.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, CLASS_NAME, CLASS_NAME, methodName, null,
                new ReturnValue() { Type = "IFeatureService", Value = featureService }, null), Applications.Core.LogLevel.Trace);

            return featureService;
        }

    }
}
