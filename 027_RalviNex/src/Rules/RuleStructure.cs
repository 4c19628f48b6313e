/*
 * Rule shapes for Newtonsoft.Json, where each serialized property's JsonProperty name matches the
 * property name, so JSON keys equal the C# names. Rule holds the fields common to every rule, and
 * SimpleRule and LimitRule add an operator with its operand. RuleMetadata keeps its type and rule
 * body as plain strings, and RuleResult pairs a rule ID with a status and tooltip.
 */
using Newtonsoft.Json;
using RalviNex.Models;

namespace RalviNex.Rules
{
	public interface IRule
	{
		[JsonProperty("Id")]
		string Id { get; }
		[JsonProperty("Type")]
		RuleType Type { get; }
		[JsonProperty("RuleAccessType")]
		RuleAccessType RuleAccessType { get; }
	}

	public class Rule : IRule
	{
		[JsonProperty("Id")]
		public string Id { get; set; }

		[JsonProperty("Type")]
		public RuleType Type { get; set; }

		[JsonProperty("RuleAccessType")]
		public RuleAccessType RuleAccessType { get; set; }
	}

	public class SimpleRule : Rule
	{
		[JsonProperty("ParameterId")]
		public string ParameterId { get; set; }

		[JsonProperty("DependencyParameterId")]
		public string DependencyParameterId { get; set; }

		[JsonProperty("Operator")]
		public RuleOperator Operator { get; set; }

		[JsonProperty("OperandType")]
		public RuleOperandType OperandType { get; set; }

		[JsonProperty("Operand")]
		public string Operand { get; set; }

		[JsonProperty("FixedValue")]
		public string FixedValue { get; set; }
	}

	/// <summary>
	/// Unlike SimpleRule, a LimitRule names no ParameterId of its own.
	/// </summary>
	public class LimitRule : Rule
	{
		[JsonProperty("LimitType")]
		public LimitType LimitType { get; set; }

		[JsonProperty("Operator")]
		public RuleOperator Operator { get; set; }

		[JsonProperty("OperandType")]
		public RuleOperandType OperandType { get; set; }

		[JsonProperty("Operand")]
		public string Operand { get; set; }
	}

	/// <summary>
	/// Rule is a string rather than a Rule object, so JSON must supply it as a string value; a
	/// nested JSON object here fails to deserialize.
	/// </summary>
	public class RuleMetadata
	{
		[JsonProperty("Id")]
		public string Id { get; set; }

		[JsonProperty("Type")]
		public string Type { get; set; }

		[JsonProperty("Rule")]
		public string Rule { get; set; }
	}

	/// <summary>
	/// The setters are internal, so only code in this assembly can fill in a result, while other
	/// assemblies can only read it.
	/// </summary>
	internal class RuleResult
	{
		public string RuleID { get; internal set; }

		public RuleStatus Status { get; internal set; }

		public string Tooltip { get; internal set; }
	}
}
