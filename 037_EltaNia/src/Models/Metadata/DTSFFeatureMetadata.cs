/*
 * Feature metadata that deserializes the list of SupportedDTSF entries from the JSON key
 * SupportedDTSFs.
 */
namespace EltaNia.Models.Metadata
{
	using System.Collections.Generic;

	using EltaNia.Models.Feature.DTSF;

	using MetadataServices.Models;

	using Newtonsoft.Json;

	public class DTSFFeatureMetadata : FeatureMetadata
	{
		#region Fields and Autoproperties

		[JsonProperty("SupportedDTSFs")]
		public List<SupportedDTSF> SupportedDTSFs { get; set; }

		#endregion
	}
}
