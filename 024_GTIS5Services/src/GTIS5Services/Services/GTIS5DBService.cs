using System;
using Newtonsoft.Json;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Common.Models;
using Common;

namespace GTIS5Services.Services
{
    internal class GTIS5DBService
    {
        private readonly IMetadataService _metadataService;

        public GTIS5DBService(IMetadataService metadataService)
        {
            _metadataService = metadataService;
        }

        public RuleMetadata GetRuleMetadata(string id)
        {
            RuleMetadata ruleMetadata = null;

            try
            {
                // The rule whose id this is (null when there is none), read by id from the Rules table.
                ruleMetadata = _metadataService.SystemMetadata.GetRuleMetadata(id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, Applications.Core.LogLevel.ERROR);
            }

            // Returns null when the query yields blank text or any step throws; the exception is
            // only logged.
            return ruleMetadata;
        }
    }
}
