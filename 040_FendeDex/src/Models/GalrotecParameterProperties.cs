using MetadataServices.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FendeDex.Models
{
    /// <summary>
    /// To hold enhanced parameter properties(other than object based parameter properties, i.e. OC type parameter properties ).
    /// This allow us to support additional capability like muxing of the standard ParameterProperties without ext public data member to revised
    /// property set for the parameter in column (as done by default platform), but to keep them as it is.
    /// </summary>
    /// <seealso cref="MetadataServices.Models.ParameterProperties" />
    public class GalrotecParameterProperties : ParameterProperties
    {
        /// <summary>
        /// This object list hold the data for other parameter  which map to this ParameterProperties across various columns,
        /// through this object, the first parameter detail will have both the primary parameter properties as well as multi columm wise parameters..
        /// </summary>
        [JsonProperty("Mux")]
        public List<MuxInfo> Mux { get; set; }
    }
}
