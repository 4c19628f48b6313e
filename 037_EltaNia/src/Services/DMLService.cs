/*
 * Exposes the DML feature: it reads the feature's configured parameters from the data service and
 * drives a monitor service that samples chosen parameters at a given rate. The constructor builds
 * one DMLMonitorService for Features.DML and publishes it through the read-only MonitoringService
 * property, so callers observe the same instance that this class adds parameters to, starts, stops
 * and clears. StartMonitoring registers each requested parameter before calling Start, while
 * AddParameter and RemoveParameter change the set directly. StopMonitoring sets a flag that
 * StartMonitoring checks while it registers parameters, so a stop during that loop clears the set
 * and prevents the start.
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
using System.Collections.Generic;

using System.Runtime.CompilerServices;

namespace EltaNia.Services
{
    public class DMLService : FeatureService, IDMLService
    {
        /// <summary>
        /// Holds the type name of the runtime instance, so log entries from a subclass carry the
        /// subclass name.
        /// </summary>
        private String _className;
        /// <summary>
        /// StopMonitoring sets this flag and StartMonitoring resets it when it begins; it is read
        /// between parameter registrations to abandon a start in progress.
        /// </summary>
        private Boolean _stopMonitoring;

        /// <summary>
        /// The constructor points this at the same object as _monitorService; because it has a
        /// public setter, replacing it changes what callers read but not the monitor this class
        /// controls.
        /// </summary>
        public IReadOnlyMonitorService MonitoringService { get; set; }

        protected readonly IDMLMonitorService _monitorService;

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DMLService(IDataService dataService, IMetadataService metadataService) : 
              base(dataService, metadataService)
        {
            _className = this.GetType().Name;
            _featureType = Features.DML;
            
            // _featureType is passed into the monitor here, so it must be assigned before this
            // line.
            _monitorService = new DMLMonitorService(_featureType, _dataService);
            MonitoringService = _monitorService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IParameterGroup GetAvailableParameters()
        {
            string methodName = "GetAvailableParameters";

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
                DMLMetadata dmlMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<DMLMetadata>(_featureType);

                IParameterGroup availableParameters = new ParameterGroup();

                // Reads every parameter listed in the DML metadata in one call, with
                // AllowUnsupported among the read flags; each returned parameter carries its own
                // ReadStatus.
                IParameterGroup configuredParameters = _dataService.Read(dmlMetadata.Parameters, ReadWriteFlags.AllowUnsupported, true);

                // Evaluate the configured parameters for read status and keep those
                // whose read succeeded or failed
                foreach (IParameter parameter in configuredParameters)
                {                    
                    // Only Success or Failed pass this test; a parameter with any other status is
                    // dropped. For example, three parameters read as Success, Failed and some
                    // other status yield a group of two.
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
                // Any exception from the metadata lookup, the read or the filtering is replaced by
                // a DiagnosticException with ErrorCode 0 and the original message, then logged at
                // error level and thrown.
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartMonitoring(Int32 samplingRate, List<String> monitoringParameters)
        {
            String methodName = "StartMonitoring";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {Name = "samplingRate", Value = samplingRate, Type = "Int32"},
                    new Argument {Name = "monitoringParameters", Value = monitoringParameters, Type = "List<String>"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    CommonConstants.LogMsgTypeEnter,
                    _className,
                    methodName,
                    args), LogLevel.Trace);
            }

            // The flag is reset on every start, so a stop from an earlier session does not cancel
            // this one.
            _stopMonitoring = false;

            // First add the monitoring parameter(s)
            foreach (var monitoringParameter in monitoringParameters)
            {
                // This is checked before each registration: if StopMonitoring has run while the
                // loop is still going, the parameters added so far are cleared and the method
                // returns without starting the monitor or writing the exit log.
                if (_stopMonitoring == false)
                {
                    _monitorService.AddParameter(monitoringParameter);
                }
                else
                {
                    _monitorService.Clear();
                    return;
                }
            }

            // Start the monitor service async task
            _monitorService.Start(samplingRate);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Trace,
                CommonConstants.LogMsgTypeExit,
                _className,
                methodName), LogLevel.Trace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopMonitoring()
        {
            String methodName = "StopMonitoring";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    CommonConstants.LogMsgTypeEnter,
                    _className,
                    methodName), LogLevel.Trace);
            }

            // The flag is set before stopping, so a StartMonitoring still in its registration loop
            // sees it and abandons the start.
            _stopMonitoring = true;

            // Stop comes before Clear so that sampling ends before its parameter set is emptied; a
            // later StartMonitoring must register its parameters again.
            _monitorService.Stop();
            _monitorService.Clear();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Trace,
                CommonConstants.LogMsgTypeExit,
                _className,
                methodName), LogLevel.Trace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddParameter(String monitoringParameter)
        {
            String methodName = "AddParameter";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {Name = "monitoringParameter", Value = monitoringParameter, Type = "String"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    CommonConstants.LogMsgTypeEnter,
                    _className,
                    methodName,
                    args), LogLevel.Trace);
            }

            // The call goes straight to the monitor service, regardless of _stopMonitoring and of
            // whether Start has been called.
            _monitorService.AddParameter(monitoringParameter);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Trace,
                CommonConstants.LogMsgTypeExit,
                _className,
                methodName), LogLevel.Trace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveParameter(String monitoringParameter)
        {
            String methodName = "RemoveParameter";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {Name = "monitoringParameter", Value = monitoringParameter, Type = "String"}
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Trace,
                    CommonConstants.LogMsgTypeEnter,
                    _className,
                    methodName,
                    args), LogLevel.Trace);
            }

            // The call goes straight to the monitor service; StopMonitoring, not this method, is
            // what clears the whole set.
            _monitorService.RemoveParameter(monitoringParameter);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Trace,
                CommonConstants.LogMsgTypeExit,
                _className,
                methodName), LogLevel.Trace);
        }

        #endregion
    }
}
