/*
 * JSON shape of one channel for Newtonsoft.Json, with each property bound through JsonProperty to
 * the key of the same name.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace BraviMex.Models
{
    internal class BP74EChannelProperties
    {
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }
        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }
        /// <summary>
        /// Each entry deserializes into BP74ENodeProperties; if the key is absent the list stays
        /// null.
        /// </summary>
        [JsonProperty("Nodes")]
        public List<BP74ENodeProperties> Nodes { get; set; }
        [JsonProperty("SupportedFeatures")]
        public List<string> SupportedFeatures { get; set; }
    }
}
