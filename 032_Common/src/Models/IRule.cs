using Newtonsoft.Json;

namespace Common.Models
{
    /// <summary>
    /// Defines the rules interface
    /// </summary>
    public interface IRule
    {
        /// <summary>
        /// Rule Id
        /// </summary>
        [JsonProperty("Id")]
        string Id { get; }

        /// <summary>
        /// Type of rule 
        /// </summary>
        [JsonProperty("Type")]
        RuleType Type { get; }

        /// <summary>
        /// The JSON property names match the member names, so a rename keeps the serialized form
        /// only if the attribute stays the same.
        /// </summary>
        [JsonProperty("RuleAccessType")]
        RuleAccessType RuleAccessType { get; }
    }
}
