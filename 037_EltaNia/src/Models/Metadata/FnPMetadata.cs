/*
 * Plain data classes shaped for Newtonsoft.Json, with no behavior of their own. FnPMetadata
 * extends FeatureMetadata with a list of element trees and parameter names. RootObject wraps
 * DataArea, which holds a list of Revision entries. UDSParametersMetadata holds only a parameter
 * name list.
 */
using MetadataServices.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EltaNia.Models.Metadata
{
    public class FnPElementMetadata
    {
        [JsonProperty("DID")]
        public string DID { get; set; }
        [JsonProperty("Feature")]
        public bool Feature { get; set; }
        [JsonProperty("DisplayValue")]
        public bool DisplayValue { get; set; }        
        [JsonProperty("Adjustable")]
        public bool Adjustable { get; set; }
        /// <summary>
        /// Elements nest through this list of the same type, so the tree can be any depth; it stays
        /// null when the JSON omits the key.
        /// </summary>
        [JsonProperty("ChildElements")]
        public List<FnPElementMetadata> ChildElements { get; set; }
    }

    public class FnPMetadata : FeatureMetadata
    {
        [JsonProperty("Elements")]
        public List<FnPElementMetadata> Elements { get; set; }
        [JsonProperty("Parameters")]
        public List<string> Parameters { get; set; }

    }

    /// <summary>
    /// Without JsonProperty attributes, Newtonsoft.Json matches JSON keys to these property names,
    /// ignoring case when reading.
    /// </summary>
    public class Revision

    {

        public string ecmPartNumber { get; set; }

        public string ecmCodeBase { get; set; }

        public string ecmCodeRevision { get; set; }

        public string cmiPart { get; set; }

        public string softwarePartNumber { get; set; }

        public string supplierPartVersion { get; set; }

    }



    public class DataArea

    {

        public List<Revision> revisionList { get; set; }

    }



    public class RootObject

    {

        public DataArea DataArea { get; set; }

    }

    public class UDSParametersMetadata
    {
        [JsonProperty("Parameters")]
        public List<string> Parameters { get; set; }
    }
}
