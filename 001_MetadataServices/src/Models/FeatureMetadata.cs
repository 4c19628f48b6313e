/*
 * Pairs a feature's string id with an integer display order for JSON, using property names
 * identical to the C# ones.
 */
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class FeatureMetadata
    {
        /// <summary>Id of the DTC feature.</summary>
        public const string DTCFeature = "DTCs";

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }       
    }
}
