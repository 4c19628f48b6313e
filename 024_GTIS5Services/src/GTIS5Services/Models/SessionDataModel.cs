/*
 * Classes that XmlSerializer maps to an ECU memory description, where EcuMem holds one Mem, and
 * Mem groups sessions, data blocks and flash data under their own container elements. Each
 * container class puts XmlElement on a list, so the repeated child elements (SESSION, FLASHDATA
 * and so on) sit directly inside the container, with no extra wrapper element per list. Sessions
 * point at data blocks through ID-REF strings rather than nested objects.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace GTIS5Services.Models
{
    /// <summary>
    /// Unlike the other classes, which read SHORT-NAME as a child element, this one reads
    /// SHORT-NAME as an attribute.
    /// </summary>
    public class SessionShortNameReference
    {
        [XmlAttribute("SHORT-NAME")]
        public string ShortName { get; set; }
    }

    public class EcuMem
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }

        [XmlElement(ElementName = "MEM")]
        public Mem Mem { get; set; }
    }

    /// <summary>
    /// When any of the three child elements is absent, XmlSerializer leaves the matching property
    /// null, so readers must check each one.
    /// </summary>
    public class Mem
    {
        [XmlElement(ElementName = "SESSIONS")]
        public Sessions Sessions { get; set; }
        [XmlElement(ElementName = "DATABLOCKS")]
        public DataBlocks DataBlocks { get; set; }
        [XmlElement(ElementName = "FLASHDATAS")]
        public FlashDatas FlashDatas { get; set; }
    }

    public class FlashDatas
    {
        [XmlElement(ElementName = "FLASHDATA")]
        public List<FlashData> FlashDataCollection { get; set; }
    }

    [XmlType("EXTERN-FLASHDATA")]
    public class FlashData
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }

        [XmlElement(ElementName = "DATAFORMAT")]
        public DataFormat DataFormat { get; set; }

        [XmlElement(ElementName = "DATAFILE")]
        public DataFile DataFile { get; set; }
    }

    /// <summary>
    /// Adds no members, and declares the same XML type name as its base class.
    /// </summary>
    [XmlType("EXTERN-FLASHDATA")]
    public class EXTERN_FLASHDATA : FlashData
    {

    }

    public class DataFile
    {
        /// <summary>
        /// With both attributes, LATEBOUND-DATAFILE goes to LateBound and the element's text
        /// content goes to Value. For example, reading the element text "a.bin" gives Value
        /// "a.bin".
        /// </summary>
        [XmlAttribute("LATEBOUND-DATAFILE")]
        public string LateBound { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class DataFormat
    {
        [XmlAttribute("SELECTION")]
        public string Selection { get; set; }
    }


    public class Sessions
    {
        [XmlElement(ElementName = "SESSION")]
        public List<Session> SessionsList { get; set; }
    }

    public class Session
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "LONG-NAME")]
        public string LongName { get; set; }
        [XmlElement(ElementName = "EXPECTED-IDENTS")]
        public ExpectedIdents ExpectedIdents { get; set; }

        [XmlElement(ElementName = "DATABLOCK-REFS")]
        public DataBlockRefs DataBlockRefs { get; set; }
    }

    public class ExpectedIdents
    {
        [XmlElement(ElementName = "EXPECTED-IDENT")]
        public List<ExpectedIdent> ExpectedIdentsList { get; set; }
    }

    public class ExpectedIdent
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlAttribute("OID")]
        public string Oid { get; set; }

        [XmlElement(ElementName = "SHORT-NAME")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "IDENT-VALUES")]
        public IdentValues IdentValues { get; set; }
    }

    public class IdentValues
    {
        [XmlElement(ElementName = "IDENT-VALUE")]
        public List<IdentValue> IdentValuesList { get; set; }
    }

    public class IdentValue
    {
        /// <summary>
        /// TYPE is read from the attribute, while the element text becomes Value. Each IDENT-VALUE
        /// of an expected ident becomes one entry in IdentValuesList.
        /// </summary>
        [XmlAttribute("TYPE")]
        public string Type { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    public class DataBlockRefs
    {
        [XmlElement(ElementName = "DATABLOCK-REF")]
        public List<DataBlockRef> DataBlockRefsList { get; set; }
    }

    /// <summary>
    /// IdRef holds a plain string. XmlSerializer does not link it to any object, so any match
    /// against a data block's ID is made outside these classes.
    /// </summary>
    public class DataBlockRef
    {
        [XmlAttribute("ID-REF")]
        public string IdRef { get; set; }
    }
}
