/*
 * Carries one enumeration entry for JSON: an integer Key with its SymbolicName and Mnemonic, under
 * those exact property names.
 */
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class EnumInfo
    {
        [JsonProperty("Key")]
        public int Key { get; set; }
        [JsonProperty("SymbolicName")]
        public string SymbolicName { get; set; }
        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }
    }
}
