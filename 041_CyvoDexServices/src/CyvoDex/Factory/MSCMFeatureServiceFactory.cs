/*
 * Turns a feature identifier string into a newly built feature service, handing each one the
 * caller's data and metadata services. Get first logs its call and arguments if medium-level
 * logging is enabled. It then switches on the identifier, builds the matching service, logs it as
 * the return value and returns it. No instance is cached, so every call yields a fresh object.
 * Identifiers outside the seven handled ones are logged at error level and rejected with an
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Services;
using CyvoDex.Services;
using CyvoDex.Services.Features;
using BaseServices;

namespace CyvoDex.Factory
{
    /// <summary>
    /// Provides a service factory that creates MSCM Feature Services.
    /// </summary>
    public class MSCMFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// identifies the source of a log message.
        /// </summary>
        private string MODULE;

        /// <summary>
        /// Constructor with working directory.
        /// </summary>
        /// <param name="workingDir">The working directory.</param>
        public MSCMFeatureServiceFactory(string workingDir)
            : base(workingDir)
        {
            // Set once here and passed as the module name to every log message Get writes, so
            // entries from this factory carry this class's name.
            MODULE = "MSCMFeatureServiceFactory";
        }

        /// <summary>
        /// Gets a service based on the specified ID.
        /// </summary>
        /// <param name="featureId">The feature identifier.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        /// <returns>Feature Service</returns>
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            // Passed with MODULE into every BuildLogMsg call, so the entry, return and error
            // messages all name the same method.
            const string methodName = "Get";

            // log method call
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Medium))
            {
                // The argument list is built only inside the CanLogMsg check, so when medium-level
                // logging is off no list or Argument objects are allocated. Each entry pairs the
                // parameter name, the value as passed and a type label; the service objects
                // themselves go in as values, not a string form of them.
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "featureId", Value = featureId, Type = "String" });
                arguments.Add(new Argument { Name = "dataService", Value = dataService, Type = "IDataService" });
                arguments.Add(new Argument { Name = "metadataService", Value = metadataService, Type = "IMetadataService" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                             (
                                              LogLevel.Medium,
                                              FmwkLogging.MSG749A0_WS_MEMBER_CALLED_WITH,
                                              MODULE,
                                              methodName,
                                              arguments,
                                              null,
                                              null
                                             ),
                                             LogLevel.Medium
                                            );
            }

            // Every case assigns this before returning and the default branch throws, so Get never
            // returns null.
            IFeatureService service = null;

            // String switch cases use ordinal, case-sensitive equality against the constant
            // identifiers. A value that differs only in letter case matches nothing, and a null
            // featureId also falls through to the default branch.
            switch (featureId)
            {
                // Dataplate
                case BaseServices.ServicesIDRepository.FEATURE_DATAPLATE:
                    // The Dataplate service is built from the two services passed in, with no
                    // extra state from this factory.
                    service = new MSCMDataplateService(dataService, metadataService);
                    // Unlike the entry log, this return-value log is not wrapped in a CanLogMsg
                    // check, so the message is built on every successful call and the level
                    // decision is left to WriteLine.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Medium,
                                                  FmwkLogging.MSG750A0_WS_NA,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  new ReturnValue { Value = service, Type = "IFeatureService" },
                                                  null
                                                 ),
                                                 LogLevel.Medium
                        );
                    // C# forbids falling from one case section into the next, so each case ends in
                    // its own return. A new feature therefore needs its own construct, log and
                    // return sequence.
                    return service;
                // DML
                case BaseServices.ServicesIDRepository.FEATURE_DML:
                    // The DML case returns a service from the EltaNia namespace rather
                    // than an MSCM-specific one.
                    service = new EltaNia.Services.DMLService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Medium,
                                                  FmwkLogging.MSG750A0_WS_NA,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  new ReturnValue { Value = service, Type = "IFeatureService" },
                                                  null
                                                 ),
                                                 LogLevel.Medium
                        );
                    return service;
                // Function Packages
                case BaseServices.ServicesIDRepository.FEATURE_FUNCTION_PACKAGES:
                    // The Function Packages service takes the same two services as the Dataplate
                    // and DML cases.
                    service = new MSCMFnPService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Medium,
                                                  FmwkLogging.MSG750A0_WS_NA,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  new ReturnValue { Value = service, Type = "IFeatureService" },
                                                  null
                                                 ),
                                                 LogLevel.Medium
                        );
                    return service;
                // Audit Trail
                case BaseServices.ServicesIDRepository.FEATURE_AUDIT_TRAIL:
                    // The Audit Trail service is built with only the data and metadata services.
                    service = new AuditTrailService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Medium,
                                                  FmwkLogging.MSG750A0_WS_NA,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  new ReturnValue { Value = service, Type = "IFeatureService" },
                                                  null
                                                 ),
                                                 LogLevel.Medium
                        );
                    return service;

                // The discrete test feature maps to MSCMDTCService, built with the same two
                // services.
                case BaseServices.ServicesIDRepository.FEATURE_DISCRETE_TEST:
                    service = new MSCMDTCService(dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Medium,
                                                  FmwkLogging.MSG750A0_WS_NA,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  new ReturnValue { Value = service, Type = "IFeatureService" },
                                                  null
                                                 ),
                                                 LogLevel.Medium
                        );
                    return service;

                case BaseServices.ServicesIDRepository.FEATURE_ECM_SPEED_CAL:
                    // Only this service receives the inherited _workingDirectory field. Its three
                    // trailing constructor arguments are passed as null.
                    service = new EltaNia.Services.ZenvivanSpeedEcuCalibrationService(
                        this._workingDirectory, dataService, metadataService, null, null, null);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Medium,
                                                  FmwkLogging.MSG750A0_WS_NA,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  new ReturnValue { Value = service, Type = "IFeatureService" },
                                                  null
                                                 ),
                                                 LogLevel.Medium
                        );
                    return service;

                case ServicesIDRepository.FEATURE_DTS_CONTAINER:
                    // Only this constructor receives featureId itself, so the container service is
                    // given the same identifier it was requested by.
                    service = new MSCMDTSFContainerService(featureId, dataService, metadataService);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                     LogLevel.Medium,
                                                     FmwkLogging.MSG750A0_WS_NA,
                                                     MODULE,
                                                     methodName,
                                                     null,
                                                     new ReturnValue {Value = service, Type = "IFeatureService"},
                                                     null
                                                 ),
                                                 LogLevel.Medium
                        );
                    return service;

                // Reached by any identifier not listed above, including null and case variants of
                // the handled constants.
                default:
                    // Written at Error level, with no CanLogMsg check, and with null arguments and
                    // return value, so the unmatched identifier appears only in the exception
                    // message.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg
                                                 (
                                                  LogLevel.Error,
                                                  FmwkLogging.MSG748A0_WS_ARGUMENT_NOT_HANDLED,
                                                  MODULE,
                                                  methodName,
                                                  null,
                                                  null,
                                                  null
                                                 ),
                                                 LogLevel.Error
                        );
                    // The raw identifier is appended to the message. For null, string
                    // concatenation treats it as empty, so the message ends right after the colon.
                    // Callers must be ready for ArgumentException, since this factory has no
                    // fallback service.
                    throw new ArgumentException("Unrecognized feature:" + featureId);
            }
        }
    }
}
