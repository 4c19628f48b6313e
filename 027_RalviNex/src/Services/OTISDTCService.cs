using EltaNia.Services;
using BaseServices.Services;
using Common;
using Models = Common.Models;
using MetadataServices.Metadata;
using System;

namespace RalviNex.Services
{
    /// <summary>
    /// This is class OTISDTCService
    /// </summary>
    public class OTISDTCService : DTCService
    {
        private string _className = "OTISDTCService";
        /// <summary>
        /// This is a constructor for OTISDTCService
        /// </summary>
        /// <param name="dataService">The dataService object.</param>
        /// <param name="metadataService">The metadata service.</param>
        public OTISDTCService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
        }

        /// <summary>
        /// Determines whether clear DTC is locked or not.
        /// </summary>
        /// <returns>Returns boolean value true if clear DTC is locked., false otherwise.</returns>
        public override bool IsClearDTCLocked()
        {
            string methodName = "IsClearDTCLocked";
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.INF, "Executing function", _className, methodName), Applications.Core.LogLevel.INF);

            // Locked is the default only until the check below runs; access to either domain alone
            // is enough to unlock clearing.
            bool isClearDtcLocked = false;

            // Locked when neither the ODX nor the ODX ST3 security domain is accessible
            if(!(_dataService as TELMERIODataService).AccessTo(SecurityDomain.ODX) && !(_dataService as TELMERIODataService).AccessTo(SecurityDomain.ODXST3))
            {
                isClearDtcLocked = true;
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.INF, "Returning value", _className, methodName, null, new Common.Models.ReturnValue() { Type = "Boolean", Value = isClearDtcLocked }), Applications.Core.LogLevel.INF);

            return isClearDtcLocked;
        }
    }
}
