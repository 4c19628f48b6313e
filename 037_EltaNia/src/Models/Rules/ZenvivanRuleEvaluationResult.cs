/*
 * Extends RuleEvaluationResult with the blocking rule, the limiting value as a string and the
 * limiting parameter.
 */
namespace EltaNia.Models.Rules
{
	using BaseServices.Models;

	using Common.Models;


	public class ZenvivanRuleEvaluationResult : RuleEvaluationResult
	{
		#region Fields and Autoproperties	
		
		public IRule BlockingRule { get; set; }
		public string LimitingValue { get; set; }
		public IParameter LimitingParameter { get; set; }

		#endregion
	}
}
