/*
 * Defines JSON-mapped rule models: a base with id, type and access type, and two subtypes that add
 * a comparison operator and an operand. Each JsonProperty pins the JSON key, so renaming a C#
 * property leaves the serialized shape unchanged.
 */
using Newtonsoft.Json;

namespace Common.Models
{
    public class Rule : IRule
    {
        [JsonProperty("Id")] public string Id { get; set; }

        [JsonProperty("Type")] public RuleType Type { get; set; }

        [JsonProperty("RuleAccessType")] public RuleAccessType RuleAccessType { get; set; }
    }

    public class SimpleRule : Rule
    {
        [JsonProperty("ParameterId")] public string ParameterId { get; set; }
        [JsonProperty("DependencyParameterId")] public string DependencyParameterId { get; set; }

        [JsonProperty("Operator")] public RuleOperator Operator { get; set; }

        [JsonProperty("OperandType")] public RuleOperandType OperandType { get; set; }
        /// <summary>
        /// Operand is held as a string whatever OperandType is set to.
        /// </summary>
        [JsonProperty("Operand")] public string Operand { get; set; }

        [JsonProperty("FixedValue")] public string FixedValue { get; set; }
    }

    /// <summary>
    /// Operator, OperandType and Operand are declared here and in SimpleRule separately, not on
    /// Rule, so code that reads them must know the subtype.
    /// </summary>
    public class LimitRule : Rule
    {
        [JsonProperty("LimitType")] public LimitType LimitType { get; set; }

        [JsonProperty("Operator")] public RuleOperator Operator { get; set; }

        [JsonProperty("OperandType")] public RuleOperandType OperandType { get; set; }
        [JsonProperty("Operand")] public string Operand { get; set; }
    }
}
