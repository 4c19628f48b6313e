using Newtonsoft.Json;
using System.Collections.Generic;

namespace FendeDex.Models
{
    /// <summary>
    /// The class to contain Widget UpDown configuration properties.
    /// </summary>
    public class CustomUpDownRowMetadata : GalrotecRowMetadata
    {
        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("NameVisible")]
        public bool NameVisible { get; set; }

        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("HeaderRowVisible")]
        public bool HeaderRowVisible { get; set; }

        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("UnitVisible")]
        public bool UnitVisible { get; set; }

        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("MinValue")]
        public double MinValue { get; set; }

        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("MaxValue")]
        public double MaxValue { get; set; }

        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("Divider")]
        public int Divider { get; set; }

        /// <summary>
        /// Property exposed directly on widget to customize widget.
        /// </summary>
        [JsonProperty("OptionalControls")]
        public List<CustomUpDownRowMetadata> OptionalControls { get; set; }
    }
}
