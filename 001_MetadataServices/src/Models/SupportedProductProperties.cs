/*
 * Plain data classes that Newtonsoft.Json fills from product metadata JSON, each JsonProperty
 * attribute tying a property to a JSON key. SupportedProductProperties is the root and holds one
 * ECU. The ECU holds identification groups of Identifier entries, a list of CommunicationGateway
 * entries and subsystem address mappings. The classes contain no logic, so every check or
 * conversion beyond the property types happens in the code that reads them.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MetadataServices.Models
{
	/// <summary>
	/// Most values, including flag-like ones such as SupportsSimulator, IsHidden and
	/// IsSystemRecoverySupported, are typed as string, so their text is kept and never parsed to
	/// bool here.
	/// </summary>
	public class SupportedProductProperties
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("TitleMnemonic")]
        public string TitleMnemonic { get; set; }

        [JsonProperty("SubTitleMnemonic")]
        public string SubTitleMnemonic { get; set; }

        [JsonProperty("SystemType")]
        public string SystemType { get; set; }

        /// <summary>
        /// When a key is missing from the JSON, list properties stay null rather than empty, so
        /// callers should check for null before iterating.
        /// </summary>
        [JsonProperty("ParentSystemIds")]
        public List<string> ParentSystemIds { get; set; }

        [JsonProperty("SystemCategories")]
        public List<string> SystemCategories { get; set; }

        [JsonProperty("ProductCategory")]
        public string ProductCategory { get; set; }

        [JsonProperty("ProductId")]
        public string ProductId { get; set; }

        [JsonProperty("ProductType")]
        public string ProductType { get; set; }

        [JsonProperty("SupportsSimulator")]
        public string SupportsSimulator { get; set; }

        [JsonProperty("IsHidden")]
        public string IsHidden { get; set; }

        /// <summary>
        /// Stays null when the JSON has no ECU object, so nested access such as ECU.Identifications
        /// needs a null check.
        /// </summary>
        [JsonProperty("ECU")]
        public ECU ECU { get; set; }

        [JsonProperty("CalibrationFileFormat")]
        public string CalibrationFileFormat { get; set; }

        [JsonProperty("SubSystemConnectionMode")]
        public string SubSystemConnectionMode { get; set; }

        [JsonProperty("IsSystemRecoverySupported")]
        public string IsSystemRecoverySupported { get; set; }

        [JsonProperty("SystemRecoverableOn")]
        public string SystemRecoverableOn { get; set; }
    }

    public class ECU
    {
        [JsonProperty("SourceAddress")]
        public string SourceAddress { get; set; }

        [JsonProperty("CANNetwork")]
        public string CANNetwork { get; set; }

        [JsonProperty("BaudRate")]
        public string BaudRate { get; set; }

        [JsonProperty("Protocol")]
        public string Protocol { get; set; }

        [JsonProperty("VariantId")]
        public string VariantId { get; set; }

        [JsonProperty("Identifications")]
        public Identification Identifications { get; set; }

        [JsonProperty("CommunicationGateways")]
        public List<CommunicationGateway> CommunicationGateways { get; set; }

        [JsonProperty("SystemStateIdentifications")]
        public SystemStateIdentification SystemStateIdentifications { get; set; }

        /// <summary>
        /// The JSON value must be a non-negative integer that fits in uint, or deserialization
        /// fails; when the key is missing, the value stays 0.
        /// </summary>
        [JsonProperty("RequestCANID")]
        public uint RequestCANID { get; set; }

        [JsonProperty("ResponseCANID")]
        public uint ResponseCANID { get; set; }

        /// <summary>
        /// When the key is missing, the value stays 0.
        /// </summary>
        [JsonProperty("DTCMask")]
        public int DTCMask { get; set; }

        [JsonProperty("PingRequest")]
        public string PingRequest { get; set; }

        [JsonProperty("PingResponse")]
        public string PingResponse { get; set; }

        [JsonProperty("AddressingMode")]
        public string AddressingMode { get; set; }

        [JsonProperty("SubsystemAddressMappings")]
        public List<SubsystemAddressMapping> SubsystemAddressMappings { get; set; }
    }

    /// <summary>
    /// Pairs a Condition string with its identifiers, whereas SystemStateIdentification below
    /// carries identifiers only.
    /// </summary>
    public class Identification
    {
        [JsonProperty("Condition")]
        public string Condition { get; set; }

        [JsonProperty("Identifiers")]
        public List<Identifier> Identifiers { get; set; }
    }

    public class SystemStateIdentification
    {
        [JsonProperty("Identifiers")]
        public List<Identifier> Identifiers { get; set; }
    }

    public class Identifier
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("Overrideable")]
        public string Overrideable { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// This is the only bool in Identifier, so a missing key reads as false, unlike
        /// Overrideable, which is kept as text.
        /// </summary>
        [JsonProperty("Readbyidentifier")]
        public bool Readbyidentifier { get; set; }
    }

    public class CommunicationGateway
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
