/*
 * Declares the classes that Newtonsoft.Json fills from configuration JSON to describe feature rows
 * and grid layouts, plus a class for J1939 diagnostic trouble codes. A grid row is a feature row
 * with added column and row lists, and each grid row holds items that point to parameters by id.
 * Each JsonProperty key matches its property name.
 */
using Applications.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BraviMex.Models
{
    class BP74EFeatureRowProperties
    {
        [JsonProperty("ParameterId")]
        public string ParameterId { get; set; }

        [JsonProperty("RowType")]
        public string RowType { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("ReadOnly")]
        public bool ReadOnly { get; set; }

        [JsonProperty("Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Byte, so only node numbers 0 to 255 fit.
        /// </summary>
        [JsonProperty("NodeId")]
        public byte NodeId { get; set; }
    }

    /// <summary>
    /// Inherits every plain row field, so a grid can stand wherever a row is expected. Columns and
    /// Rows stay null when the JSON omits them.
    /// </summary>
    class BP74EFeatureGridRowProperties : BP74EFeatureRowProperties
    {
        [JsonProperty("Columns")]
        public List<BP74EGridColumnProperties> Columns { get; set; }

        [JsonProperty("Rows")]
        public List<BP74EGridRowProperties> Rows { get; set; }
    }

    class BP74EGridColumnProperties
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }

        [JsonProperty("NodeId")]
        public byte NodeId { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }
    }

    class BP74EGridRowProperties
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Mnemonic")]
        public string Mnemonic { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("Items")]
        public List<BP74EGridRowItemProperties> Items { get; set; }
    }

    class BP74EGridRowItemProperties
    {
        [JsonProperty("ParameterId")]
        public string ParameterId { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// Setters other than LampColor's are internal, so code outside this assembly can read these
    /// values but can't set them. These are auto-properties, so setting them raises no change
    /// notification of their own.
    /// </summary>
    public class BP74EJ1939DTC : ObservableObject
    {
        public String FaultCode { get; internal set; }
        public String Description { get; internal set; }
        public int SPN { get; internal set; }
        public int FMI { get; internal set; }
        public byte OccurenceCount { get; internal set; }
        public bool ConversionMethod { get; internal set; }
        public String LampColor { get; set; }
    }

}
