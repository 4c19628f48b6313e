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
                // 1. Build The Query
                string query = string.Format(DBConstants.RuleQuery, id?.Replace("'", "''"));

                // 2. Execute the Query
                string ruleString = _metadataService.SystemMetadata.ExecuteQuery(query);

                // 3. Convert to Object
                if (!string.IsNullOrWhiteSpace(ruleString))
                {
                    ruleMetadata = JsonConvert.DeserializeObject<RuleMetadata>(ruleString);
                }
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
