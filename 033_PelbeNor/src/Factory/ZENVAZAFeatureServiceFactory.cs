/*
 * Builds the feature service that matches a feature id, giving each one the shared data and
 * metadata services. It logs entry, the returned service or the thrown error through the message
 * logger. The constructor hands the working directory to the base factory, and only the
 * calibration service receives it, through _workingDirectory.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Services;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PelbeNor.Factory
{
    internal class ZENVAZAFeatureServiceFactory : BaseFeatureFactory
    {
        /// <summary>
        /// Type name recorded once in the constructor and used as the class field in every log
        /// message.
        /// </summary>
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZENVAZAFeatureServiceFactory(string workingDir)
            : base(workingDir)
        {
            _className = typeof(ZENVAZAFeatureServiceFactory).Name;
        }

        /// <summary>
        /// NoInlining keeps this method in its own frame, so MethodBase.GetCurrentMethod reports
        /// this method's name for the log rather than the caller's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            // The argument list is built only when verbose logging is on; the exit and exception
            // messages below are written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE) == true)
            {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() { Name = "featureId", Value = featureId, Type = "String" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutingMethod,
                _className,
                methodName,
                arguments));
            }

            // Case labels are compile-time constants, so matching is exact and case-sensitive; a
            // null id matches no case and falls to default.
            switch (featureId)
            {
                case EltaNia.GlobalConstants.Dataplate:
                    {
                        var featureService = new EltaNia.Services.DataplateService(dataService, metadataService);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
                        _className,
                        methodName,
                        null,
                        new ReturnValue() { Type = "IFeatureService", Value = featureService }));
                        return featureService;
                    }

                case EltaNia.GlobalConstants.Calibration:
                    {
                        // The last three constructor arguments are passed as null.
                        var featureService = new EltaNia.Services.AcceleraSpeedEcuCalibrationService(_workingDirectory,
                                                                                                            dataService,
                                                                                                            metadataService, null, null, null);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
                        _className,
                        methodName,
                        null,
                        new ReturnValue() { Type = "IFeatureService", Value = featureService }));
                        return featureService;
                    }

                default:
                    {
                        // The unsupported id is appended to the error text; a null id adds
                        // nothing, leaving only the message prefix.
                        ArgumentException argumentException = new ArgumentException(EltaNia.Services.ErrorMessages.FeatureNotSupported + featureId);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExceptionThrown,
                        _className,
                        methodName,
                        null,
                        null,
                        argumentException));
                        throw argumentException;
                    }
            }
        }
    }
}
