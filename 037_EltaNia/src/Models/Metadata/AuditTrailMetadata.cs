/*
 * Feature metadata extended with one JSON-mapped string naming the service used for reading.
 */
namespace EltaNia.Models.Metadata
{
	using MetadataServices.Models;

	using Newtonsoft.Json;


	public class AuditTrailMetadata : FeatureMetadata
	{
		#region Fields and Autoproperties

		[JsonProperty("ReadService")]
		public string ReadService { get; set; }

		#endregion
	}
}
