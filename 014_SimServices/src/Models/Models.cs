/*
 * Declares classes that XmlSerializer maps to and from XML groups of DTCFF and DTCEDR elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SimServices.Models
{
    public class DTCFFGroup
    {
        [XmlElement("DTCFF")]
        public List<DTCFF> DTCFFs { get; set; }
    }

    public class DTCEDR
    {
        [XmlAttribute("CODE")]
        public string Code { get; set; }
        
        /// <summary>
        /// Each item is written as a P element inside one Parameters wrapper element.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem("P")]
        public SimParameterList Parameters { get; set; }
    }

    public class DTCEDRGroup
    {
        [XmlElement("DTCEDR")]
        public List<DTCEDR> DTCEDRs { get; set; }
    }
}
