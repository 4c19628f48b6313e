/*
 * Describes one parameter's metadata as a JSON-mapped object: identifiers, bit location, scaling,
 * range, units, enumerations and read/write expressions. Elements holds child ParameterProperties,
 * so parameters can nest. The constructor starts impactedParameters as an empty list, and the
 * Rules setter turns null into an empty list.
 */
using System;
using System.Collections.Generic;
using Common;
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    public class ParameterProperties
    {
        /// <summary>
        /// Backing field for Rules; it stays null until Rules is first assigned, because the
        /// constructor does not set it.
        /// </summary>
        private List<string> rules;

        public ParameterProperties()
        {
            // Starting with an empty list lets callers add impacted parameter ids without a null
            // check when the JSON leaves this key out.
            impactedParameters = new List<string>();
        }

        [JsonProperty("Id")]
        public String Id { get; set; }

        [JsonProperty("Index")]
        public int Index { get; set; }

        [JsonProperty("DID")]
        public String DID { get; set; }
        [JsonProperty("OverrideDID")]
        public String OverrideDID { get; set; }
        [JsonProperty("CANId")]
        public ulong CANId { get; set; }
        [JsonProperty("NameMnemonic")]
        public String NameMnemonic { get; set; }
        [JsonProperty("FixedDisplayUnitMnemonic")]
        public String FixedDisplayUnitMnemonic { get; set; }
        [JsonProperty("UnitMnemonic")]
        public String UnitMnemonic { get; set; }
        [JsonProperty("UnitFamily")]
        public String UnitFamily { get; set; }
        [JsonProperty("DataType")]
        public ValueDataType DataType { get; set; }
        [JsonProperty("DisplayFormat")]
        public String DisplayFormat { get; set; }
        [JsonProperty("Enumerations")]
        public List<EnumInfo> Enumerations { get; set; }
        /// <summary>
        /// Nested parameters of this same type, so a composite parameter carries its own children;
        /// nothing here limits the depth.
        /// </summary>
        [JsonProperty("Elements")]
        public List<ParameterProperties> Elements { get; set; }
        [JsonProperty("ByteOrder")]
        public ByteOrder ByteOrder { get; set; }
        [JsonProperty("ScalarMultiplier")]
        public double ScalarMultiplier { get; set; }
        [JsonProperty("Offset")]
        public double Offset { get; set; }
        [JsonProperty("StartBit")]
        public int StartBit { get; set; }
        [JsonProperty("BitLength")]
        public int BitLength { get; set; }
        [JsonProperty("Min")]
        public double Min { get; set; }
        [JsonProperty("Max")]
        public double Max { get; set; }
        [JsonProperty("Mask")]
        public long Mask { get; set; }
        [JsonProperty("ReadExp")]
        public ExpInfo ReadExp { get; set; }
        [JsonProperty("WriteExp")]
        public ExpInfo WriteExp { get; set; }
        /// <summary>
        /// Unlike the other keys, this JSON name starts lowercase, matching the property name
        /// exactly.
        /// </summary>
        [JsonProperty("impactedParameters")]
        public List<string> impactedParameters { get; set; }
        [JsonProperty("Denominator")]
        public double Denominator { get; set; }
        [JsonProperty("IncludeInTemplate")]
        public bool IncludeInTemplate { get; set; }
        [JsonProperty("Rules")]
        public List<string> Rules
        {
            get { return rules; }
            // Assigning null, including a JSON null, stores a fresh empty list, so after any
            // assignment the getter never returns null.
            set { rules = value ?? new List<string>(); }
        }
    }
}
