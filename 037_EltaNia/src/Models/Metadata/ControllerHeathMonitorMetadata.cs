/*
 * Feature metadata that deserializes a list of HealthParameter entries from the JSON key
 * HealthParameters, adding nothing else to the base class.
 */
namespace EltaNia.Models.Metadata
{
	using System.Collections.Generic;

	using EltaNia.Models.Feature.ControllerHealthMonitor;

	using MetadataServices.Models;

	using Newtonsoft.Json;


	public class ControllerHeathMonitorMetadata : FeatureMetadata
	{
		#region Fields and Autoproperties

		[JsonProperty("HealthParameters")]
		public List<HealthParameter> HealthParameters { get; set; }

		#endregion
	}
}
