/*
 * Describes, through XmlSerializer attributes, how an ODX XML document holding a FLASH element
 * maps onto objects. Deserializing into ODX walks the tree: FLASH carries revision data, special
 * data groups, ECU memories and memory connectors, and each connector holds its session
 * descriptions. Wrapper classes such as DocRevisions and SDGs stand for the container elements,
 * and their lists collect the repeated children inside them. The classes hold no logic, and the
 * element and attribute names must match the input exactly, including case.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GTIS5Services.Models
{
    /// <summary>
    /// XmlSerializer checks the document's root element against this name, so a root other than
    /// "ODX" fails deserialization.
    /// </summary>
    [XmlRoot(ElementName ="ODX")]
    public class ODX
    {
        [XmlAttribute("MODEL-VERSION")]
        public string ModelVersion { get; set; }

        [XmlElement(ElementName = "FLASH")]
        public Flash Flash { get; set; }
    }

    public class Flash
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "ADMIN-DATA")]
        public AdminData AdminData { get; set; }

        [XmlElement(ElementName = "SDGS")]
        public SDGs SDGs { get; set; }

        [XmlElement(ElementName = "ECU-MEMS")]
        public EcuMems EcuMems { get; set; }

        [XmlElement(ElementName = "ECU-MEM-CONNECTORS")]
        public EcuMemsConnectors EcuMemConnectors { get; set; }
    }

    public class AdminData
    {
        [XmlElement(ElementName = "DOC-REVISIONS")]
        public DocRevisions DocRevisions { get; set; }
    }

    public class DocRevisions
    {
        /// <summary>
        /// XmlElement on a list, with no XmlArray, reads repeated children placed directly inside
        /// the wrapper element. For example, DOC-REVISIONS with two DOC-REVISION children gives a
        /// list of two entries.
        /// </summary>
        [XmlElement(ElementName = "DOC-REVISION")]
        public List<DocRevision> DocRevisionsList { get; set; }
    }

    public class DocRevision
    {
        [XmlElement(ElementName = "REVISION-LABEL")]
        public string RevisionLabel { get; set; }
        /// <summary>
        /// Kept as raw text with no date parsing, so any date format passes through unchanged.
        /// </summary>
        [XmlElement(ElementName = "DATE")]
        public string Date { get; set; }

    }

    public class SDGs
    {
        [XmlElement(ElementName = "SDG")]
        public List<SDG> SDGsList { get; set; }
    }

    public class SDG
    {
        [XmlElement(ElementName = "SDG-CAPTION")]
        public SDGCaption SDGCaption { get; set; }

        /// <summary>
        /// SD children sit beside SDG-CAPTION inside the same SDG, so one group pairs a caption
        /// with its list of entries.
        /// </summary>
        [XmlElement(ElementName = "SD")]
        public List<SD> SDs { get; set; }
    }

    public class SDGCaption
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }
    }

    public class SD
    {
        /// <summary>
        /// Only the SI attribute is bound here.
        /// </summary>
        [XmlAttribute("SI")]
        public string Si { get; set; }
    }

    public class EcuMems
    {
        [XmlElement(ElementName ="ECU-MEM")]
        public List<EcuMem> EcuMemsList { get; set; }
    }

    public class EcuMemsConnectors
    {
        [XmlElement(ElementName = "ECU-MEM-CONNECTOR")]
        public List<EcuMemConnector> EcuMemConnectorsList { get; set; }
    }

    public class EcuMemConnector
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }

        /// <summary>
        /// Holds the reference as plain element text, so nothing here ties it to an entry in
        /// EcuMemsList.
        /// </summary>
        [XmlElement(ElementName ="ECU-MEM-REF")]
        public string EcuMemRef { get; set; }

        [XmlElement(ElementName ="SESSION-DESCS")]
        public SessionDescriptions SessionDescriptions { get; set; }

    }

    public class SessionDescriptions
    {
        [XmlElement(ElementName = "SESSION-DESC")]
        public List<SessionDescription> MemSessionDescriptions { get; set; }

    }
    public class SessionDescription
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }
        [XmlAttribute("OID")]
        public string Oid { get; set; }

        /// <summary>
        /// Kept as a string, so any DIRECTION value is accepted as written.
        /// </summary>
        [XmlAttribute("DIRECTION")]
        public string Direction { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }

        [XmlElement(ElementName = "PARTNUMBER")]
        public string PartNumber { get; set; }

        /// <summary>
        /// XmlSerializer parses this element's text as an integer, so non-numeric text makes
        /// deserialization throw, and an absent element leaves 0.
        /// </summary>
        [XmlElement(ElementName = "PRIORITY")]
        public int Priority { get; set; }

        [XmlElement(ElementName = "SESSION-SNREF")]
        public SessionShortNameReference SessionSNRef { get; set; }
    }
}
