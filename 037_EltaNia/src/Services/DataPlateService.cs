/*
 * Reads the dataplate feature's parameters: it looks up DataplateMetadata for Features.Dataplate,
 * reads every listed parameter through the data service in one call, and returns only those whose
 * read finished as Success or Failed. Any error along the way, including missing metadata, is
 * logged and then reaches the caller as a DiagnosticException with ErrorCode 0.
 */
using EltaNia.Models.Metadata;
using static EltaNia.Models.Constants;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using System;

using System.Runtime.CompilerServices;

namespace EltaNia.Services
{
    public class DataplateService : FeatureService, IDataplateService
    {
        public const string MODULEID = Features.Dataplate;
        public const string FEATURETYPE = "DataplateDashboardViewModel";
        /// <summary>
        /// Holds the runtime type name used in log entries, so a subclass that overrides the
        /// virtual ReadDataplate logs under its own name.
        /// </summary>
        private String _className;

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataplateService(IDataService dataService, IMetadataService metadataService) : 
              base(dataService, metadataService)
        {
            _className = this.GetType().Name;
            // This value selects which metadata entry ReadDataplate requests from the system
            // metadata.
            _featureType = Features.Dataplate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IParameterGroup ReadDataplate()
        {
            string methodName = "ReadDataplate";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    CommonConstants.LogMsgTypeEnter,
                    _className,
                    methodName), LogLevel.Trace);
            }

            try
            {
                // Get the dataplate metadata from the metadata service
                DataplateMetadata dataplateMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<DataplateMetadata>(_featureType);
                // Missing metadata raises ErrorCode 6, but the catch below replaces that
                // exception, so callers receive ErrorCode 0.
                if (dataplateMetadata == null)
                {
                    throw new DiagnosticException { ErrorCode = 6 };
                }

                // Get a new/clean parameter group
                IParameterGroup availableParameters = new ParameterGroup();

                // Read every parameter in the group
                IParameterGroup configuredParameters = _dataService.Read(
                    dataplateMetadata.Parameters,
                    ReadWriteFlags.AllowUnsupported,
                    true);

                // Evaluate the configured parameters for read status and keep those
                // whose read succeeded or failed
                foreach (IParameter parameter in configuredParameters)
                {
                    // A parameter with any other read status is left out. For example, five
                    // parameters read as Success, Success, Failed and two other statuses return a
                    // group of three.
                    if ((parameter.ReadStatus.Status == Status.Success) ||
                        (parameter.ReadStatus.Status == Status.Failed))
                    {
                        availableParameters.Add(parameter);
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    CommonConstants.LogMsgTypeExit,
                    _className,
                    methodName,
                    returnValue: new ReturnValue
                    {
                        Type = "IParameterGroup",
                        Value = configuredParameters
                    }), LogLevel.Trace);

                return availableParameters;
            }
            catch (Exception exception)
            {
                // Every exception is wrapped the same way, so callers see one exception type that
                // carries ErrorCode 0 and the original message in ErrorDesc.
                DiagnosticException e = new DiagnosticException { ErrorCode = 0, ErrorDesc = exception.Message };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    CommonConstants.LogMsgTypeError,
                    _className,
                    methodName,
                    exception: e), LogLevel.Error);

                throw e;
            }
        }
        #endregion
    }
}
