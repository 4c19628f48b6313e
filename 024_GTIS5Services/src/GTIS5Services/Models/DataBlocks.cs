/*
 * Maps a DATABLOCKS XML document onto classes for XmlSerializer, with one class per element and
 * the XML names written exactly as they appear. DataBlocks holds DATABLOCK entries, and each
 * DATABLOCK holds segments and security entries. These classes only hold data. Any element or
 * attribute missing from the input leaves its property null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GTIS5Services.Models
{
    #region DATABLOCKS file definition

    public class DataBlocks
    {
        /// <summary>
        /// Using XmlElement on a list means repeated DATABLOCK elements sit directly under the root
        /// with no wrapper element. SEGMENT and SECURITY follow the same pattern.
        /// </summary>
        [XmlElement(ElementName = "DATABLOCK")]
        public List<DataBlock> DataBlocksList { get; set; }
    }

    #region DATABLOCK element and inner elements

    public class DataBlock
    {
        /// <summary>
        /// ID, OID and TYPE are read as attributes, and SHORT-NAME and LONG-NAME as child elements.
        /// Swapping attribute and element would leave the property null.
        /// </summary>
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlAttribute("TYPE")]
        public string Type { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }

        [XmlElement(ElementName = "FLASHDATA-REF")]
        public FlashDataRef FlashDataRef { get; set; }

        [XmlElement(ElementName = "SEGMENTS")]
        public Segments Segments { get; set; }

        [XmlElement(ElementName = "SECURITYS")]
        public Securitys Securitys { get; set; }

        [XmlElement(ElementName = "SDGS")]
        public SDGs SDGs { get; set; }

        /// <summary>
        /// XmlSerializer skips this property, so it stays null after loading until other code sets
        /// it.
        /// </summary>
        [XmlIgnore]
        public BaseServices.Services.ECUFlashing.Readers.IntelHexFile Flash { get; set; }
    }

    public class FlashDataRef
    {
        [XmlAttribute("ID-REF")]
        public string IdRef { get; set; }
    }

    #region SEGMENTS element and inner elements

    public class Segments
    {
        [XmlElement(ElementName = "SEGMENT")]
        public List<Segment> SegmentsList { get; set; }
    }

    public class Segment
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        /// <summary>
        /// The address and both sizes are kept as raw text. Converting them, and handling bad
        /// values, is left to the code that reads them.
        /// </summary>
        [XmlElement(ElementName = "SOURCE-START-ADDRESS")]
        public string SourceStartAddress { get; set; }

        [XmlElement(ElementName = "COMPRESSED-SIZE")]
        public string CompressedSize { get; set; }

        [XmlElement(ElementName = "UNCOMPRESSED-SIZE")]
        public string UncompressedSize { get; set; }
    }

    #endregion

    #region SECURITYS element and inner elements

    public class Securitys
    {
        [XmlElement(ElementName = "SECURITY")]
        public List<Security> SecuritysList { get; set; }
    }

    public class Security
    {
        [XmlElement(ElementName = "SECURITY-METHOD")]
        public SecurityMethod SecurityMethod { get; set; }

        [XmlElement(ElementName = "FW-SIGNATURE")]
        public FWSignature FWSignature { get; set; }
    }

    public class SecurityMethod
    {
        [XmlAttribute("TYPE")]
        public string Type { get; set; }

        /// <summary>
        /// Value holds the element's text content, and Type holds its TYPE attribute.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    public class FWSignature
    {
        [XmlAttribute("TYPE")]
        public string Type { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    #endregion

    #endregion

    #endregion
}
