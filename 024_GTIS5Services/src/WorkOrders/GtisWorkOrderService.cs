/*
 * Work order service for the workorder feature id. The constructor takes the work order database
 * from system metadata when the data service supports it, then initializes records.
 * BuildNewWorkOrderProperties reads two identifier parameters through GetParameterValues and uses
 * them to fill the serial number and product id. Empty values are replaced with translated
 * resource text, and a fresh id, a timestamped name, a status and the dates are filled in. The ECU
 * name and system type are added only when a system is selected.
 */
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using GTIS5Services.Services.Features;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace WorkOrders
{
    internal class GtisWorkOrderService : WorkorderService
    {
        /// <summary>The feature id this service is asked for by.</summary>
        public const string MODULEID = EltaNia.Models.Constants.Features.Workorder;

        private string className; // Class_Name

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public GtisWorkOrderService(IDataService dataService, IMetadataService metadataService)
        : base(dataService, metadataService)
        {
            className = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3696);
            // For any other data service type the cast yields null and DBService is left as the
            // base constructor set it.
            var dataSrvc = dataService as GTIS5DataService;
            if (dataSrvc?.SystemMetadataService != null)
            {
                DBService = dataSrvc.SystemMetadataService.GetWorkOrderDBService();
            }
            // Called only after DBService has been assigned above.
            InitializeRecords(null, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override IParameterGroup GetParameterValues()
        {
            string methodName = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3742);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(180), className, methodName), Applications.Core.LogLevel.TRACE);

            try
            {
                List<string> errorParams = null;
                // The first id is the one matched against the serial number parameter in
                // BuildNewWorkOrderProperties, and the second is matched for the product id.
                var ecuIdentifierIds = new List<string> { TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3782), TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(1574) };
                var parameterGroup = _dataService.Read(ecuIdentifierIds, ref errorParams, ReadWriteFlags.ProtocolHardwareLayer, true);
                return parameterGroup;
            }
            catch (Exception ex)
            {
                // Any read failure is logged, then rethrown as a DiagnosticException carrying
                // error code 0 and only the original message text.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3794), className, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
                throw new DiagnosticException()
                {
                    ErrorCode = 0,
                    ErrorDesc = ex.Message,
                };
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override WorkOrder BuildNewWorkOrderProperties()
        {
            string methodName = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3876);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(180), className, methodName), Applications.Core.LogLevel.TRACE);
            WorkOrder woBuilt = new WorkOrder();

            // Parameters with other ids are ignored. If either expected id is absent from the
            // group, that property keeps whatever value the new WorkOrder started with.
            foreach (IParameter param in GetParameterValues())
            {
                if (param.ID == TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3782))
                {
                    woBuilt.ECMSN = !string.IsNullOrEmpty(param.DisplayValue) ? param.DisplayValue
                                  : _metadataService.TranslationMetadata.Get(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3934), TargetMetadataType.NONE);
                }
                else if (param.ID == TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(1574))
                {
                    woBuilt.ProductId = !string.IsNullOrEmpty(param.DisplayValue) ? param.DisplayValue
                                      : _metadataService.TranslationMetadata.Get(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3934), TargetMetadataType.NONE);
                }
            }
            // Make and model are not read from the unit; both always receive the same translated
            // resource text used as the fallback above.
            woBuilt.EMake = _metadataService.TranslationMetadata.Get(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3934), TargetMetadataType.NONE);
            woBuilt.EModel = _metadataService.TranslationMetadata.Get(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3934), TargetMetadataType.NONE);
            // Each call produces a new random GUID, so two work orders built in succession never
            // share an id.
            woBuilt.WOID = Guid.NewGuid().ToString();
            // The name is a resource prefix followed by the current local time, formatted with a
            // resource format string.
            woBuilt.WOName = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3964) + System.DateTime.Now.ToString(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3974));
            woBuilt.WOStatus = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4008);
            // Round-tripping through the default ToString format drops fractional seconds, so
            // 10:15:30.789 becomes 10:15:30.
            woBuilt.StartRepairDate = System.DateTime.Parse(System.DateTime.Now.ToString()); 
            woBuilt.LastModifiedDate = System.DateTime.Parse(System.DateTime.Now.ToString()); 
            woBuilt.ToolVersion = string.Empty;
            // With no selected system, ECMName and SystemTypeName are left unset.
            if (SelectedSystem != null)
            {
                object ecu = null;
                // A null Controller skips the lookup, leaving ecu null and sending the name to the
                // translated fallback.
                SelectedSystem?.Controller?.SystemIdentifiers.TryGetValue(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4024), out ecu);
                // Only a ParameterValue entry supplies a name; an entry of any other type is
                // treated as missing.
                var ecuName = (ecu as ParameterValue)?.Value?.ToString();
                woBuilt.ECMName = !string.IsNullOrEmpty(ecuName) ? ecuName
                                : _metadataService.TranslationMetadata.Get(TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3934), TargetMetadataType.NONE);

                woBuilt.SystemTypeName = GetWorkorderSystemTypeName();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(260), className, methodName, null, new ReturnValue() { Type = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(4056), Value = woBuilt }), Applications.Core.LogLevel.TRACE);
            return woBuilt;
        }
    }
}
