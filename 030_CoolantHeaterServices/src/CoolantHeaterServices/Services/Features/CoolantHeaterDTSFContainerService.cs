/*
 * Specialises the DTSF container for coolant heaters in two ways. GetService lets the base
 * container build the service for an id; for the overheat reset id in CoolentHeaterConstants, it
 * swaps in a GalvezaHeaterOverheatReset built from the same data and metadata services.
 * FilterDTSFs decides which supported DTSFs from the metadata are offered, and drops those that
 * carry FTIS data unless the data service is a CoolantHeaterDataService. Both methods log on entry
 * when Info logging is enabled and always log on exit.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using CoolantHeaterServices.Models;
using CoolantHeaterServices.Services.Features.DTSF;
using MetadataServices.Metadata;
using System.Collections.Generic;

namespace CoolantHeaterServices.Services.Features
{
    internal class CoolantHeaterDTSFContainerService : DTSFContainerService
    {
        private string _className;

        public CoolantHeaterDTSFContainerService(string featureId, IDataService dataService,
            IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            _className = "CoolantHeaterDTSFContainerService";
        }

        /// <summary>
        /// Create DTSF service
        /// </summary>
        /// <param name="id">The service id.</param>
        /// <returns></returns>
        public override IDTSFService GetService(string id)
        {
            const string methodName = "GetService";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                List<Argument> entryAttributes = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "id",
                        Value = id,
                        Type = "string"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.Info, $"Entered ",
                     _className, methodName, entryAttributes));
            }
            // The base service is always requested first, so ids other than the reset id keep
            // whatever the base container returns, and for the reset id the base result is
            // discarded.
            var service = base.GetService(id);

            if(id == CoolentHeaterConstants.SFs.Galveza_Heater_Overheat_Reset)
            {
                // GalvezaHeaterOverheatReset watches heater messages only when the data service is
                // a CoolantHeaterDataService; with any other type its reset reports a failure.
                service = new GalvezaHeaterOverheatReset(id, _dataService, _metadataService);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 Applications.Core.LogLevel.Info, $"Exiting ",
                 _className, methodName, null, new ReturnValue
                 { Value = service, Type = $"IDTSFService" }));

            return service;
        }

        /// <summary>
        /// Filters the DTSF features.
        /// </summary>
        /// <param name="metadata">The DTSF features.</param>
        /// <returns>List&lt;SupportedDTSF&gt;.</returns>
        protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            const string methodName = "GetService";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                List<Argument> entryAttributes = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "metadata",
                        Value = metadata,
                        Type = "DTSFFeatureMetadata"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.Info, $"Entered ",
                     _className, methodName, entryAttributes));
            }

            // Entries are copied in metadata order; none is reordered or altered.
            var filteredDTSFs = new List<SupportedDTSF>();

            // metadata and its SupportedDTSFs are read without null checks.
            foreach (var dtsf in metadata.SupportedDTSFs)
            {
                // Example: of three entries where two have FTIS set, a CoolantHeaterDataService
                // keeps all three, while any other data service type keeps only the one without
                // FTIS.
                if (dtsf.FTIS != null)
                {
                    // The test looks at the runtime type of the data service given to the
                    // constructor, so the same metadata can yield different lists for different
                    // data services.
                    if (_dataService is CoolantHeaterDataService)
                    {
                        filteredDTSFs.Add(dtsf);
                    }
                }
                else
                {
                    filteredDTSFs.Add(dtsf);
                }

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 Applications.Core.LogLevel.Info, $"Exiting ",
                 _className, methodName, null, new ReturnValue
                 { Value = filteredDTSFs, Type = "List<SupportedDTSF>" }));

            return filteredDTSFs;
        }
    }
}
