/*
 * Maps simulation metadata XML to objects through XmlSerializer: an Image root holding a parameter
 * list plus groups of trouble codes, freeze-frame records and extended-data records. Parameters
 * can nest through Elements, which reads and writes its own XML so every child is handled as a P
 * element by one shared serializer. All values stay strings exactly as they appear in the XML.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SimServices.Models
{
    [XmlRoot(ElementName = "Image")]
    public class SimMetadata
    {
        /// <summary>
        /// Serialized as a Parameters wrapper element whose children are P elements.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem("P")]
        public SimParameterList Parameters { get; set; }
        [XmlElement("DTCs")]
        public DTCGroup DTCGroup { get; set; }
        [XmlElement("DTCFFs")]
        public DTCFFGroup DTCFFGroup { get; set; }
        [XmlElement("DTCEDRs")]
        public DTCEDRGroup DTCEDRGroup { get; set; }
    }

    public class SimParameter
    {
        [XmlAttribute]
        public string ID { get; set; } // eg. TPS_VOLT

        [XmlAttribute("DID")]
        public string DataIdentifier { get; set; } // eg. 9FF4

        [XmlAttribute("T")]
        public string Type { get; set; }

        [XmlAttribute("V")]
        public string Value { get; set; } // It's OK to not have a value set. In this case we will generate it

        [XmlElement("Elements")]
        public Elements Elements { get; set; }
    }

    public class SimParameterList : List<SimParameter>
    {
    }

    public class Fields : List<SimParameter>
    {
    }

    public class Elements : List<SimParameter>, IXmlSerializable
    {
        /// <summary>
        /// Built once and reused for every child, since a serializer built with a custom root is
        /// costly to create on each call.
        /// </summary>
        private static readonly XmlSerializer ItemSerializer =
            new XmlSerializer(typeof(SimParameter), new XmlRootAttribute("P"));

        /// <summary>
        /// Because Elements implements IXmlSerializable, this attribute mapping is bypassed;
        /// ReadXml and WriteXml handle T themselves.
        /// </summary>
        [XmlAttribute("T")]
        public string Type { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Type = reader.GetAttribute("T");
            // Captured before ReadStartElement moves past the tag; a self-closing Elements has no
            // end tag, so calling ReadEndElement would fail.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }
            // MoveToContent skips whitespace and comments, and the loop stops at the closing
            // Elements tag.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "P")
                {
                    Add((SimParameter)ItemSerializer.Deserialize(reader));
                }
                else
                {
                    // Any child that is not P is dropped together with its whole subtree.
                    reader.Skip();
                }
            }
            // Consumes the closing tag so the outer serializer resumes after Elements.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null Type writes no T attribute, and reading it back gives null again.
            if (Type != null)
            {
                writer.WriteAttributeString("T", Type);
            }
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix stops xmlns:xsi and xmlns:xsd declarations from appearing
            // on every P.
            namespaces.Add(string.Empty, string.Empty);
            foreach (var item in this)
            {
                ItemSerializer.Serialize(writer, item, namespaces);
            }
        }
    }

    public class DTC
    {
        [XmlAttribute("CODE")]
        public string Code { get; set; }
        [XmlAttribute("STATUS")]
        public string Status { get; set; }
        [XmlAttribute("SPN")]
        public string SPN { get; set; }
        [XmlAttribute("FMI")]
        public string FMI { get; set; }
    }

    public class DTCGroup
    {
        /// <summary>
        /// With XmlElement on a list, DTC elements sit directly inside DTCs with no extra wrapper.
        /// </summary>
        [XmlElement("DTC")]
        public List<DTC> DTCs { get; set; }
    }

    public class DTCFFR
    {
        [XmlAttribute("RECORDID")]
        public string RecordID { get; set; }
        [XmlArray("Parameters")]
        [XmlArrayItem("P")]
        public SimParameterList Parameters { get; set; }
    }

    public class DTCFFRs
    {
        [XmlElement("DTCFFR")]
        public List<DTCFFR> Records { get; set; }
    }

    public class DTCFF
    {
        [XmlAttribute("CODE")]
        public string Code { get; set; }

        /// <summary>
        /// Several DTCFFRs elements can repeat directly under one DTCFF, and each holds its own set
        /// of records.
        /// </summary>
        [XmlElement("DTCFFRs")]
        public List<DTCFFRs> DTCFFRecordGroups { get; set; }
    }
}
