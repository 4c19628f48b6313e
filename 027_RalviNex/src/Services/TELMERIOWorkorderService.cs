using System;
using System.Collections.Generic;
using EltaNia.Services;
using MetadataServices.Services;
using Applications.Core;
using Common.Exceptions;
using Common.Models;
using Common;
using BaseServices.Models;
using BaseServices.Services;
using MetadataServices.Metadata;
using System.Threading;
using System.Runtime.CompilerServices;
using BaseServices.Services.Connection;

namespace RalviNex.Services
{
    /// <summary>
    /// The Work Order service is used to create and perform operations on 
    /// a Work Order for transfer between 2 ECUs. This transfer operation
    /// usually takes place between a Panel ECU and a MainBoard ECU that
    /// have been replaced.
    /// </summary>
    public class TELMERIOWorkorderService : WorkorderService
    {
        #region Private Members

        private string ClassName = "TELMERIOWorkorderService";

        #endregion

        #region Contructor

        /// <summary>
        /// Constructor that takes the Data Service and the Metadata Service that
        /// are needed by the features.
        /// </summary>
        /// <param name="dataService">Data service</param>
        /// <param name="metadataService">Metadata service</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TELMERIOWorkorderService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // This requires a TELMERIODataService. Any other data service makes the cast give null
            // and throws NullReferenceException.
            this.DBService = (IWorkOrderDBService)(dataService as TELMERIODataService).SystemMetadataService.GetWorkOrderDBService();
            // The DB service must be assigned before records are loaded.
            this.InitializeRecords(null, true);
        }

        #endregion Contructor

        #region Public Methods

        /// <summary>
        /// This function returns a value to determine if any transfers can be done on the
        /// current ECU. It looks into the Security Domains for MainBoard or HallOP access
        /// and determines if the ECU is locked.
        /// </summary>
        /// <returns>If the transfer is locked or not</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsTransferLocked()
        {
            string MethodName = "IsTransferLocked";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, this.ClassName, MethodName), LogLevel.DEBUG);

            bool isWorkOrderLocked = false;

            // Transfer is locked only when neither MainBoard nor HallOP access is held; either one
            // alone unlocks it.
            if (!(this._dataService as TELMERIODataService).AccessTo(SecurityDomain.MainBoard) && !(this._dataService as TELMERIODataService).AccessTo(SecurityDomain.HallOP))
            {
                isWorkOrderLocked = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, this.ClassName, MethodName, null, new ReturnValue() { Type = Res.ReturnBoolType, Value = isWorkOrderLocked }), LogLevel.DEBUG);
            return isWorkOrderLocked;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// This function returns the parameter values for a given system type
        /// </summary>
        /// <returns>A parameter group that was have been read</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IParameterGroup GetParameterValues()
        {
            string MethodName = "GetParameterValues";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, this.ClassName, MethodName), LogLevel.DEBUG);

            try
            {
                List<string> errorMessages = null;
                // BuildNewWorkOrderProperties maps fields from this exact list. Any ID not named
                // in its switch, which is Assembly_Num_2 here, becomes EModel.
                List<string> codes = new List<string>() { ParameterGUIDs.Panel_1_Mfg_Serial_Number ,
                    ParameterGUIDs.Software_Mfg, ParameterGUIDs.Assembly_Num_2,
                    ParameterGUIDs.Product_Id, ParameterGUIDs.Customer_Unit_Number };
                // Values may come from the parameter cache, not a new read from the unit.
                IParameterGroup parameters = this._dataService.Read(codes, ref errorMessages, ReadWriteFlags.UseParameterCache, true, default(CancellationToken));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, this.ClassName, MethodName, null, new ReturnValue() { Type = Res.ReturnGroupType, Value = parameters }), LogLevel.DEBUG);
                return parameters;
            }
            catch (Exception e)
            {
                // Every read failure is wrapped with ErrorCode 0, and only the original message is
                // kept. The stack trace and inner exception are dropped.
                DiagnosticException exp = new DiagnosticException()
                {
                    ErrorCode = 0,
                    ErrorDesc = e.Message
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Res.ExitFail, this.ClassName, MethodName, null, null, exp), LogLevel.ERROR);
                throw exp;
            }
        }

        /// <summary>
        /// This function build a new workorder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override WorkOrder BuildNewWorkOrderProperties()
        {
            string MethodName = "BuildNewWorkOrderProperties";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, this.ClassName, MethodName), LogLevel.DEBUG);

            WorkOrder workOrder = new WorkOrder();

            // Fields whose parameters were not returned keep the WorkOrder defaults.
            foreach (IParameter param in this.GetParameterValues())
            {
                switch (param.ID)
                {
                    case ParameterGUIDs.Panel_1_Mfg_Serial_Number:
                        workOrder.ECMSN = param.DisplayValue;
                        break;

                    case ParameterGUIDs.Software_Mfg:
                        workOrder.EMake = param.DisplayValue;
                        break;

                    case ParameterGUIDs.Product_Id:
                        workOrder.ProductId = param.DisplayValue;
                        break;

                    case ParameterGUIDs.Customer_Unit_Number:
                        workOrder.CustomerUnitNumber = param.DisplayValue;
                        break;

                    default:
                        // The default case catches every unlisted ID, so a code added to
                        // GetParameterValues would overwrite EModel unless it gets its own case.
                        workOrder.EModel = param.DisplayValue;
                        break;
                }
            }

            // A new GUID on each call makes every built work order unique, even when the names
            // match.
            workOrder.WOID = Guid.NewGuid().ToString();
            // The name is the TELMERIO prefix plus the local time in the system's date format. Two
            // orders built within the format's resolution get the same name.
            workOrder.WOName = Res.TELMERIO + DateTime.Now.ToString(TELMERIOSystem.WorkOrder.DateFormat);

            //the wostatus should be set as readyToTransfer
            workOrder.WOStatus = Res.ReadyToTransfer;
            // The round trip through string uses the current culture and cuts the time to whole
            // seconds.
            workOrder.StartRepairDate = DateTime.Parse(DateTime.Now.ToString());
            workOrder.LastModifiedDate = DateTime.Parse(DateTime.Now.ToString());
            workOrder.ToolVersion = string.Empty;

            if (this.SelectedSystem != null)
            {
                object value = null;
                // TryGetValue only runs when the controller exists; if it is missing or the key is
                // absent, value stays null.
                this.SelectedSystem?.Controller?.SystemIdentifiers.TryGetValue(SystemIdentifiers.ECU_BUILD_NUMBER, out value);
                string buildNumber = (value as ParameterValue)?.Value?.ToString();
                // When the unit reports no build number, the translated generic unit name is used
                // in its place.
                workOrder.ECMName = !string.IsNullOrEmpty(buildNumber) ? buildNumber : this._metadataService.TranslationMetadata.Get(Res.TELMERIOUnitKey, TargetMetadataType.Unit);
                workOrder.SystemTypeName = this.GetWorkorderSystemTypeName();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, this.ClassName, MethodName, null, new ReturnValue() { Type = Res.ReturnWOType, Value = workOrder }), LogLevel.DEBUG);
            return workOrder;
        }

        #endregion Protected Methods

    }
}
