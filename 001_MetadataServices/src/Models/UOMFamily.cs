/*
 * Maps one JSON unit-family record that names the unit the family uses under each of four regional
 * conventions: USA, UK, metric and Latin American.
 */
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class UOMFamily
    {
        [JsonProperty("unit_family")]
        public string UnitFamilyName { get; set; }
        [JsonProperty("usa_unit")]
        public string UsaUnit { get; set; }
        [JsonProperty("uk_unit")]
        public string UkUnit { get; set; }
        [JsonProperty("metric_unit")]
        public string MetricUnit { get; set; }
        [JsonProperty("latin_american_unit")]
        public string LatinAmericanUnit { get; set; }
    }
}
