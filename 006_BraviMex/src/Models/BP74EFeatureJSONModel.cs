/*
 * Plain data classes that Newtonsoft.Json fills from feature definition JSON: a feature carries
 * its mnemonic and a list of sections, each section carries ordered rows, and the DTC variant adds
 * a list of DTC entries on top of everything the base feature has.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MetadataServices.Models;

namespace BraviMex.Models
{
    internal class BP74EFeatureProperties : FeatureMetadata
    {
        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }

        [JsonProperty("Sections")]
        public List<BP74EFeatureSectionProperties> Sections { get; set; }
    }

    internal class BP74EDTCFeatureProperties : BP74EFeatureProperties
    {
        [JsonProperty("DTCs")]
        public List<DTCProperties> DTCs { get; set; }
    }

    internal class BP74EFeatureSectionProperties
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("Rows")]
        public List<BP74EFeatureSectionRowProperties> Rows { get; set; }
    }

    internal class BP74EFeatureSectionRowProperties
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("RowType")]
        public string RowType { get; set; }

        /// <summary>
        /// Row content stays an unparsed string alongside the RowType string; nothing in these
        /// classes interprets or converts either one.
        /// </summary>
        [JsonProperty("Row")]
        public string Row { get; set; }
    }
}
