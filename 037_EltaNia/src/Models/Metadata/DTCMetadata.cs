/*
 * Feature metadata for DTC handling: two service names for reading and clearing, a status mask,
 * the DTC definitions and a list of indexed status mnemonics, each mapped to a same-named JSON
 * key.
 */
namespace EltaNia.Models.Metadata
{
	using System.Collections.Generic;

	using MetadataServices.Models;

	using Newtonsoft.Json;


	public class DTCMetadata : FeatureMetadata
	{
		#region Fields and Autoproperties

		[JsonProperty("ReadDTCService")]
		public string ReadDTCService { get; set; }

		[JsonProperty("ClearDTCService")]
		public string ClearDTCService { get; set; }

		/// <summary>
		/// Declared as byte, so it holds one 8-bit value from 0 to 255.
		/// </summary>
		[JsonProperty("StatusMask")]
		public byte StatusMask { get; set; }

		[JsonProperty("DTC")]
		public List<DTCProperties> DTC { get; set; }

		[JsonProperty("DTCStatus")]
		public List<DTCStatusProperties> DTCStatus { get; set; }

		#endregion
	}


	/// <summary>
	/// Pairs an integer Index with a Mnemonic string; DTCMetadata.DTCStatus holds a list of these.
	/// </summary>
	public class DTCStatusProperties
	{
		#region Fields and Autoproperties

		[JsonProperty("Index")]
		public int Index { get; set; }

		[JsonProperty("Mnemonic")]
		public string Mnemonic { get; set; }

		#endregion
	}
}
