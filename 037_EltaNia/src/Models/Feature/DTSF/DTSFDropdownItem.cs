/*
 * Holds one dropdown entry whose Text is read from and written to the JSON key "Mnemonic",
 * alongside its index and display order.
 */
using System;

using EltaNia.Models.Feature.DTSF;

using Newtonsoft.Json;

namespace EltaNia.Models.Feature.DTSF
{
    public class DTSFDropdownItem 
    {
        [JsonProperty("Mnemonic")]
        public string Text { get; set; }
        public int Index { get; set; }
        public int DisplayOrder { get; set; }
    }
}
