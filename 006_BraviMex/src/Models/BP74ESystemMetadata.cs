/*
 * Newtonsoft.Json mapping of system metadata. It nests a system Id and its supported features, a
 * list of channels (each with baud rate, display order, mnemonic, features and nodes), and for
 * each node an id, a mnemonic and parameter ids. A key missing from the JSON leaves its property
 * at the default: null for strings and lists, zero for numbers.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace BraviMex.Models
{
    public class BP74ESystemMetadata
    {
        [JsonProperty("Channels")]
        public List<Channel> Channels { get; set; }
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("SupportedFeatures")]
        public List<string> SupportedFeatures { get; set; }

    }

    /// <summary>
    /// Read from the JSON's BaudRate key; BP74EChannel keeps a similar value under the name
    /// DefaultBaud.
    /// </summary>
    public class Channel
    {
        [JsonProperty("BaudRate")]
        public int BaudRate { get; set; }
        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }
        [JsonProperty("Nodes")]
        public List<Node> Nodes { get; set; }
        [JsonProperty("SupportedFeatures")]
        public List<string> SupportedFeatures { get; set; }


    }

    public class Node
    {
        /// <summary>
        /// Unlike the string Ids of the system and its channels, this one is an int, so a node id
        /// that cannot be read as an integer makes deserialization fail.
        /// </summary>
        [JsonProperty("Id")]
        public int Id { get; set; }
        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }
        [JsonProperty("ParameterIds")]
        public List<string> ParameterIds { get; set; }
    }
}
