/*
 * Maps a JSON feature record with an id, a name and two parameter names. Parent has the same
 * shape, so nested parents form a chain that stops at an absent or null Parent.
 */
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class FTIS
    {
        [JsonProperty("ID")]
        public int ID { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("EnableParameter")]
        public string EnableParameter { get; set; }
        [JsonProperty("UserSelectableParameter")]
        public string UserSelectableParameter { get; set; }
        [JsonProperty("Parent")]
        public FTIS Parent { get; set; }
    }
}
