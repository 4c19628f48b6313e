/*
 * Customizes the base DTSF container for coolant heaters. GetService swaps in a heater reset
 * service for the J1939 id. FilterDTSFs decides which metadata entries count as supported, based
 * on the data service the container was built with. Both methods write trace messages on entry and
 * exit.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CoolantHeaterReset;
using CoolantHeaterServices;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace App.FeatureServices
{
    internal class CoolantHeaterDtsfContainer : DTSFContainerService
    {
        /// <summary>
        /// Class label written into trace messages; it differs from the type name, so logs show
        /// this container as CoolantHeaterDTSFService.
        /// </summary>
        private string _className = "CoolantHeaterDTSFService";

        public CoolantHeaterDtsfContainer(string workingDir, IDataService dataService, MetadataServices.Metadata.IMetadataService metadata) :base(workingDir,dataService,metadata)
        {
        }
        public override IDTSFService GetService(string id)
        {
            var functionName = nameof(GetService);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>();
                args.Add(new Argument() { Name = "id", Value = id, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName, args), LogLevel.Trace);
            }
            // The base lookup always runs first, so ids other than J1939 get whatever the base
            // container returns; for J1939 that result is discarded.
            IDTSFService featureService = base.GetService(id);
            if (id == "J1939")
            {
                // The reset service is built from the container's own data and metadata services.
                featureService = new DtsfHeaterResetService(id, _dataService, _metadataService);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", _className, functionName, returnValue: new ReturnValue { Type = "IDTSFService", Value = featureService }), LogLevel.Trace);
            return featureService;
        }
        protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            var functionName = nameof(FilterDTSFs);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>();
                args.Add(new Argument() { Name = "metadata", Value = metadata, Type = "DTSFFeatureMetadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName, args), LogLevel.Trace);
            }
            List<SupportedDTSF> list = new List<SupportedDTSF>();
            // Entries without FTIS are always kept, and entries with FTIS are kept only when the
            // data service is a CoolantHeaterDataService. Example: three entries, two with FTIS,
            // and a different data service type give a one-entry list.
            foreach (SupportedDTSF supportedDTSF in metadata.SupportedDTSFs)
            {
                if (supportedDTSF.FTIS != null)
                {
                    if (_dataService is CoolantHeaterDataService)
                    {
                        list.Add(supportedDTSF);
                    }

                }
                else
                {
                    list.Add(supportedDTSF);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", _className, functionName, returnValue: new ReturnValue { Type = "=List<SupportedDTSF>", Value = list }), LogLevel.Trace);
            return list;
        }
    }
}
