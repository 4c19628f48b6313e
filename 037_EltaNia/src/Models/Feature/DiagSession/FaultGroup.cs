/*
 * Groups the fault entries read under one identifier, together with a read status and a source
 * address, for JSON exchange.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EltaNia.Models.Feature.DiagSession
{
    public class FaultGroup
    {
        [JsonProperty("SMN", Order = 1)]
        public string SMN { get; set; }

        [JsonProperty("readStatus", Order = 2)]
        public string ReadStatus { get; set; }

        [JsonProperty("sourceAddress", Order = 3)]
        public string SourceAddress { get; set; }

        [JsonProperty("faultList", Order = 4)]
        public List<FaultDetail> FaultList { get; set; }

        public FaultGroup()
        {
            // Starts empty so callers can add entries without a null check, and JSON that lacks
            // faultList still yields an empty list.
            FaultList = new List<FaultDetail>();
        }
    }
}
