using System.Collections.Generic;
using MetadataServices.Models;

namespace BraviMex.Models
{
    /// <summary>
    /// The only difference from SystemMetadata is we've added the Channels.
    /// </summary>
    class BP74ESystemProperties : SystemMetadata
    {
        /// <summary>
        /// Channels come from the same json as the rest of SystemMetadata, under the key Channels.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Channels")]
        public List<BP74EChannelProperties> Channels { get; set; }
    }
}
