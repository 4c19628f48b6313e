/*
 * Supplies DTSF services for ELFA3 V3.1 and filters the list of supported DTSFs. GetService first
 * asks the base container for a service. For four known IDs (electric motor datalogger restore,
 * inverter datalogger reset, HVDC short circuit and high-level histogram) it replaces that result
 * with a locally built instance; any other ID keeps the base result. Each of these instances
 * shares the container's data and metadata services. FilterDTSFs keeps entries without an FTIS and
 * keeps entries with one only when the data service implements IELFA3_V3_1DataService.
 */
using EltaNia.Models.Metadata;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ELFA3_V3_1Services.Services.Features.DTSF;
using EltaNia.Models.Feature.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using EltaNia.Services.DTSF;
using ELFA3Services.Services;
using Common;
using Applications.Core;
using Common.Models;
using EltaNia.Models.Feature;

namespace ELFA3_V3_1Services.Services.Features
{
    public class ELFA3_V3_1DTSFContainerService : DTSFContainerService
    {
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3_V3_1DTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService) :
            base(featureId, dataService, metadataService)
        {
            _className = "ELFA3_V3_1DTSFContainerService";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDTSFService GetService(string id)
        {
            string methodName = "GetService";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.HighVerboseDebug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument()
                {
                    Name = "id",
                    Type = "string",
                    Value = id
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName, arguments), LogLevel.HighVerboseDebug);
            }

            // The base lookup runs for every ID; for the four IDs matched below, its result is
            // discarded.
            IDTSFService returnValue = base.GetService(id);
            switch (id)
            {
                case DTSFService7ServiceIds.RESTORE_ELECTRIC_MOTOR_DATALOGGER:
                    // A new instance is created on every call, so state such as
                    // HVDCShortCircuitTest's IsTestRunning lasts only as long as the caller holds
                    // the returned object.
                    returnValue = new RestoreElectricMotorDatalogger(id, _dataService, _metadataService);
                    break;
                case DTSFService7ServiceIds.RESET_INVERTER_DATALOGGER:
                    returnValue = new ResetInverterDatalogger(id, _dataService, _metadataService);
                    break;
                case DTSFService7ServiceIds.HVDC_SHORT_CIRCUIT:
                    returnValue = new HVDCShortCircuitTest(id, _dataService, _metadataService);
                    break;
                case DTSFService7ServiceIds.HIGH_LEVEL_HISTOGRAM:
                    returnValue = new Histograms(id, _dataService, _metadataService);
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName, null, new ReturnValue() { Type = "IDTSFService", Value = returnValue }), LogLevel.HighVerboseDebug);
            return returnValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            string methodName = "FilterDTSFs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.HighVerboseDebug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument()
                {
                    Name = "metadata",
                    Type = "DTSFFeatureMetadata",
                    Value = metadata
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName, arguments), LogLevel.HighVerboseDebug);
            }

            // For example, with three entries of which two have an FTIS, a data service of another
            // type yields one entry and an IELFA3_V3_1DataService yields all three, in their
            // original order.
            List<SupportedDTSF> returnValue = new List<SupportedDTSF>();
            // DTSFs with an FTIS are kept only when the data service is an ELFA3 V3.1 data service;
            // entries without an FTIS are always kept.
            foreach (SupportedDTSF dtsf in metadata.SupportedDTSFs)
            {
                if (dtsf.FTIS != null)
                {
                    // The check is against the interface, so any data service implementing
                    // IELFA3_V3_1DataService qualifies, not only the concrete
                    // ELFA3_V3_1DataService.
                    if (_dataService is IELFA3_V3_1DataService)
                    {
                        returnValue.Add(dtsf);
                    }
                }
                else
                {
                    returnValue.Add(dtsf);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName, null, new ReturnValue() { Type = "List<SupportedDTSF>", Value = returnValue }), LogLevel.HighVerboseDebug);
            return returnValue;
        }
    }
}
