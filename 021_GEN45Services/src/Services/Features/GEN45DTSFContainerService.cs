/*
 * Resolves a DTSF service id to the IDTSFService that handles it for this feature. GetService
 * checks the id against three known ids. For a match it builds a calibration, test or reset
 * service and passes it the id with the inherited data and metadata services. Any other id goes to
 * the base container. Each path logs method entry and exit with its return value at LOG4. A
 * matched id yields a new instance on every call, and nothing here caches them.
 */
using System;
using System.Collections.Generic;
using BaseServices.Services;
using MetadataServices.Metadata;
using EltaNia.Services.DTSF;
using GEN45Services.Services.Features.DTSF;
using Common;
using Common.Models;
using Applications.Core;

namespace GEN45Services.Services.Features
{
    public partial class GEN45DTSFContainerService : DTSFContainerService
    {
        /// <summary>
        /// Set once in the constructor and used as the class-name argument of every log message
        /// GetService writes.
        /// </summary>
        private string _className;

        /// <summary>
        /// All three arguments go unchanged to the base constructor. The subclass only captures its
        /// own class name for logging.
        /// </summary>
        public GEN45DTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId,
                  dataService,
                  metadataService)
        {
            _className = Utilities.GetCurrentClassName();
        }

        public override IDTSFService GetService(string id)
        {
            // Recomputed on each call and wrapped in brackets, so log lines carry the text
            // "[ClassName] GetService".
            string methodName = $"[{Utilities.GetCurrentClassName()}] GetService";

            // The entry message, including the requested id, is built only when LOG4 output is
            // enabled. This avoids allocating the argument list otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LOG4))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG4,
                    Common.Properties.Resources.LogMethodEntry,
                    _className,
                    methodName,
                    new List<Argument>()
                    {
                        new Argument()
                        {
                            Name = "id",
                            Value = id,
                            Type = typeof(string).Name
                        }
                    }),
                    LogLevel.LOG4);

            #region " DTSF ID "

            // The case labels must be compile-time constants. An id that matches none of them,
            // including null, falls through to the default branch.
            switch (id)
            {
                //Calibrations
                case DTSF_INSTALLATION_ANGLE_CALIBRATION_SERVICE_ID:
                    {
                        var returnValue = new InstallationAngleCalibration(id, _dataService, _metadataService);
                        
                        // Unlike the entry message, the exit message is built and written without
                        // a CanLogMsg check. The level is still passed to WriteLine.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                            LogLevel.LOG4, 
                            Common.Properties.Resources.LogMethodExit,
                            _className, 
                            methodName, 
                            null,
                            new ReturnValue()
                            {
                                Type = nameof(IDTSFService),
                                Value = returnValue
                            }), 
                            LogLevel.LOG4);
                        return returnValue;
                    }

                //Test
                case DTSF_EAXLE_SHIFT_ACTUATOR_TEST_SERVICE_ID:
                    {
                        var returnValue = new EAxleShiftActuatorTest(id, _dataService, _metadataService);

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                            LogLevel.LOG4,
                            Common.Properties.Resources.LogMethodExit,
                            _className,
                            methodName,
                            null,
                            new ReturnValue()
                            {
                                Type = nameof(IDTSFService),
                                Value = returnValue
                            }),
                            LogLevel.LOG4);
                        return returnValue;
                    }
                case DTSF_TRANS_ADAPTIVE_SHIFT_ACTION_RESET_SERVICE_ID:
                    {
                        // Built with the same id and shared services as the other branches, so
                        // every matched service gets identical constructor inputs.
                        var returnValue = new TransmissionAdaptiveShiftLearningResetSFService(id, _dataService, _metadataService);

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                            LogLevel.LOG4,
                            Common.Properties.Resources.LogMethodExit,
                            _className,
                            methodName,
                            null,
                            new ReturnValue()
                            {
                                Type = nameof(IDTSFService),
                                Value = returnValue
                            }),
                            LogLevel.LOG4);
                        return returnValue;
                    }
                default:
                    {
                        // Ids this subclass does not override are resolved by the base container.
                        // Whatever it returns is logged and passed through unchanged.
                        var returnValue = base.GetService(id);

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                            LogLevel.LOG4,
                            Common.Properties.Resources.LogMethodExit,
                            _className,
                            methodName,
                            null,
                            new ReturnValue()
                            {
                                Type = nameof(IDTSFService),
                                Value = returnValue
                            }),
                            LogLevel.LOG4);
                        return returnValue;
                    }
            }
            #endregion
        }
    }
}
