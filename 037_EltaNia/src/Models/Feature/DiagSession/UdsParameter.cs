/*
 * One named value with its id and unit, serialized under fixed key names and order; the value
 * stays a string and is never parsed or converted here.
 */
using Newtonsoft.Json;

namespace EltaNia.Models.Feature.DiagSession
{
    public class UdsParameter
    {
        [JsonProperty("didName", Order = 1)]
        public string DidName { get; set; }

        [JsonProperty("didId", Order = 2)]
        public string DidId { get; set; }

        [JsonProperty("didValue", Order = 3)]
        public string DidValue { get; set; }

        [JsonProperty("didUnit", Order = 4)]
        public string DidUnit { get; set; }
    }
}
