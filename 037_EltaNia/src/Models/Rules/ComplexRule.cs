/*
 * Extends Rule with a parameter ID, a runtime flag, a user-edited double and an integer TISId.
 */
namespace EltaNia.Models.Rules
{
	using Common.Models;

	public class ComplexRule : Rule
	{
		#region Fields and Autoproperties
		
		public string ParameterId { get; set; }
		public bool IsRuntimeRule { get; set; }
		public double UserEditedValue { get; set; }
		public int TISId { get; set; }

		#endregion
	}
}
