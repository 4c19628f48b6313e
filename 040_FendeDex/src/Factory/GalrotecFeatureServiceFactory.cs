/*
 * Maps a feature id string to a feature service object, handing the caller's data and metadata
 * services to each one. The Get override is the only entry point. It traces its arguments when
 * tracing is on, picks a service class by id, traces which class it returns and hands back the new
 * instance. Each call constructs a fresh service; nothing is cached between calls. The working
 * directory goes only to the base constructor, and one service class is also given a reference to
 * this factory.
 */
using FendeDex.Services;
using FendeDex.Services.Feature;
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System.Collections.Generic;

namespace FendeDex.Factory
{

    /// <summary>
    /// Represents Galrotec feature service factory to create fendedex
    /// </summary>
    /// <seealso cref="BaseServices.Factory.BaseFeatureFactory" />
    internal class GalrotecFeatureServiceFactory : BaseFeatureFactory
    {
        #region Members

        /// <summary>
        /// The module name
        /// </summary>
        private string moduleName = "FendeDex";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GalrotecFeatureServiceFactory"/> class.
        /// </summary>
        /// <param name="workingDir">The working directory.</param>
        public GalrotecFeatureServiceFactory(string workingDir) : base(workingDir)
        {

        }

        /// <summary>
        /// Get the feature service instane for the given feature id
        /// </summary>
        /// <param name="featureId">Feature Id for which the instance needs to be created</param>
        /// <param name="dataService">Data Service</param>
        /// <param name="metadataService">Meta data service</param>
        /// <returns>
        /// Feature service instance
        /// </returns>
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            // Used only as the method label in the trace messages below.
            string methodName = "Get";

            // The argument list is built only when trace logging is enabled, so the entry message
            // costs nothing at other levels; the return messages further down are built on every
            // call, without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument {Name = "featureId", Value = featureId, Type = "string"},
                    new Argument {Name = "dataService", Value = dataService, Type = "IDataService"},
                    new Argument {Name = "metadataService", Value = metadataService, Type = "IMetadataService"}
                };
                // The entry message carries the argument list and leaves the return-value slot
                // null; each return message below does the reverse, passing null arguments and a
                // ReturnValue.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering method", moduleName, methodName,
                    arguments, null, null), LogLevel.Trace);
            }

            // Feature ids are matched exactly and case-sensitively; an unknown, differently cased
            // or null id falls to the default branch and gets a generic GalrotecFeatureService
            // rather than an error.
            switch (featureId)
            {
                // Each dedicated service is reachable by two or more ids, for example "ServiceTab"
                // or "SERVICE". The id is passed on to the constructor exactly as received, so the
                // service gets whichever alias the caller used.
                case "ServiceTab":
                case "SERVICE":
                    var troubleshoot = new ServiceTabService(featureId, dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Returning ServiceTabService", moduleName, methodName,
                        null, new ReturnValue { Value = troubleshoot, Type = "ServiceTabService" }, null), LogLevel.Trace);
                    return troubleshoot;

                case "FccConfiguration":
                case "FCCCONFIGURATION":
                    FCCConfigurationService fccConfiguration = new FCCConfigurationService(featureId, dataService,
                        metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Returning FCCConfigurationService", moduleName, methodName,
                        null, new ReturnValue { Value = fccConfiguration, Type = "FCCConfigurationService" }, null), LogLevel.Trace);
                    return fccConfiguration;

                // Four ids, including "BatteryFingerDiagnostics", share this one diagnostics
                // service class.
                case "FcpmSystemDiagnostics":
                case "FCPMDIAGNOSTICS":
                case "SYSTEMDIAGNOSTICS":
                case "BatteryFingerDiagnostics":
                    FcpmSystemDiagnosticsService fcpmSystemDiagnostics = new FcpmSystemDiagnosticsService(featureId,
                        dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Returning FcpmSystemDiagnosticsService", moduleName, methodName,
                        null, new ReturnValue { Value = fcpmSystemDiagnostics, Type = "FcpmSystemDiagnosticsService" }, null), LogLevel.Trace);
                    return fcpmSystemDiagnostics;

                case "FCVMDiagnostics":
                case "FCVM":
                    FCVMService fcvmDiagnostics = new FCVMService(featureId,
                        dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Returning FCVMService", moduleName, methodName,
                        null, new ReturnValue { Value = fcvmDiagnostics, Type = "FCVMService" }, null), LogLevel.Trace);
                    return fcvmDiagnostics;

                case "DataLogging":
                case "DATALOGGING":
                    // Unlike the other branches, this one also passes the factory itself (this),
                    // so the data-logging service holds a reference to it.
                    DataLoggingService dataLogging = new DataLoggingService(featureId, dataService, metadataService, this);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Returning DataLoggingService", moduleName, methodName,
                        null, new ReturnValue { Value = dataLogging, Type = "DataLoggingService" }, null), LogLevel.Trace);
                    return dataLogging;

                // The fallback still writes a return trace naming GalrotecFeatureService, so trace
                // logs show which ids had no dedicated case.
                default:
                    var galrotecFeatureService = new GalrotecFeatureService(featureId, dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Returning GalrotecFeatureService", moduleName, methodName,
                        null, new ReturnValue { Value = galrotecFeatureService, Type = "GalrotecFeatureService" }, null), LogLevel.Trace);
                    return galrotecFeatureService;
            }
        }
    }
}
