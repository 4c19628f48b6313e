/*
 * Feature metadata holding a list of field descriptions.
 */
namespace EltaNia.Models.Metadata
{
	using System.Collections.Generic;

	using MetadataServices.Models;


	public class BatteryDashboardMetadata : FeatureMetadata
	{
		#region Fields and Autoproperties	

		/// <summary>
		/// With no JsonProperty attribute, Newtonsoft.Json uses the property name as the JSON key.
		/// </summary>
		public IList<FieldMetadata> Fields { get; set; }

		#endregion
	}
}
