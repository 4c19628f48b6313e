/*
 * Maps a feature identifier to a newly built GEN45 feature service and returns it through the
 * overridden Get method. Each recognised feature accepts two spellings, a GEN45-prefixed name and
 * an upper-case generic name, and both spellings produce the same service type. Every service is
 * built from the data and metadata services the caller passes in. The calibration service also
 * receives the working directory field inherited from the base factory. Calls are logged at
 * verbose level on entry and on return, and an unrecognised identifier is logged and rejected with
 * an ArgumentException.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Applications.Core;
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using GEN45Services.Services;
using GEN45Services.Services.Features;
using GEN45Services.Services.ECUCalibration;
using MetadataServices.Metadata;

namespace GEN45Services.Factory
{
    /// <summary>
    /// GEN45 FeatureServices factory implementation
    /// </summary>
    internal class GEN45FeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// GetCurrentMethod runs inside the constructor here, so DeclaringType resolves to this
        /// class, and that name tags every log line that Get writes.
        /// </summary>
        private readonly string _className = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Adds no setup of its own and passes the directory straight to the base factory
        /// constructor.
        /// </summary>
        public GEN45FeatureServiceFactory(string workingDir) : base(workingDir)
        {

        }

        /// <summary>
        /// gets the feature service by featureId request
        /// </summary>
        public override IFeatureService Get(string featureId, IDataService dataService,
            IMetadataService metadataService)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            // The argument list is built only when verbose logging is enabled, so ordinary calls
            // skip the allocation.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "featureId", Value = featureId, Type = "string"});
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.LOCATION, _className, methodName, 
                    arguments), LogLevel.VERBOSE);
            }

            IFeatureService result;

            // Matching is exact and case-sensitive, so "faults" falls to the default branch, while
            // "FAULTS" and "GEN45DTC" both yield a GEN45DTCService. Nothing is cached, and every
            // call constructs a fresh service.
            switch (featureId)
            {
                case "GEN45DataPlate" :
                case "DATAPLATE":
                    result = new DataplateService(dataService, metadataService);
                    // The created instance is logged as the return value just before it is
                    // returned, and each branch below repeats this pattern.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                case "GEN45DTC":
                case "FAULTS":
                    result = new GEN45DTCService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                case "GEN45DML":
                case "DML":
                    result = new DMLService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                case "GEN45FnP":
                case "FNP":
                    result = new GEN45FnPService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                case "GEN45DTSFContainer":
                // These identifiers share one service type; the identifier is passed through so the
                // service can tell which of them it was created for.
                case "GEN45DTSF":
                case "DIAGNOSTICSTESTS":
                case "SPECIALFEATURES":
                    result = new GEN45DTSFContainerService(featureId, dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                case "GEN45WorkOrder":
                case "WORKORDER":
                    result = new GEN45WorkorderService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                case "GEN45AcceleraSpeedECUCalibration":
                case "CALIBRATION":
                    // This is the only service that needs the working directory, which comes from
                    // the inherited field rather than from the call's arguments.
                    result = new GEN45AcceleraSpeedEcuCalibrationService(
                        _workingDirectory,
                        dataService,
                        metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Argument.CLASS, _className, methodName, 
                        null, new ReturnValue { Type = "FeatureService", Value = result }), LogLevel.VERBOSE);
                    return result;
                default:
                    // A null identifier matches no case and also lands here. The exception is
                    // logged at verbose level before it is thrown, so callers must expect an
                    // ArgumentException for any identifier not listed above.
                    var exception = new ArgumentException("Invalid featurId, featureId = " + featureId);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exception", _className, methodName, 
                        null, null, exception), LogLevel.VERBOSE);
                    throw exception;
            }
        }
    }
}
