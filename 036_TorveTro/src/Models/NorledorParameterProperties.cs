/*
 * Adds PGN, SRC and Mux to the base parameter properties, mapped from JSON keys of the same names.
 * An omitted number stays zero, and an omitted Mux stays null.
 */
using Common;
using Applications.Core;
using Common.Models;
using Newtonsoft.Json;
using MetadataServices.Models;

namespace TorveTro.Models
{
	public class NorledorParameterProperties:ParameterProperties
	{
		private int pGN;
		private int sRC;
		private MuxInfo mux;
		[JsonProperty("PGN")]
		public int PGN { get => pGN; set => pGN = value; }

		[JsonProperty("SRC")]
		public int SRC { get => sRC; set => sRC = value; }
		[JsonProperty("Mux")]
		public MuxInfo Mux { get => mux; set => mux = value; }
	}
}
