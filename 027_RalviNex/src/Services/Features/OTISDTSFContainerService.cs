/*
 * Picks the concrete system-function service for a feature id and trims the metadata's list of
 * system functions to those the connected vehicle reports as available. GetService maps each known
 * id, either a plain name or a TELMERIOConstants test id, to a dedicated service class. It falls
 * back to the generic DTSFService for any other id. FilterDTSFs walks the metadata's supported
 * functions in order and drops those whose FTIS the data service does not report as supported and
 * enabled. Both methods log entrance and exit using the class name set in the constructor.
 */
using EltaNia.Services.DTSF;

using Applications.Core;

using BaseServices.Services;

using Common;
using Common.Models;

using MetadataServices.Metadata;

using RalviNex.Services.Features.DTSF;
using System.Collections.Generic;
using EltaNia.Models.Metadata;
using EltaNia.Services;
using EltaNia.Models.Feature.DTSF;

namespace RalviNex.Services.Features
{
    /// <summary>
    /// TELMERIO container for system-function (DTSF) services. It chooses a concrete service class for
    /// each feature id and hides functions that the connected vehicle does not support.
    /// </summary>
    public class OTISDTSFContainerService : DTSFContainerService
    {
        #region Members
        /// <summary>
        /// Class name used in the log messages of both methods.
        /// </summary>
        private readonly string _className;
        #endregion members

        #region Constructors
        /// <summary>
        /// The feature id and both services go to the base container; every service created in
        /// GetService is given the base members _dataService and _metadataService.
        /// </summary>
        public OTISDTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            _className = nameof(OTISDTSFContainerService);
        }
        #endregion Constructors

        /// <summary>
        /// Method to Get Service
        /// </summary>
        /// <param name="id">Service Identifier</param>
        /// <returns>DTSF service for given service id</returns>
        public override IDTSFService GetService(string id)
        {
            string MethodName = nameof(GetService);


            // The entrance message and its argument list are built only when entrance logging is
            // enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entrance))
            {
                List<Argument> argCol = new List<Argument>();
                Argument arg1 = new Argument()
                {
                    Name = "id",
                    Value = id,
                    Type = "System.String"
                };
                argCol.Add(arg1);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Entrance", _className, MethodName, argCol), LogLevel.Entrance);
            }

            // Assigned on every path through the switch, including the default, so it always holds
            // a service when logged and returned.
            IDTSFService result;

            // Ids are matched exactly and are case-sensitive. Each case passes the same id on to
            // the service it creates, so that service looks up its own metadata by that id.
            // The metadata's test ids (TELMERIOConstants.DTs/SFs, which the screens pass) reach the same services.
            switch (id)
            {
                // Case labels must be distinct compile-time constants, so no plain name here may
                // equal a TELMERIOConstants value; a duplicate label stops the build.
                case "J1939DataLinkControlTest":
                case RalviNex.Models.TELMERIOConstants.DTs.J1939DataLinkControlTest:
                    result = new J1939DataLinkControlTestService(id, _dataService, _metadataService);
                    break;
                // The plain name on this label differs from the service created: an id of
                // "Aftertreatment1RegenerationForceControlTest" yields a
                // CoolantHeaterResetTestService.
                case "Aftertreatment1RegenerationForceControlTest":
                case RalviNex.Models.TELMERIOConstants.DTs.CoolantHeaterResetTest:
                    result = new CoolantHeaterResetTestService(id, _dataService, _metadataService);
                    break;
                // Two plain names and one constant all lead to the compressor override test
                // service.
                case "AftertreatmentInjectionValveControlTest":
                case "BatteryRefrigerantCompressorOverride":
                case RalviNex.Models.TELMERIOConstants.DTs.BatteryRefrigerantCompressorOverrideTest:
                    result = new BatteryRefrigerantCompressorOverrideTestService(id, _dataService, _metadataService);
                    break;
                // Only the constant id reaches this service; there is no plain-name alias for it.
                case RalviNex.Models.TELMERIOConstants.SFs.BatteryPackIsolationReset:
                    result = new BatteryPackIsolationResetSFService(id, _dataService, _metadataService);
                    break;
                case "CoolingFansControl":
                case RalviNex.Models.TELMERIOConstants.DTs.CoolingFansControlTest:
                    result = new CoolingFansControlTestService(id, _dataService, _metadataService);
                    break;
                case "CoolantHeater":
                case RalviNex.Models.TELMERIOConstants.DTs.HeaterControlTest:
                    result = new HeaterControlTestService(id, _dataService, _metadataService);
                    break;
                case "SetupForDynamometer":
                case RalviNex.Models.TELMERIOConstants.DTs.SetupForDynamometerTest:
                    result = new SetupForDynamometerTestService(id, _dataService, _metadataService);
                    break;
                case "ThermalManagement":
                case RalviNex.Models.TELMERIOConstants.DTs.ThermalManagementTest:
                    result = new ThermalManagementTestService(id, _dataService, _metadataService);
                    break;
                case "SaeJ1939PowerTrainControl":
                case RalviNex.Models.TELMERIOConstants.SFs.SaeJ1939PowerTrainControl:
                    result = new SaeJ1939PowerTrainControlSFService(id, _dataService, _metadataService);
                    break;
                case "BatteryPacksEnergyThroughput":
                case RalviNex.Models.TELMERIOConstants.SFs.BatteryPacksEnergyThroughput:
                    result = new BatteryPacksEnergyThroughputSFService(id, _dataService, _metadataService);
                    break;
                case "BatteryPackLogs":
                case RalviNex.Models.TELMERIOConstants.SFs.BatteryPackLogs:
                    result = new BatteryPackLogsSFService(id, _dataService, _metadataService);
                    break;
                case "SaeJ1939MuxFaultData":
                case RalviNex.Models.TELMERIOConstants.SFs.SaeJ1939MuxFaultData:
                    result = new SaeJ1939MuxFaultDataSFService(id, _dataService, _metadataService);
                    break;
                case "ChargeSessionHistory":
                case RalviNex.Models.TELMERIOConstants.SFs.ChargeSessionHistory:
                    result = new ChargeSessionHistorySFService(id, _dataService, _metadataService);
                    break;
                case "RealTimeClock":
                case RalviNex.Models.TELMERIOConstants.SFs.RealTimeClock:
                    result = new RealTimeClockService(id, _dataService, _metadataService);
                    break;
                case "SCMDataExtraction":
                case RalviNex.Models.TELMERIOConstants.SFs.SCMDataExtraction:
                    result = new SCMDataExtractionSFService(id, _dataService, _metadataService);
                    break;
                // Any id that matches no label, including null, gets the generic DTSFService built
                // with the same id.
                default:
                    result = new DTSFService(id, _dataService, _metadataService);
                    break;
            }

            // The exit message is written without the CanLogMsg check used for the entrance
            // message.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Exit", _className, MethodName, null, new ReturnValue() { Type = "Service", Value = result }), LogLevel.Entrance);
            return result;
        }

