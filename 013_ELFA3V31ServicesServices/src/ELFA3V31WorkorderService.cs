/*
 * Builds new work-order records for an ELFA3 V3.1 system from values read off the vehicle. The
 * constructor takes the work-order database service from the data service's system metadata
 * service, so the data service must be an ELFA3_V3_1DataService. It then initialises records.
 * BuildNewWorkOrderProperties reads VIN and CALID through GetParameterValues and maps them to
 * ECMSN and ProductId. It fills the remaining fields with the translated "NA" text, a fresh GUID
 * and timestamps, and adds controller details only when a system is selected.
 */
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Applications.Core;
using Common.Exceptions;
using Common.Models;
using Common.Models.Diagnostic;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ELFA3_V3_1Services.Services
{
    class ELFA3V31WorkorderService : WorkorderService
    {
        private string _className;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3V31WorkorderService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _className = "ELFA3V31WorkorderService";
            string methodName = "ELFA3V31WorkorderService";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName), LogLevel.HighVerboseDebug);

            // For any other data service type, the as-cast gives null and the member access
            // throws; DBService is assigned here before InitializeRecords is called.
            DBService = (_dataService as ELFA3_V3_1DataService).SystemMetadataService.GetWorkOrderDBService();
            InitializeRecords(null, true);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName), LogLevel.HighVerboseDebug);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IParameterGroup GetParameterValues()
        {
            string methodName = "GetParameterValues";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName), LogLevel.HighVerboseDebug);

            try
            {
                // Passed by ref to Read; whatever Read leaves in it is not used here.
                List<string> consolidatedIdList = null;
                List<string> idList = new List<string>() { Mode1ServiceIds.VIN, Mode1ServiceIds.CALID };
                // Both IDs are requested in one read, and the resulting parameter group is
                // returned as is.
                return _dataService.Read(idList, ref consolidatedIdList, ReadWriteFlags.NONE);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, e.Message, _className, methodName, null, null, e), LogLevel.Error);
                // Every failure, including a DiagnosticException thrown by Read, is logged and
                // rethrown as a new DiagnosticException with the Unknown code; only the message is
                // kept, not the inner exception.
                throw new DiagnosticException { ErrorCode = DiagnosticErrorCodes.Unknown, ErrorDesc = e.Message };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override WorkOrder BuildNewWorkOrderProperties()
        {
            string methodName = "BuildNewWorkOrderProperties";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName), LogLevel.HighVerboseDebug);
            WorkOrder workOrder = new WorkOrder();

            IParameterGroup paramGroup = GetParameterValues();

            // Parameters with other IDs are ignored. If VIN or CALID is missing from the group,
            // ECMSN or ProductId is left unset, and if an ID appears twice the later value wins.
            foreach (IParameter param in paramGroup)
            {
                if (param.ID == Mode1ServiceIds.VIN)
                {
                    // A null or empty display value becomes the translated "NA" text rather than
                    // an empty serial.
                    workOrder.ECMSN = (string.IsNullOrEmpty(param.DisplayValue)) ? _metadataService.TranslationMetadata.Get("NA", TargetMetadataType.Generic) : param.DisplayValue;
                }
                else if (param.ID == Mode1ServiceIds.CALID)
                {
                    workOrder.ProductId = (string.IsNullOrEmpty(param.DisplayValue)) ? _metadataService.TranslationMetadata.Get("NA", TargetMetadataType.Generic) : param.DisplayValue;
                }
            }

            workOrder.EMake = _metadataService.TranslationMetadata.Get("NA", TargetMetadataType.Generic);
            workOrder.EModel = _metadataService.TranslationMetadata.Get("NA", TargetMetadataType.Generic);
            workOrder.WOID = Guid.NewGuid().ToString();
            // "hh" is the 12-hour clock with no AM/PM marker, so 02:05 and 14:05 on the same day
            // both give the suffix _0205.
            workOrder.WOName = "WO_" + DateTime.Now.ToString("yyyy-MM-dd_hhmm");
            workOrder.WOStatus = "New";
            // Formatting with ToString and parsing back uses the current culture and drops the
            // sub-second part of the time.
            workOrder.StartRepairDate = DateTime.Parse(DateTime.Now.ToString());
            workOrder.LastModifiedDate = DateTime.Parse(DateTime.Now.ToString());
            workOrder.ToolVersion = string.Empty;

            // With no selected system, ECMName and SystemTypeName stay unset.
            if (SelectedSystem != null)
            {
                workOrder.ECMName = (string.IsNullOrEmpty(SelectedSystem.Controller.ControllerName)) ? _metadataService.TranslationMetadata.Get("NA", TargetMetadataType.Generic) : SelectedSystem.Controller.ControllerName;
                workOrder.SystemTypeName = GetWorkorderSystemTypeName();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName, null, new ReturnValue() { Type = "WorkOrder", Value = workOrder }), LogLevel.HighVerboseDebug);
            return workOrder;
        }

    }
}
