/*
 * Extends the base feature metadata with a mnemonic and a list of section metadata. Newtonsoft
 * reads both from JSON under the key names given in the attributes.
 */
using System.Collections.Generic;
using Common;
using Applications.Core;
using Common.Models;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace TorveTro.Models
{
	internal class NorledorFeatureMetadata:FeatureMetadata
	{
		private string mnemonic;
		private List<NorledorSectionMetadata> sections;

		[JsonProperty("Mnemonic")]
		public string Mnemonic { get => mnemonic; set => mnemonic = value; }

		[JsonProperty("Sections")]
		public List<NorledorSectionMetadata> Sections { get => sections; set => sections = value; }
	}
}