        /// <summary>
        /// Keeps functions without FTIS, and those whose FTIS the data service reports as supported
        /// and enabled. Order from the metadata is preserved.
        /// </summary>
        protected override List<SupportedDTSF> FilterDTSFs(DTSFFeatureMetadata metadata)
        {
            string MethodName = nameof(FilterDTSFs);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entrance))
            {
                List<Argument> argCol = new List<Argument>();
                Argument arg = new Argument()
                {
                    Name = "metadata",
                    Type = "EltaNia.Models.Metadata.DTSFFeatureMetadata",
                    Value = metadata
                };
                argCol.Add(arg);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Entrance", _className, MethodName, argCol), LogLevel.Entrance);
            }

            // A new list is built and returned; this method only reads metadata.SupportedDTSFs.
            List<SupportedDTSF> filteredDTSFs = new List<SupportedDTSF>();

            // Example: with metadata entries A (no FTIS), B (FTIS supported and enabled) and C
            // (FTIS not enabled), the result is A then B.
            foreach (SupportedDTSF dTSF in metadata.SupportedDTSFs)
            {
                // A function with no FTIS is always kept, as in the other families.
                if (dTSF.FTIS != null)
                {
                    // If _dataService is not an TELMERIODataService, nothing passes this check and the
                    // result is an empty list.
                    if (_dataService is TELMERIODataService dataService && dataService.IsTISSupportedAndEnabled(dTSF.FTIS))
                    {
                        filteredDTSFs.Add(dTSF);
                    }
                }
                else
                {
                    filteredDTSFs.Add(dTSF);
                }
            }

            // Logs the filtered list as the return value before handing it back to the base
            // container.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Exit", _className, MethodName, null, new ReturnValue() { Type = "System.Collections.Generic.List<EltaNia.Models.Feature.DTSF.SupportedDTSF>", Value = filteredDTSFs }), LogLevel.Entrance);
            return filteredDTSFs;
        }
    }
}
