/*
 * Holds a rule's id, type and body as JSON-mapped strings, unlike the enum-typed Rule classes.
 */
using Newtonsoft.Json;

namespace Common.Models
{
    public class RuleMetadata
    {
        [JsonProperty("Id")] public string Id { get; set; }
        [JsonProperty("Type")] public string Type { get; set; }
        [JsonProperty("Rule")] public string Rule { get; set; }
    }
}
