/*
 * Builds the Galrotec system service by pairing the inherited comm service with a Galrotec feature
 * factory rooted at a working directory and a GalrotecDataService that shares that comm service's
 * metadata. GetSupportedFeatures reads the list of feature ids for the controller's system type
 * from system metadata. It then turns each id into a SupportedFeature with a translated name and a
 * display order from its Galrotec feature metadata.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FendeDex.Factory;
using FendeDex.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Models;
using MetadataServices.Metadata;
using System.Runtime.CompilerServices;

namespace FendeDex.Services
{
    public class GalrotecSystemService : SystemService
    {
        /// <summary>
        /// Nothing in this class assigns this field again, so every log line here carries its
        /// initial value.
        /// </summary>
        private String _threadName = "";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GalrotecSystemService(ICommService commService, string workingDir, BaseServices.Models.UnitGroup unitGroup) : base(commService)
        {
            // By the time this body runs, the base constructor has already run, which the use of
            // _commService below relies on.
            var currentMethodName = Conversions.CurrentMethodName();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> logArguments = new List<Argument>
                {
                    new Argument() { Name = "commService", Value = commService, Type = "ICommService" },
                    new Argument() { Name = "workingDir", Value = workingDir, Type = "String" },
                    new Argument() { Name = "unitGroup", Value = unitGroup, Type = "UnitGroup" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName, argList: logArguments), Applications.Core.LogLevel.Debug);
            }

             // Create specific feature service
            _featureFactory = new GalrotecFeatureServiceFactory(workingDir);
            // Built from the inherited _commService and its MetadataService, so the data service
            // and this system service share one comm link and one metadata source.
            _dataService = new GalrotecDataService(_commService, _commService.MetadataService, unitGroup);
 
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<SupportedFeature> GetSupportedFeatures()
        {
            var currentMethodName = Conversions.CurrentMethodName();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);

            // The metadata key is the controller's system type converted to a string; the ids come
            // back in metadata order and are not sorted here.
            List<String> supportedFeatures = _commService.MetadataService.SystemMetadata.GetSystemMetadata<SystemMetadata>(_controller.SystemType.ToString()).SupportedFeatures;

            List<SupportedFeature> supportedFeaturesList = new List<SupportedFeature>();

            foreach (String supportedFeature in supportedFeatures)
            {
                // The display name is looked up under SupportedFeature.ID_KEY followed by the
                // feature id, so a feature with id "X" uses the key ID_KEY + "X".
                SupportedFeature newFeature = new SupportedFeature()
                {
                    Id = supportedFeature,
                    Name = _commService.MetadataService.TranslationMetadata.Get(SupportedFeature.ID_KEY + supportedFeature)
                };
                GalrotecFeatureMetadata galrotecFeatureMetadata = _commService.MetadataService.SystemMetadata.GetFeatureMetadata<GalrotecFeatureMetadata>(supportedFeature);
                // DisplayOrder is copied onto each feature for callers to sort by; the list keeps
                // metadata order. An empty feature list gives an empty result.
                newFeature.DisplayOrder = galrotecFeatureMetadata.DisplayOrder;
                supportedFeaturesList.Add(newFeature);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName,
                returnValue: new ReturnValue() { Value = supportedFeaturesList, Type = "List<SupportedFeature>"}), Applications.Core.LogLevel.Debug);
            
            return supportedFeaturesList;
        }

    }
}
