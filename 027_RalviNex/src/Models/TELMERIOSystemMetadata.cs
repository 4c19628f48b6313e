/*
 * Extends SystemMetadata for Newtonsoft.Json deserialization with a variant ID, a list of
 * supported integer IDs and a logical link name, each read from the JSON key named in its
 * attribute.
 */
using System.Collections.Generic;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace RalviNex.Models
{
    internal class TELMERIOSystemMetadata : SystemMetadata
    {
        /// <summary>   Gets or sets the identifier of the variant. </summary>
        [JsonProperty("VariantId")]
        public string VariantId { get; set; }

        /// <summary>   Gets or sets the supports tis. </summary>
        [JsonProperty("SupportedFITSs")]
        public List<int> SupportedFITSs { get; set; }

        /// <summary>   Gets or sets the name of the logical link. </summary>
        [JsonProperty("LogicalLinkName")]
        public string LogicalLinkName { get; set; }
    }
}
