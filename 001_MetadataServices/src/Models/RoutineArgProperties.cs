/*
 * Holds the JSON-mapped properties of one routine argument: its id, bit length, value and base
 * data types, scalar, enumerations, min and max bounds, unit and persistence, plus a nested list
 * of further arguments.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Common;

namespace MetadataServices.Models
{
	public class RoutineArgProperties
	{
		[JsonProperty("Id")]
		public string Id { get; set; }

		[JsonProperty("BitLength")]
		public int BitLength { get; set; }

		[JsonProperty("DataType")]
		public ValueDataType DataType { get; set; }

		[JsonProperty("BaseDataType")]
		public ValueDataType BaseDataType { get; set; }

		[JsonProperty("Scalar")]
		public double Scalar { get; set; }

		[JsonProperty("Enumerations")]
		public List<EnumInfo>   Enumerations { get; set; }

		[JsonProperty("Min")]
		public double Min { get; set; }

		[JsonProperty("Max")]
		public double Max { get; set; }

		[JsonProperty("Unit")]
		public string Unit { get; set; }


		[JsonProperty("Persistence")]
		public short Persistence { get; set; }

		[JsonProperty("Args")]
		public List<RoutineArg> Args { get; set; }

	}

}
