using Newtonsoft.Json;
using System.Collections.Generic;

namespace FendeDex.Models
{
    /// <summary>
    /// Contains table row metadata.
    /// </summary>
    /// <seealso cref="FendeDex.Models.GalrotecRowMetadata" />
    public class TableRowMetadata : GalrotecRowMetadata
    {
        /// <summary>
        /// Gets or sets the table row data.
        /// </summary>
        /// <value>
        /// The table row data.
        /// </value>
        [JsonProperty("TableRowData")]
        public Dictionary<string,Dictionary<string,string>> TableRowData { get; set; }
    }
}
