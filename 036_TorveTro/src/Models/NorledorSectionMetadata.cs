/*
 * Describes one section in metadata JSON: its id, its mnemonic and the row metadata it contains.
 * Rows stays null, not empty, when the key is missing.
 */
using System.Collections.Generic;
using Common;
using Applications.Core;
using Common.Models;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace TorveTro.Models
{
	internal class NorledorSectionMetadata
	{
		private string id;
		private string mnemonic;
		private List<NorledorRowMetadata> rows;

		[JsonProperty("Id")]
		public string Id { get => id; set => id = value; }

		[JsonProperty("Mnemonic")]
		public string Mnemonic { get => mnemonic; set => mnemonic = value; }

		[JsonProperty("Rows")]
		public List<NorledorRowMetadata> Rows { get => rows; set => rows = value; }
	}
}
