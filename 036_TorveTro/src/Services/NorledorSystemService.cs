/*
 * Sets up the system-level services for this controller family and lists the features it supports.
 * The constructor creates the feature factory rooted at the working directory, and a
 * NorledorDataService over the same comm service and its metadata service. GetSupportedFeatures
 * reads the feature ids from the system metadata for the connected controller's type. It turns
 * each id into a SupportedFeature with a translated name and a display order taken from that
 * feature's metadata.
 */
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using TorveTro.Factory;
using TorveTro.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TorveTro.Services
{
    public class NorledorSystemService : SystemService
    {
        readonly string ClassName;

        public NorledorSystemService(ICommService commService, string workingDir, UnitGroup unitGroup) : base(commService)
        {
            // GetType gives the runtime type, so a subclass logs under its own name.
            ClassName = this.GetType().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(workingDir), Value = workingDir, Type = EtType.String },
                    new Argument { Name = nameof(unitGroup), Value = unitGroup, Type = typeof(UnitGroup).ResolveType() }
                };

                MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                    args, logLevel: LogLevel.VERBOSE);
            }

            _featureFactory = new NorledorFeatureServiceFactory(workingDir);
            // The data service reuses the comm service's own metadata service. Apart from logging,
            // unitGroup is only passed on to it here.
            _dataService = new NorledorDataService(_commService, _commService.MetadataService, unitGroup);

            MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
              logLevel: LogLevel.VERBOSE);
        }

        public override List<SupportedFeature> GetSupportedFeatures()
        {
            MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                logLevel: LogLevel.VERBOSE);

            List<SupportedFeature> supportedFeatures = new List<SupportedFeature>();
            try
            {
                // The controller's SystemType, as a string, selects the system metadata entry. A
                // null result from that lookup makes the SupportedFeatures access throw, and the
                // catch below logs it.
                List<string> features = _commService.MetadataService.SystemMetadata.GetSystemMetadata<SystemMetadata>(_controller.SystemType.ToString()).SupportedFeatures;
                foreach (string feature in features)
                {
                    SupportedFeature supportedFeature = new SupportedFeature();
                    supportedFeature.Id = feature;
                    // Names are looked up by translation key. For example, feature id "Alarms"
                    // uses the key "menu_Feature_Alarms".
                    supportedFeature.Name = _commService.MetadataService.TranslationMetadata.Get("menu_Feature_" + feature);

                    NorledorFeatureMetadata featureMetadata = _commService.MetadataService.SystemMetadata.GetFeatureMetadata<NorledorFeatureMetadata>(feature);

                    supportedFeature.DisplayOrder = featureMetadata.DisplayOrder;
                    supportedFeatures.Add(supportedFeature);
                }

                // The count is of ids found in the metadata, and it is logged at WARN level.
                MsgLogger.Instance.LogMeassage($"There are {features.Count} supported Features", LogLevel.WARN);
            }
            catch (Exception ex)
            {
                // An exception partway through the loop is logged, and the features added so far
                // are still returned, so the list may be partial or empty.
                MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                   exception: ex, logLevel: LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
              logLevel: LogLevel.VERBOSE
              , returnValue :
              new ReturnValue
                {
                    Type = supportedFeatures.GetType().ResolveType(),
                    Value = supportedFeatures
                });

            return supportedFeatures;
        }
    }
}
