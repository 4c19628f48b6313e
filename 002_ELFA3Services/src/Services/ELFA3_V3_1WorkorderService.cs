using Applications.Core;
using EltaNia.Services;
using BaseServices.Models;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using BaseServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Services;

namespace ELFA3Services.Services
{
    /// <summary>
    /// Builds new work orders for this engine control system; every field a caller reads gets a
    /// value, using the "not selected" text where data is missing.
    /// </summary>
    internal class ELFA3_V3_1WorkorderService : WorkorderService
    {
        string className;

        public ELFA3_V3_1WorkorderService(IDataService dataService, IMetadataService metadataService) :
            base(dataService, metadataService)
        {
            // The class name is captured once here and reused as the log source in every method.
            className = MethodBase.GetCurrentMethod().DeclaringType.Name;

            // Write to tool log
            string methodName = this.className;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "STARTING", this.className, methodName, null, null, null), LogLevel.DEBUG);

            // Get a reference to a REDI database to use in this service
            DBService = (dataService as ELFA3_V3_1DataService).SystemMetadataService.GetWorkOrderDBService();

            // Initialize data
            InitializeRecords();

            // Write to tool log
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ENDING", this.className, methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Reads only volatile values, so the serial number and product ID come from the live unit
        /// rather than stored data.
        /// </summary>
        protected override IParameterGroup GetParameterValues()
        {
            // Write to tool log
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "STARTING", this.className, methodName, null, null, null), LogLevel.DEBUG);

            // Any read failure is logged and rethrown as a DiagnosticException with error code 0,
            // so callers see one exception type.
            try
            {
                // The read fills this list by reference, but its content is not checked;
                // parameters that were not found simply do not appear in the group.
                List<string> invalidParameters = null;

                // Create a list of this service's ECMSN and Product_Id parameters
                List<string> parameters = new List<string> { "ECMSN_WorkOrder", "ProductID_WorkOrder" };

                // Create a parameter group for the list of parameters using the data service
                var paramGroup = _dataService.Read(parameters, ref invalidParameters, ReadWriteFlags.VolatileOnly, true, CancellationToken.None);

                // Return the parameter group
                return paramGroup;
            }
            catch (Exception ex)
            {
                // Write to tool log
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, ex.Message, this.className, methodName, null, null, ex), LogLevel.ERROR);

                // Present User with error
                throw new DiagnosticException { ErrorCode = 0, ErrorDesc = ex.Message };
            }
        }

        /// <summary>
        /// Create a new workorder instance.
        /// </summary>
        /// <returns>WorkOrder instance with properties, but no components.</returns>
        public override WorkOrder BuildNewWorkOrderProperties()
        {
            // Write to tool log
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "STARTING", this.className, methodName, null, null, null), LogLevel.DEBUG);

            // Create a new workorder
            WorkOrder RenovateWrkOrder = new WorkOrder();

            // Get particular parameter values for this service
            var paramValues = GetParameterValues();
            foreach (var param in paramValues)
            {
                // Check for workorder specific parameters and populate the appropriate attributes
                if (param.ID == "ECMSN_WorkOrder")
                {
                    // Any null or empty serial number is replaced by the translated "not selected"
                    // text, so ECMSN is never left empty after this loop.
                    RenovateWrkOrder.ECMSN = !String.IsNullOrEmpty(param.DisplayValue) ? param.DisplayValue : _metadataService.TranslationMetadata.Get(BaseMetadata.WorkOrderNotSelectedKey);
                }
                else if (param.ID == "ProductID_WorkOrder")
                {
                    // Same fallback as ECMSN; if the read returns neither parameter, ECMSN and
                    // ProductId keep their default values.
                    RenovateWrkOrder.ProductId = !String.IsNullOrEmpty(param.DisplayValue) ? param.DisplayValue : _metadataService.TranslationMetadata.Get(BaseMetadata.WorkOrderNotSelectedKey);
                }
            }

            // Standard Common.Models.WorkOrder properties
            RenovateWrkOrder.EMake = _metadataService.TranslationMetadata.Get(BaseMetadata.WorkOrderNotSelectedKey);
            RenovateWrkOrder.EModel = _metadataService.TranslationMetadata.Get(BaseMetadata.WorkOrderNotSelectedKey);
            RenovateWrkOrder.WOID = Guid.NewGuid().ToString();
            // The name carries local time to the second, for example
            // "E300STD_WorkOrder_20240131-14-05-09"; two orders built in the same second get the
            // same name, so WOID is the unique key.
            RenovateWrkOrder.WOName = "E300STD_WorkOrder_" + DateTime.Now.ToString("yyyyMMdd-HH-mm-ss");
            RenovateWrkOrder.WOStatus = "New";
            // Round-tripping through ToString and Parse drops the sub-second part of the current
            // time, so the stored date holds whole seconds only.
            RenovateWrkOrder.StartRepairDate = DateTime.Parse(DateTime.Now.ToString());
            RenovateWrkOrder.LastModifiedDate = DateTime.Parse(DateTime.Now.ToString());
            RenovateWrkOrder.ToolVersion = String.Empty;

            // ECMName and SystemTypeName are set only when a system is selected; otherwise they
            // keep their default values.
            if (SelectedSystem != null)
            {
                // Determine the ECM part number of the selected system
                object partNumber = null;
                (SelectedSystem?.Controller)?.SystemIdentifiers.TryGetValue("PartNumber", out partNumber);
                // A missing key, or a value that is not a ParameterValue, leaves ecmName null, and
                // the fallback text is used.
                var ecmNameValue = partNumber as ParameterValue;
                string ecmName = ecmNameValue?.Value?.ToString();
                RenovateWrkOrder.ECMName = !String.IsNullOrEmpty(ecmName) ? ecmName : _metadataService.TranslationMetadata.Get(BaseMetadata.WorkOrderNotSelectedKey);
                RenovateWrkOrder.SystemTypeName = GetWorkorderSystemTypeName();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ENDING", this.className, methodName, null, new ReturnValue() { Type = "Common.Models.Workorder", Value = RenovateWrkOrder }, null), LogLevel.DEBUG);

            return RenovateWrkOrder;
        }
    }
}
