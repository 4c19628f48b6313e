/*
 * Supplies feature services for the coolant heater by feature id. Get first looks the id up in the
 * _features dictionary and returns any service held there. Otherwise it builds one, and only the
 * id "SPECIALFEATURES" is recognised: it yields a CoolantHeaterDTSFContainerService built from the
 * given data and metadata services, and any other id throws ArgumentException.
 */
using EltaNia.Models.Metadata;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using CoolantHeaterServices.Services.Features;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace CoolantHeaterServices.Factory
{
    internal class CoolantHeaterFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Get reads this before building a new service; the constructor starts it empty.
        /// </summary>
        readonly Dictionary<string, IFeatureService> _features;
        private string _className;

        public CoolantHeaterFeatureServiceFactory(string workingDir)
            : base(workingDir)
        {
            _features = new Dictionary<string, IFeatureService>();
            _className = "CoolantHeaterFeatureServiceFactory";
        }

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            const string methodName = "Get";
            // The entry log is built only when Info messages are enabled, while the exit log below
            // is written on every call that returns.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                List<Argument> entryAttributes = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "featureId",
                        Value = featureId,
                        Type = "string"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.Info, $"Entered ",
                     _className, methodName, entryAttributes));
            }
            IFeatureService service;
            // A null featureId makes ContainsKey throw ArgumentNullException before the switch is
            // reached.
            if (_features.ContainsKey(featureId))
            {
                service = _features[featureId];
            }
            else
            {
                switch (featureId)
                {
                    case "SPECIALFEATURES":
                        service = new CoolantHeaterDTSFContainerService(featureId, dataService, metadataService);
                        break;
                    default:
                        // Unrecognised ids end the call here, so no exit log is written for them.
                        throw new ArgumentException(
                            "CoolantHeaterFeatureServiceFactory:CreateService() - invalid feature type " +
                            featureId);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 Applications.Core.LogLevel.Info, $"Exiting ",
                 _className, methodName, null, new ReturnValue
                 { Value = service, Type = $"IFeatureService" }));

            return service;
        }
    }
}
