/*
 * Creates feature services by id, reusing a cached instance where one exists. Get logs its
 * arguments at DEBUG, checks the cache, then switches on the id. Header, DTC, FnP, speed
 * calibration and DML services are cached after creation. Work order, DTSF container and
 * WorkorderID services are built fresh on each call. Unknown ids throw ArgumentException, and each
 * returned service is logged on exit.
 */
using System;
using System.Collections.Generic;
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using ELFA3Services.Services;
using ELFA3Services.Services.ECUCalibration;

namespace ELFA3Services.Factory
{
    class ELFA3_V3_1FeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Holds only the ids whose case adds to it. Uncached ids never appear here, so the cache
        /// check misses for them on every call.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> featureServices;

        private string m_classname;

        public ELFA3_V3_1FeatureServiceFactory(string workingDir) : base(workingDir)
        {
            featureServices = new Dictionary<string, IFeatureService>();
            // nameof gives the bare class name, without namespace, for the log messages.
            m_classname = nameof(ELFA3_V3_1FeatureServiceFactory);
        }

        /// <summary>
        /// Returns an instance of a Feature service object.
        /// </summary>
        /// <param name="featureId">The unique id of the feature.</param>
        /// <param name="dataService">The IDataService instance.</param>
        /// <param name="metadataService">The IMetadataService instance.</param>
        /// <returns>The IFeatureService reference to the desired feature service.</returns>
        public override IFeatureService Get(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService)
        {
            // A compile-time constant from nameof, so it tracks the method's name if Get is
            // renamed.
            const string M_FUNCNAME = nameof(Get);

            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument { Name = "featureId", Value = featureId, Type = "string" });

                Common.MsgLogger.Instance.WriteLine(
                    Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Arguments", m_classname, M_FUNCNAME, args, null, null), Applications.Core.LogLevel.DEBUG);
            }

            IFeatureService rtn;

            // Check if the feature is in the current cache...
            if (featureServices.ContainsKey(featureId))
            {
                rtn = featureServices[featureId];
            }
            else
            {
                switch (featureId)
                {
                    case FeatureType.Any.HEADER:
                        rtn = new DataplateService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.DTC:
                        // DTC maps to ELFA3_V3_1DTCService here rather than DTCService.
                        rtn = new ELFA3_V3_1DTCService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.FNP:
                        rtn = new FnPService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.SPEED:
                        // The speed calibration service also receives the working directory held
                        // by the base factory, and its last three arguments are passed as null.
                        rtn = new ELFA3_V3_1SpeedECUCalibrationService(
                            _workingDirectory, dataService, metadataService, null, null, null);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.DML:
                        rtn = new DMLService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.WorkOrder:
                        // Not added to the cache, so each WorkOrder request builds a new service
                        // from that call's data and metadata services.
                        rtn = new ELFA3_V3_1WorkorderService(dataService, metadataService);
                        break;

                    // The DTSF container of ELFA3_V3_1Services and its work order id; neither is cached.
                    case "DIAGNOSTICSTESTS": case "SPECIALFEATURES":
                    // All three ids share one case, and the requested id itself is passed to the
                    // container's constructor, so each call yields a new instance built for that
                    // id.
                    case "DTSFContainer":
                        rtn = new ELFA3_V3_1Services.Services.Features.ELFA3_V3_1DTSFContainerService(featureId, dataService, metadataService);
                        break;

                    case "WorkorderID":
                        // WorkorderID builds ELFA3V31WorkorderService, a different type from the
                        // ELFA3_V3_1WorkorderService built for FeatureType.Any.WorkOrder.
                        rtn = new ELFA3V31WorkorderService(dataService, metadataService);
                        break;

                    default:
                        // An id reaching here was never cached, so the same unknown id throws on
                        // every call.
                        throw new ArgumentException("Unexpected Feature Service ID requestd: " + featureId);
                }
            }

            // Uncached services pass through this exit log too, so each fresh instance is logged
            // as it is returned.
            Common.MsgLogger.Instance.WriteLine(
                Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Exit", m_classname, M_FUNCNAME, null,
                    new Common.Models.ReturnValue { Type = "Object", Value = rtn }, null), Applications.Core.LogLevel.DEBUG);
            return rtn;
        }

    }
}
