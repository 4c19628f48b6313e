/*
 * Builds ELFA3 work orders on top of the base work order service. The constructor takes its
 * database service from the system metadata service of the passed data service, then calls
 * InitializeRecords. BuildNewWorkOrderProperties reads the ECM serial number and product id
 * through GetParameterValues, fills the other fields with the translated "Unknown" text or
 * generated values, and adds controller details when a system is selected.
 */
using System;
using System.Collections.Generic;
using EltaNia.Services;
using Common;
using Common.Models;
using Common.Exceptions;
using BaseServices.Services;
using MetadataServices.Metadata;

namespace ELFA3Services.Services
{
    /// <summary>
    /// Workorder service implementation for ELFA3 Diagnostics
    /// </summary>
    internal class ELFA3V31WorkorderService : WorkorderService
    {
        private string _serviceClassName;
        private const string _methodEntry = Conversions.MethodEntry, _methodExit = Conversions.MethodExit;

        public ELFA3V31WorkorderService(IDataService dataService, IMetadataService metadataService)
            : base(dataService, metadataService)
        {
            _serviceClassName = nameof(ELFA3V31WorkorderService);
            var methodName = nameof(ELFA3V31WorkorderService);
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodEntry, _serviceClassName, methodName));
            
            // The data service must be an ELFA3_V3_1DataService; for any other type the as-cast
            // gives null and this line throws a NullReferenceException.
            DBService = (dataService as ELFA3_V3_1DataService).SystemMetadataService.GetWorkOrderDBService();
            InitializeRecords();
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodExit, _serviceClassName, methodName));
        }

        /// <summary>
        /// Returns a list of parameter values including Workorder related details to the caller.
        /// </summary>
        /// <returns>List of <see cref="P:IParameterGroup" /> objects</returns>
        protected override BaseServices.Models.IParameterGroup GetParameterValues()
        {
            var methodName = nameof(GetParameterValues);
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodEntry, _serviceClassName, methodName));
            
            try
            {
                List<string> errors = null;
                // These ids must match the case labels in BuildNewWorkOrderProperties; a new id
                // needs a matching case there, or its value is read and then ignored.
                var parameterIds = new List<string> { "ECMSN", "ProductId" };

                return _dataService.Read(parameterIds, ref errors, BaseServices.Models.ReadWriteFlags.None);
            }
            catch (global::System.Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, ex.Message, _serviceClassName, methodName, exception: ex));
                // Every failure is logged and rethrown as a DiagnosticException with ErrorCode 0
                // and the original message, so callers see only that type.
                throw new DiagnosticException { ErrorCode = 0, ErrorDesc = ex.Message };
            }
        }

        /// <summary>
        /// Build New Workorder
        /// </summary>
        /// <returns>Workorder object</returns>
        public override WorkOrder BuildNewWorkOrderProperties()
        {
            var methodName = nameof(BuildNewWorkOrderProperties);
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodEntry, _serviceClassName, methodName));
            
            var workOrder = new WorkOrder();

            // A parameter whose ID matches neither case is skipped, and a field whose parameter is
            // missing from the result keeps the value the new WorkOrder gave it.
            foreach (var parameter in GetParameterValues())
            {
                switch (parameter.ID)
                {
                    case "ECMSN":
                        // A null or empty display value is replaced by the translated "Unknown"
                        // web text; ProductId below follows the same rule.
                        workOrder.ECMSN = string.IsNullOrEmpty(parameter.DisplayValue)
                            ? _metadataService.TranslationMetadata.Get("Unknown", TargetMetadataType.Web)
                            : parameter.DisplayValue;
                        break;
                    case "ProductId":
                        workOrder.ProductId = string.IsNullOrEmpty(parameter.DisplayValue)
                            ? _metadataService.TranslationMetadata.Get("Unknown", TargetMetadataType.Web)
                            : parameter.DisplayValue;
                        break;
                }
            }

            workOrder.EMake = _metadataService.TranslationMetadata.Get("Unknown", TargetMetadataType.Web);
            workOrder.EModel = _metadataService.TranslationMetadata.Get("Unknown", TargetMetadataType.Web);
            workOrder.WOID = Guid.NewGuid().ToString();
            // The "hh" specifier is a 12-hour clock with no AM/PM marker, so 15:05:09 and 03:05:09
            // both give "03-05-09" in the time part.
            workOrder.WOName = $"RO_{System.DateTime.Now:dd-MM-yyyy_hh-mm-ss}";
            workOrder.WOStatus = "Diag";
            // Formatting the current time and parsing it back yields the current local time
            // without its fractional seconds, because the default format stops at seconds.
            workOrder.StartRepairDate = DateTime.Parse(System.DateTime.Now.ToString());
            workOrder.LastModifiedDate = DateTime.Parse(System.DateTime.Now.ToString());
            workOrder.ToolVersion = string.Empty;

            // ECMName and SystemTypeName are set only when a system is selected; the selected
            // system's Controller is expected to be non-null.
            if (SelectedSystem != null)
            {
                workOrder.ECMName = string.IsNullOrEmpty(SelectedSystem.Controller.ControllerName)
                    ? _metadataService.TranslationMetadata.Get("Unknown", TargetMetadataType.Web)
                    : SelectedSystem.Controller.ControllerName;
                workOrder.SystemTypeName = GetWorkorderSystemTypeName();
            }

            // The finished work order is logged as the return value before it is returned.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodExit, _serviceClassName, methodName, null, new ReturnValue { Type = nameof(workOrder), Value = workOrder }));
            
            return workOrder;
        }
    }
}
