/*
 * Maps one JSON conversion record from a source unit to a destination unit, carrying a scale
 * factor and an offset under an integer id.
 */
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class UOMConversion
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("source_unit")]
        public string SourceUnit { get; set; }
        [JsonProperty("dest_unit")]
        public string DestUnit { get; set; }
        [JsonProperty("scaler")]
        public double Scaler { get; set; }
        [JsonProperty("offset")]
        public double Offset { get; set; }
    }
}
