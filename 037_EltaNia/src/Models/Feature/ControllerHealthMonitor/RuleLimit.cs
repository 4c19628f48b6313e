/*
 * Maps the JSON keys "operator" and "value" onto an operator string and a double.
 */
using Newtonsoft.Json;

namespace EltaNia.Models.Feature.ControllerHealthMonitor
{
    public class RuleLimit
    {
        [JsonProperty("operator")]
        public string Operator { get; set; }
        [JsonProperty("value")]
        public double Value { get; set; }
    }
}
