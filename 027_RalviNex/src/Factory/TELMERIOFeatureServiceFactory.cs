/*
 * Maps a feature identifier to the feature service that handles it, building each service from the
 * caller's data and metadata services and, for most identifiers, caching the instance in this
 * factory so later requests reuse it. Get is the single entry point: it logs entry and exit,
 * checks the cache first, and otherwise picks a constructor with a switch in which several aliases
 * reach the same service type. The Flash n Program service is built on the MLS service obtained
 * through Get itself, so it uses the instance cached under "MLS".
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Services;
using CyveVo.Services;
using BaseServices.Factory;
using BaseServices.Services;
using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using RalviNex.Services;
using RalviNex.Services.Features;

namespace RalviNex.Factory
{
    class TELMERIOFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Keyed by the exact featureId string passed in, so two aliases such as "DataPlate" and
        /// "DATAPLATE" each get their own instance; it is created in the constructor and filled
        /// only by Get.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> _serviceCache;
        /// <summary>
        /// Keeps the second dot-separated part of the name Utility.GetClassName returns, used as
        /// the class label in every log message here.
        /// </summary>
        private readonly string _className = Utility.GetClassName().Split('.')[1];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TELMERIOFeatureServiceFactory(string workingDir)
            : base(workingDir)
        {
             _serviceCache = new Dictionary<string, IFeatureService>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            string methodName = Utility.GetMethodName();
            // The argument list for the entry log is only built when debug logging is enabled.
            if(MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputs = new List<Argument>() {
                    new Argument()
                    {
                        Name = "featureId",
                        Value = featureId,
                        Type = "System.String"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering Method", _className, methodName, inputs), LogLevel.DEBUG);
            }

            IFeatureService featureService;
            // A cache hit returns the earlier instance even if dataService or metadataService
            // differ from the ones it was built with; a null featureId makes ContainsKey throw
            // ArgumentNullException before the switch is reached.
            if (_serviceCache.ContainsKey(featureId))
            {
                featureService = _serviceCache[featureId];
            }
            else
            {
                // Matching is exact and case-sensitive: "DataPlate" and "DATAPLATE" both match,
                // but "dataplate" falls to the default case and throws.
                switch (featureId)
                {
                    case "MLS":
                        featureService = new OTISMLSService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "DataPlate":
                    case "DATAPLATE":
                        featureService = new DataplateService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "Diagnostic Manual Load":
                    case "DML":
                        featureService = new DMLService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "Flash n Program":
                    case "FNP":
                        // Recursing into Get creates and caches the MLS service if it is absent,
                        // so an FNP request followed by an MLS request returns the same MLS
                        // instance; the cast holds because only the "MLS" case adds that key.
                        featureService = new TELMERIOFnPService(dataService, metadataService, (OTISMLSService)Get("MLS", dataService, metadataService));
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "AuditTrail":
                    case "AUDITTRAIL":
                        featureService = new TELMERIOAuditTrailService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "DiagnosticTroubleCode":
                    case "FAULTS":
                        featureService = new OTISDTCService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "Work Order":
                    case "WORKORDER":
                        featureService = new TELMERIOWorkorderService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "DoorTestService":
                    case "SPECIALFEATURES":
                    case "DIAGNOSTICSTESTS":
                        // Unlike the other cases, this container is not added to the cache, so
                        // each call builds a new one, and the featureId itself is passed to its
                        // constructor.
                        featureService = new OTISDTSFContainerService(featureId, dataService, metadataService);
                        break;

                    case "Speed Ecu Calibration":
                    case "CALIBRATION":
                        // Only this service also receives the working directory held by the base
                        // factory.
                        featureService = new TELMERIOSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    case "ControllerHealthMonitor":
                    case "CONTROLLERHEALTHMONITOR":
                        featureService = new ControllerHealthMonitorService(dataService, metadataService);
                        _serviceCache.Add(featureId, featureService);
                        break;

                    default:
                        // Unknown identifiers are logged at error level and thrown, so Get never
                        // returns null.
                        DiagnosticException diagException = new DiagnosticException("Unsupported feature " + featureId);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _className, methodName, exception: diagException), LogLevel.ERROR);
                        throw diagException;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting Method", _className, methodName, returnValue: new ReturnValue() { Type = "IFeatureService", Value = featureService }), LogLevel.DEBUG);
            return featureService;
        }
    }
}
