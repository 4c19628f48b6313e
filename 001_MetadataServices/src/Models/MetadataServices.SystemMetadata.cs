using System.Collections.Generic;
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    /// <summary>
    /// Maps a vehicle subsystem to ECU addressing information.
    /// </summary>
    public class SubsystemAddressMapping
    {
        /// <summary>
        /// Gets or sets the subsystem identifier.
        /// </summary>
        [JsonProperty("subsystemId")]
        public string SubsystemId { get; set; }
        /// <summary>
        /// Gets or sets the mapping identifier.
        /// </summary>
        [JsonProperty("mappingId")]
        public int MappingId { get; set; }
        /// <summary>
        /// Gets or sets the CAN identifier used for requests.
        /// </summary>
        [JsonProperty("RequestCanId")]
        public uint RequestCanId { get; set; }
        /// <summary>
        /// Gets or sets the CAN identifier used for responses.
        /// </summary>
        [JsonProperty("ResponseCanId")]
        public uint ResponseCanId { get; set; }
    }

    /// <summary>
    /// Represents metadata describing a service system.
    /// </summary>
    public class SystemMetadata
    {
        /// <summary>
        /// Gets or sets the system identifier.
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the supported features.
        /// </summary>
        [JsonProperty("SupportedFeatures")]
        public List<string> SupportedFeatures { get; set; }

        /// <summary>
        /// Gets or sets the product configuration.
        /// </summary>
        [JsonProperty("productconfiguration")]
        public ProductConfiguration ProductConfiguration { get; set; }
    }

    /// <summary>
    /// Represents product configuration metadata.
    /// </summary>
    public class ProductConfiguration
    {
        /// <summary>
        /// Stays null when the key is absent, so callers must check before reading retry or delay
        /// values.
        /// </summary>
        [JsonProperty("SAVECONFIGURATIONDATA")]
        public SaveConfigData SaveConfigurationData { get; set; }

        /// <summary>
        /// Null when absent; both template flags below then read as unavailable only if callers
        /// treat null as false.
        /// </summary>
        [JsonProperty("WORKORDERCONFIG")]
        public WorkOrderConfig WorkOrderConfig { get; set; }
    }

    /// <summary>
    /// Represents work order configuration support.
    /// </summary>
    public class WorkOrderConfig
    {
        /// <summary>
        /// A missing key deserializes to false, so transfer is off by default.
        /// </summary>
        [JsonProperty("SUPPORTS_TEMPLATE_TRANSFER")]
        public bool SupportsTemplateTransfer { get; set; }

        [JsonProperty("SUPPORTS_TEMPLATE_CREATION")]
        public bool SupportsTemplateCreation { get; set; }
    }

    /// <summary>
    /// Represents save configuration timings.
    /// </summary>
    public class SaveConfigData
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        /// <summary>
        /// Missing in the JSON, this stays 0; a negative number is accepted as read, as no range
        /// check is made here.
        /// </summary>
        [JsonProperty("RETRYCOUNT")]
        public int RetryCount { get; set; }

        /// <summary>
        /// The unit is not stated by this class; callers must agree on it, and a missing key yields
        /// 0.
        /// </summary>
        [JsonProperty("DELAYTIME")]
        public int DelayTime { get; set; }

        /// <summary>
        /// The JSON key must match "OPERATIONDELAYTIME" exactly as written; this class sets no
        /// default, so an absent key leaves the value at 0.
        /// </summary>
        [JsonProperty("OPERATIONDELAYTIME")]
        public int OperationDelayTime { get; set; }
    }
}
