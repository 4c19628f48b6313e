using EltaNia.Models.Feature.DTSF;

using BaseServices.Models;
using BaseServices.Services;

using Common;
using Common.Models;

using MetadataServices.Metadata;

using RalviNex.Services.Comms;

namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// Class representing System Function to perform the battery pack isolation reset.
    /// 
    /// DTR 6 - Battery Pack Isolation Reset block which performs Battery Pack Isolation Relay cycling to clear battery pack fault DTCs that require isolation relay cycling to clear.
    /// </summary>
    public class BatteryPackIsolationResetSFService : OTISDTSFService
    {
        /// <summary>
        /// Used as the class name in log messages.
        /// </summary>
        private readonly string _className;

        /// <summary>
        /// Supplies the mnemonic used for an unknown operation status. All other behaviour comes
        /// from OTISDTSFService.
        /// </summary>
        protected override string OperatinStatusMnemonic_Unknown
        {
            get { return "TELMERIO_UNKNOWN"; }
        }

        #region Constructors
        public BatteryPackIsolationResetSFService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _className = nameof(BatteryPackIsolationResetSFService);
        }
        #endregion

    }
}
