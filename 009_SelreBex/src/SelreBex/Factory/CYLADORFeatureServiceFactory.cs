/*
 * Maps a feature id to a new feature service built from the caller's data and metadata services.
 * Get first writes its arguments to the trace log when TRACE is enabled. It then picks a
 * constructor by id, writes the created service as the return value at TRACE level and returns it.
 * Each call builds a fresh instance, and nothing is kept between calls. An id with no matching
 * case is logged at ERROR and raises an ArgumentException, so callers must pass one of the
 * FeaturesFactory constants listed in the switch.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using SelreBex.Services.Features;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace SelreBex.Factory
{
    /// <summary>
    /// Its only override, Get, resolves feature ids. The working directory goes to the base
    /// factory, and the ECU flashing case reads it back through the inherited _workingDirectory.
    /// </summary>
    public class CYLADORFeatureServiceFactory : BaseFeatureFactory
    {
        #region Protected Fields

        /// <summary>
        /// Holds the class name for log entries and is set once in the constructor.
        /// </summary>
        private string className;
        /// <summary>
        /// Module tag written into every log entry from this class.
        /// </summary>
        private const string ShortName = "SelreBex";

        #endregion

        #region Constructor

        public CYLADORFeatureServiceFactory(string workingDir) : base(workingDir) 
        {
            className = nameof(CYLADORFeatureServiceFactory);
        }

        #endregion

        #region Protected Methods

        public override IFeatureService Get(
            string featureId,
            IDataService dataService,
            IMetadataService metadataService)
        {
            // Tags every log entry of Get, including the error entry for an unknown id.
            String methodName = "features";
            // The argument list is only built when TRACE is enabled, so the usual path does not
            // allocate it.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = nameof(featureId), Value = featureId, Type = nameof(String) });
                args.Add(new Argument { Name = nameof(dataService), Value = dataService, Type = nameof(IDataService) });
                args.Add(new Argument { Name = nameof(metadataService), Value = metadataService, Type = nameof(IMetadataService) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, ShortName, className, methodName, args), LogLevel.TRACE);
            }
            IFeatureService retVal = null;
            // Each matched case returns directly, so control only reaches the code after the
            // switch for an unmatched id.
            switch (featureId)
            {
                case FeaturesFactory.DATAPLATE_SERVICE:
                    retVal = new DataplateService(dataService, metadataService);
                    // This return-value entry is written through WriteLine at TRACE level, without
                    // the CanLogMsg check that guards the argument entry.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
                case FeaturesFactory.DML_SERVICE:
                    retVal = new DMLService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
                case FeaturesFactory.FNP_ADJUSTMENT_SERVICE:
                    retVal = new FnPFeatures.FnPAdjustmentFeatureService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
                case FeaturesFactory.AUDIT_TRAIL_SERVICE:
                    retVal = new AuditTrailService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
                case FeaturesFactory.DTC_SERVICE:
                    retVal = new DTCService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
                case FeaturesFactory.ECU_FLASHING_SERVICE:
                    // Only this case passes the working directory, taken from the inherited
                    // _workingDirectory field. The other cases need just the two services.
                    retVal = new SpeedCalibration.SpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
                // Both DTSF ids fall through to one service type. This is the only case that also
                // passes featureId on to the constructor.
                case FeaturesFactory.CYLADOR_DTSF_CONTAINER_SERVICE:
                case FeaturesFactory.DTSF_CONTAINER_SERVICE:
                    retVal = new MPCMDTSFContainerService(featureId, dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                     LogLevel.TRACE,
                                     ShortName,
                                     className,
                                     methodName,
                                     null,
                                     new ReturnValue { Value = retVal, Type = nameof(IFeatureService) }), LogLevel.TRACE);
                    return retVal;
            }
            // Reached only when no case matched. The error entry carries no arguments, so the
            // rejected id appears only in the exception message.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                             LogLevel.ERROR,
                             ShortName,
                             className,
                             methodName), LogLevel.ERROR);
            // The message is "Feature " followed by the id, so featureId "XYZ" gives "Feature
            // XYZ".
            throw new ArgumentException("Feature " + featureId);
        }

        #endregion
    }
}
