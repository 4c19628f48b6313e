/*
 * Builds BMS work orders. The constructor points the base service at the work order database held
 * by the BMS data service's metadata helper, then initializes records. BuildNewWorkOrderProperties
 * fills a new record: the ECM serial number comes from a hardware read and the ECM name from the
 * selected system's controller. Each falls back to the translated not-available text when blank,
 * and product, make and model always get that text.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;

namespace BMSServices.Services
{
    class BMSWorkorderService : WorkorderService
    {
        string _className;

        public BMSWorkorderService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _className = GetType().FullName;
            // The cast needs a BMSDataService; any other data service gives null here and the
            // member access throws.
            DBService = (this._dataService as BMSDataService).SystemMetadataService.GetWorkOrderDBService();
            InitializeRecords(null, true);
        }

        public override WorkOrder BuildNewWorkOrderProperties()
        {
            string methodName = "BuildNewWorkOrderProperties";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName), LogLevel.INFORMATION);

            WorkOrder newWorkOrder = new WorkOrder();

            // Reads from the hardware rather than a cached value; an empty display value is
            // replaced by the not-available text.
            IParameter ECMSN = _dataService.Read("ECMSN", ReadWriteFlags.READ_FROM_HARDWARE, true);
            newWorkOrder.ECMSN = string.IsNullOrEmpty((ECMSN as IParameter).DisplayValue) ? _metadataService.TranslationMetadata.Get(Constants.TranslationNotAvailable) : (ECMSN as IParameter).DisplayValue;

            newWorkOrder.ProductId = _metadataService.TranslationMetadata.Get(Constants.TranslationNotAvailable);
            newWorkOrder.EMake = _metadataService.TranslationMetadata.Get(Constants.TranslationNotAvailable);
            newWorkOrder.EModel = _metadataService.TranslationMetadata.Get(Constants.TranslationNotAvailable);

            newWorkOrder.WOID = Guid.NewGuid().ToString();
            // The name is Session_ followed by the local time in MMddyyyy_HHmmss form, while WOID
            // is a fresh GUID.
            newWorkOrder.WOName = "Session_" + DateTime.Now.ToString("MMddyyyy_HHmmss");

            newWorkOrder.WOStatus = Resources.Strings.Strings.WorkOrder_Started_Status_Text; ;
            // Formatting and parsing the current time back drops fractions of a second, because
            // the default format keeps whole seconds.
            newWorkOrder.StartRepairDate = DateTime.Parse(DateTime.Now.ToString());

            newWorkOrder.LastModifiedDate = DateTime.Parse(DateTime.Now.ToString());

            newWorkOrder.ToolVersion = string.Empty;

            // ECMName and SystemTypeName are filled only when a system is selected; otherwise they
            // keep the WorkOrder defaults.
            if (SelectedSystem != null)
            {

                // ECU identifiers are read from the ECU controller.  If this is not available
                // then use the system translation not available.
                Object systemIdentifierObj = null;
                // If the key is missing, systemIdentifierObj stays null, and a null Controller
                // skips the lookup. A value that is not a ParameterValue also ends as null, which
                // leads to the fallback text.
                SelectedSystem?.Controller?.SystemIdentifiers.TryGetValue(ConstantStrings.MultiECUSerialNumberParameterID, out systemIdentifierObj);
                string systemIdentifier = (systemIdentifierObj as ParameterValue)?.Value?.ToString();

                newWorkOrder.ECMName = string.IsNullOrEmpty(systemIdentifier) ? _metadataService.TranslationMetadata.Get(Constants.TranslationNotAvailable) : systemIdentifier;
                newWorkOrder.SystemTypeName = GetWorkorderSystemTypeName();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, null, returnValue: new ReturnValue() { Type = typeof(WorkOrder).Name, Value = newWorkOrder }), LogLevel.INFORMATION);
            return newWorkOrder;
        }
    }
}
