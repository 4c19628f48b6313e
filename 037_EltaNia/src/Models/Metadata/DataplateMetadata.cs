/*
 * Feature metadata with a plain list of strings under the JSON key Parameters, the same shape as
 * DMLMetadata.
 */
namespace EltaNia.Models.Metadata
{
	using System.Collections.Generic;

	using MetadataServices.Models;

	using Newtonsoft.Json;


	public class DataplateMetadata : FeatureMetadata
	{
		#region Fields and Autoproperties

		[JsonProperty("Parameters")]
		public List<string> Parameters { get; set; }

		#endregion
	}
}
