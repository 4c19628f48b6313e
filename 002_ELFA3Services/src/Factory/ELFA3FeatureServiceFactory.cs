/*
 * Builds feature services by id and caches each one, so repeated requests for the same id return
 * the same instance. Get logs its arguments when DEBUG logging is enabled and checks the cache. On
 * a miss it switches on the id to create a header, DTC, FnP or DML service from the given data and
 * metadata services. It logs the result on exit, and an unknown id throws ArgumentException before
 * anything is cached.
 */
using System;
using System.Collections.Generic;
using BaseServices.Services;
using BaseServices.Factory;
using ELFA3Services.Services;
using ELFA3Services.Services.ECUCalibration;
using EltaNia.Services;

namespace ELFA3Services.Factory
{
    class ELFA3FeatureServiceFactory : BaseFeatureFactory
    {

        /// <summary>
        /// Cache keyed by feature id. Entries are never removed, so the data and metadata services
        /// passed on the first request stay bound to that service for the life of the factory.
        /// </summary>
        private readonly Dictionary<string, IFeatureService> featureServices;

        private string m_classname;

        public ELFA3FeatureServiceFactory(string workingDir) : base(workingDir)
        {
            featureServices = new Dictionary<string, IFeatureService>();
            // Full type name, used as the class name in both log messages.
            m_classname = GetType().ToString();
        }
        /// <summary>
        /// Returns an instance of a Feature service object.
        /// </summary>
        /// <param name="featureId">the unique id of the feature.</param>
        /// <param name="dataService">the IDataService instance.</param>
        /// <param name="metadataService">the IMetadataService instance.</param>
        /// <returns>the IFeatureService reference to the desired feature service.</returns>
        public override IFeatureService Get(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService)
        {
            const string M_FUNCNAME = "Get";

            // The argument list is built only when a DEBUG message would actually be written.
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Common.Models.Argument> args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument { Name = "featureId", Value = featureId, Type = "string" });

                Common.MsgLogger.Instance.WriteLine(
                    Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Arguments", m_classname, M_FUNCNAME, args, null, null), Applications.Core.LogLevel.DEBUG);
            }

            // A null featureId makes the ContainsKey check throw ArgumentNullException before the
            // switch is reached.
            IFeatureService rtn;

            // Check if the feature is in the current cache...
            if (featureServices.ContainsKey(featureId))
            {
                // A cached service is returned as is, and the dataService and metadataService of
                // this call are ignored.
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
                        rtn = new DTCService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.FNP:
                        rtn = new FnPService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    case FeatureType.Any.DML:
                        rtn = new DMLService(dataService, metadataService);
                        featureServices.Add(featureId, rtn);
                        break;

                    default:
                        // Nothing is added to the cache for an unknown id, so a later call with
                        // the same id throws again.
                        throw new ArgumentException("Unexpected Feature Service ID requestd: " + featureId);

                }
            }

            // Unlike the argument log, the exit message is built on every successful call whatever
            // the log level, and WriteLine is told it is DEBUG.
            Common.MsgLogger.Instance.WriteLine(
            Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Exit", m_classname, M_FUNCNAME, null, new Common.Models.ReturnValue { Type = "Object", Value = rtn }, null), Applications.Core.LogLevel.DEBUG);
            return rtn;
        }

    }
}
