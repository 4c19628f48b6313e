/*
 * Carries CANOpen-specific parameter settings on top of the inherited parameter properties, read
 * by Newtonsoft.Json from keys spelled exactly like each property.
 */
namespace BraviMex.Models
{
    using MetadataServices.Models;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents properties of parameters that are specific to CANOpen
    /// requests.
    /// </summary>
    internal class CANOpenParameterProperties : ParameterProperties
    {
        [JsonProperty("RequestType")]
        public CANOpenRequestType RequestType { get; set; }

        /// <summary>
        /// A 16-bit object dictionary index, so values run from 0 to 65535.
        /// </summary>
        [JsonProperty("ObjectIndex")]
        public ushort ObjectIndex { get; set; }

        /// <summary>
        /// An 8-bit entry within that index, from 0 to 255.
        /// </summary>
        [JsonProperty("SubIndex")]
        public byte SubIndex { get; set; }

        [JsonProperty("MCUType")]
        public MCUType MCUType { get; set; }

        [JsonProperty("PDORequestType")]
        public PDORequestType PDORequestType { get; set; }
    }
}
