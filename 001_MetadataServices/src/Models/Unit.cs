/*
 * Maps a JSON unit record with its mnemonic, name and families as one string; nothing here fills
 * the UnitFamilies set from that string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class Unit
    {
        [JsonProperty("unitMnemonic")]
        public string UnitMnemonic { get; set; }
        [JsonProperty("unit")]
        public string UnitName { get; set; }
        [JsonProperty("unitFamilies")]
        public string UnitFamiliesString { get; set; }
        public HashSet<string> UnitFamilies { get; set; }
    }
}
