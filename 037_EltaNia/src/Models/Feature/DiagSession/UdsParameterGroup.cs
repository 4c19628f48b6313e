/*
 * Collects UdsParameter entries under one identifier, with a read status and a source address,
 * using the same JSON layout as FaultGroup.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EltaNia.Models.Feature.DiagSession
{
    public class UdsParameterGroup
    {
        [JsonProperty("SMN", Order = 1)]
        public string SMN { get; set; }

        [JsonProperty("readStatus", Order = 2)]
        public string ReadStatus { get; set; }

        [JsonProperty("sourceAddress", Order = 3)]
        public string SourceAddress { get; set; }

        [JsonProperty("parameterList", Order = 4)]
        public List<UdsParameter> ParameterList { get; set; }

        public UdsParameterGroup()
        {
            // Initialized empty so that entries can be appended directly, and JSON without
            // parameterList still gives an empty list.
            ParameterList = new List<UdsParameter>();
        }
    }
}
