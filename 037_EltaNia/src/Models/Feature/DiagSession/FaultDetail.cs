/*
 * One fault entry exchanged as JSON, with explicit key names and a fixed serialization order.
 */
using Newtonsoft.Json;

namespace EltaNia.Models.Feature.DiagSession
{
    public class FaultDetail
    {
        /// <summary>
        /// Order values 1 through 9 fix Json.NET's output sequence, so the JSON that is written
        /// keeps this key order even if the properties are reordered in code.
        /// </summary>
        [JsonProperty("SPN", Order = 1)]
        public string SPN { get; set; }

        [JsonProperty("FMI", Order = 2)]
        public string FMI { get; set; }

        [JsonProperty("PCode", Order = 3)]
        public string PCode { get; set; }

        [JsonProperty("TorlalorFaultCode", Order = 4)]
        public string TorlalorFaultCode { get; set; }

        [JsonProperty("faultCodeDescription", Order = 5)]
        public string FaultCodeDescription { get; set; }

        [JsonProperty("status", Order = 6)]
        public string Status { get; set; }

        /// <summary>
        /// The count and the date are held as strings, so no number or date parsing takes place
        /// during deserialization.
        /// </summary>
        [JsonProperty("occurrenceCount", Order = 7)]
        public string OccurrenceCount { get; set; }

        [JsonProperty("occurrenceDatetime", Order = 8)]
        public string OccurrenceDatetime { get; set; }

        [JsonProperty("lampColor", Order = 9)]
        public string LampColor { get; set; }
    }
}
