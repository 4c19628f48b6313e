namespace EltaNia.Models.Rules
{
	using Common;

	/// <summary>
	/// Read-only outside this assembly, since the setters are internal.
	/// </summary>
	public class RuleResult
	{
		#region Fields and Properties

		/// <summary>
		/// The ID of the rule.
		/// </summary>
		public string RuleID { get; internal set; }

		/// <summary>
		/// The status of the rule.
		/// </summary>
		public RuleStatus Status { get; internal set; }

		/// <summary>
		/// The result string.
		/// </summary>
		public string Tooltip { get; internal set; }

		#endregion Fields and Properties
	}
}
