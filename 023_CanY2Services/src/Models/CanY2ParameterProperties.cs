using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using MetadataServices.Models;

namespace CanY2Services.Models;

/// <summary>
/// Adds multiplexer conditions to the shared parameter metadata.
/// </summary>
public class CanY2ParameterProperties : ParameterProperties
{
    /// <summary>
    /// Gets or sets the multiplexer conditions.
    /// </summary>
    [JsonProperty("Mux")]
    public List<MuxInfo> Mux { get; set; }
}
