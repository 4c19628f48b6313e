/*
 * Feature metadata with a plain list of strings under the JSON key Parameters, the same shape as
 * DataplateMetadata.
 */
namespace EltaNia.Models.Metadata
{
	using System.Collections.Generic;

	using MetadataServices.Models;

	using Newtonsoft.Json;


	public class DMLMetadata : FeatureMetadata 
	{
		#region Fields and Properties

		[JsonProperty("Parameters")]
		public List<string> Parameters { get; set; }

		#endregion
	}
}
