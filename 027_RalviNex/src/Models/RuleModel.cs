/*
 * Enumerations for rule kind, access mode, comparison operator, operand source and limit
 * direction, and the outcome codes a rule check reports.
 */
namespace RalviNex.Models
{
	public enum RuleType
	{
		SimpleRule,
		ComplexRule,
		LimitRule
	}

	public enum RuleAccessType
	{
		Read,
		Write,
		Runtime
	}

	public enum RuleOperator
	{
		LessThan,
		GreaterThan,
		LessThanEqual,
		GreaterThanEqual,
		NotEqual,
		Equal
	}

	public enum RuleOperandType
	{
		FixedValue,
		Parameter,
		Complex
	}

	public enum LimitType
	{
		LowerLimit,
		UpperLimit
	}

	/// <summary>
	/// Outcome codes stored in RuleResult.Status.
	/// </summary>
	public enum RuleStatus
	{
		Pass,
		ReadBlocked,
		WriteBlocked,
		TISBlocked,
		UpperLimitExceeded,
		LowerLimitExceeded
	}
}
