/*
 * Plain data classes that Newtonsoft.Json fills from metadata JSON describing a DTSF feature, with
 * each property bound to a JSON key by its JsonProperty attribute. A DTSFMetadata root holds a
 * list of sections. Each section holds input, output and item entries, status texts and mnemonics,
 * and input entries can nest further inputs. The classes hold no logic, so any key missing from
 * the JSON leaves its property at the type default: null for strings and lists, 0 for ints, false
 * for bools.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using EltaNia.Models.Feature.DTSF;
using MetadataServices.Models;

namespace EltaNia.Models.Metadata
{
    /// <summary>
    /// Root object; its remaining fields come from the FeatureMetadata base class.
    /// </summary>
    public class DTSFMetadata : FeatureMetadata
    {
        [JsonProperty("FTIS")]
        public FTIS FTIS { get; set; }

        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }

        [JsonProperty("StatusParameterId")]
        public string StatusParameterId { get; set; }
        
        /// <summary>
        /// The JSON key "OperationParameterId" is read into a property named OperationId, so
        /// renaming either side alone breaks the mapping.
        /// </summary>
        [JsonProperty("OperationParameterId")]
        public string OperationId { get; set; }

        /// <summary>
        /// Null, not empty, when the JSON has no "SectionInfo" key.
        /// </summary>
        [JsonProperty("SectionInfo")]
        public List<DTSFSectionMetadata> SectionInfo { get; set; }
    }

    public class DTSFSectionMetadata
    {
        [JsonProperty("OperationId")]
        public string OperationId { get; set; }

        [JsonProperty("ParameterId")]
        public string ParameterId { get; set; }

        /// <summary>
        /// Inputs, Outputs and Items all share the DTSFInputMetadata shape.
        /// </summary>
        [JsonProperty("Inputs")]
        public List<DTSFInputMetadata> Inputs { get; set; }

        [JsonProperty("Outputs")]
        public List<DTSFInputMetadata> Outputs { get; set; }

        [JsonProperty("Items")]
        public List<DTSFInputMetadata> Items { get; set; }

        [JsonProperty("StatusInfo")]
        public List<StatusInfoMetadata> StatusInfo { get; set; }

        /// <summary>
        /// Zero when the key is absent; nothing in these classes sorts by it.
        /// </summary>
        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// An absent key leaves the enum at its zero value.
        /// </summary>
        [JsonProperty("Type")]
        public DTSFFeatureSectionType Type { get; set; }

        [JsonProperty("Monitors")]
        public List<string> Monitors { get; set; }

        [JsonProperty("Logs")]
        public List<string> Logs { get; set; }

        [JsonProperty("TitleMnemonic")]
        public string TitleMnemonic { get; set; }

        [JsonProperty("SubTitleMnemonic")]
        public string SubTitleMnemonic { get; set; }

        [JsonProperty("DescriptionMnemonic")]
        public string DescriptionMnemonic { get; set; }

        [JsonProperty("InstructionMnemonic")]
        public string InstructionMnemonic { get; set; }
    }

    /// <summary>
    /// Recursive through its own Inputs list, so entries can nest to any depth the JSON gives.
    /// </summary>
    public class DTSFInputMetadata
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Orientation")]
        public DTSFArrayOrientation Orientation { get; set; }

        [JsonProperty("Inputs")]
        public List<DTSFInputMetadata> Inputs { get; set; }

        [JsonProperty("Columns")]
        public List<DTSFGridColumnInfoMetadata> Columns { get; set; }

        [JsonProperty("Options")]
        public List<DTSFDropdownItem> Options { get; set; }

        [JsonProperty("TextMnemonic")]
        public string TextMnemonic { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("Type")]
        public DTSFInputType Type { get; set; }

        [JsonProperty("ArgumentName")]
        public string ArgumentName { get; set; }

        [JsonProperty("Action")]
        public string Action { get; set; }

        [JsonProperty("IsHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("DefaultValue")]
        public string DefaultValue { get; set; }
    }

    public class DTSFGridColumnInfoMetadata
    {
        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("Type")]
        public DTSFInputType Type { get; set; }

        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }
    }

    /// <summary>
    /// Pairs a numeric status Key with the mnemonic shown for it.
    /// </summary>
    public class StatusInfoMetadata
    {
        /// <summary>Status mnemonics the DTSF tests show while and after they run.</summary>
        public const string STATUS_COMPLETED = "DT_STATUS_COMPLETED", STATUS_IN_PROGRESS = "DT_STATUS_INPROGRESS", STATUS_UNKNOWN_ERROR = "DT_STATUS_UNKNOWN";

        [JsonProperty("Key")]
        public int Key { get; set; }

        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }
    }

    public class FieldMetadata
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Read from the JSON key "Parameter", not "ParameterId".
        /// </summary>
        [JsonProperty("Parameter")]
        public string ParameterId { get; set; }
    }
}
