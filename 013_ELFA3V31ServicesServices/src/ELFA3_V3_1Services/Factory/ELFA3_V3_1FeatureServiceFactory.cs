using System;
using System.Collections.Generic;
using MetadataServices.Metadata;
using BaseServices.Factory;
using BaseServices.Services;
using EltaNia.Services;
using Common;
using Common.Models;
using System.Runtime.CompilerServices;

namespace ELFA3_V3_1Services.Factory
{
    /// <summary>
    /// Hands out feature services by id. Most are created once and reused for later calls, even if
    /// the data or metadata services passed in change.
    /// </summary>
    internal class ELFA3_V3_1FeatureServiceFactory : BaseFeatureFactory
    {
        private readonly Dictionary<string, IFeatureService> _featureServices;
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3_V3_1FeatureServiceFactory(string workingDir) : base(workingDir)
        {
            _featureServices = new Dictionary<string, IFeatureService>();
            _className = "ELFA3_V3_1FeatureServiceFactory";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            string methodName = "Get";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "featureId", Value = featureId, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, arguments, null, null), Applications.Core.LogLevel.DEBUG);
            }

            IFeatureService service;
            // A cached service is returned as is, and the dataService and metadataService
            // arguments are then ignored.
            if (_featureServices.ContainsKey(featureId))
            {
                service = _featureServices[featureId];
            }
            else
            {
                switch (featureId)
                {
                    case "DataPlate":
                        service = new DataplateService(dataService, metadataService);
                        _featureServices.Add(featureId, service);
                        break;
                    case "DTC":
                        service = new DTCService(dataService, metadataService);
                        _featureServices.Add(featureId, service);
                        break;
                    case "FnP":
                        service = new FnPService(dataService, metadataService);
                        _featureServices.Add(featureId, service);
                        break;
                    case "CalibrationService":
                        service = new AcceleraSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
                        _featureServices.Add(featureId, service);
                        break;
                    case "DML":
                        service = new DMLService(dataService, metadataService);
                        _featureServices.Add(featureId, service);
                        break;
                    // Both spellings map to the same container service. The id is passed to it,
                    // and the result is not cached, so each call builds a new instance.
                    case "DtsfContainer":
                    case "DTSFContainer":
                        service = new ELFA3_V3_1Services.Services.Features.ELFA3_V3_1DTSFContainerService(featureId, dataService, metadataService);
                        break;
                    // This one is also not cached, so each call returns a fresh work order
                    // service.
                    case "WorkorderID":
                        service = new ELFA3_V3_1Services.Services.ELFA3V31WorkorderService(dataService, metadataService);
                        break;
                    default:
                        // Unknown ids throw here instead of returning null, so callers must only
                        // ask for the ids listed above.
                        throw new ArgumentException("Invalid feature service requested: " + featureId);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "IFeatureService", Value = service }, null), Applications.Core.LogLevel.DEBUG);

            return service;
        }
    }
}
