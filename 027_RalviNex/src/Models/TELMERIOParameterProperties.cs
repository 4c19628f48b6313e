using System.Collections.Generic;
using MetadataServices;
using MetadataServices.Models;
using Newtonsoft.Json;
using Common;

namespace RalviNex.Models
{
    /// <summary>
    /// Identifier Assignable To A Parameter
    /// </summary>
    public class TELMERIOParameterProperties : ParameterProperties
    {
        /// <summary>   Gets or sets the use s tis. </summary>
        [JsonProperty("UsesTIS")]
        public List<FTIS> UsesTIS { get; set; }

        /// <summary>   Gets or sets the control tis. </summary>
        [JsonProperty("ControlTIS")]
        public FTIS ControlTIS { get; set; }

        /// <summary>   Gets a value indicating whether the save and restore. </summary>
        [JsonProperty("SaveAndRestore")]
        public bool SaveAndRestore { get; set; }
    }
}
