using EltaNia.Services;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EltaNia.Models.Workorder
{
    /// <summary>
    /// When this class is the root being serialized, XmlSerializer reads and writes it as an
    /// "Image" element, not under the class name.
    /// </summary>
    [XmlRoot(ElementName = "Image")]
    public class ImageInputArguments
    {
        /// <summary>
        /// This is never written to or read from the XML, so after deserialization it stays null
        /// until code sets it.
        /// </summary>
        [XmlIgnore()]
        public string DestinationPath { get; set; }

        /// <summary>
        /// This is initialised in the property, so an "Image" element without a CanWrite attribute
        /// still deserializes as true.
        /// </summary>
        [XmlAttribute("CanWrite")]
        public bool CanWrite { get; set; } = true;

        [XmlAttribute("ImageVersion")]
        public string ImageVersion { get; set; }

        /// <summary>
        /// The XML attribute is named "SysType", so search by that name when matching files to this
        /// property.
        /// </summary>
        [XmlAttribute("SysType")]
        public string SystemTag { get; set; }

        [XmlAttribute("ToolInstance")]
        public string ToolInstance { get; set; }

        [XmlAttribute("ToolId")]
        public string ToolId { get; set; }

        /// <summary>
        /// Each of these four groups is an optional child element; when it is missing from the XML,
        /// its property stays null.
        /// </summary>
        [XmlElement("Parameters")]
        public ImageParameterGroup ImageParameterGroup { get; set; }

        [XmlElement("DTCs")]
        public ImageDTCGroup ImageDTCGroup { get; set; }

        [XmlElement("DTCFFs")]
        public ImageDTCFFGroup ImageDTCFFGroup { get; set; }

        [XmlElement("DTCEDRs")]
        public ImageDTCEDRGroup ImageDTCEDRGroup { get; set; }
    }

    #region Common parameterArguments for whole image
    //This class encapsulates the structure of the groups of "Parameter" node
    public class ImageParameterGroup
    {
        #region Parameters

        /// <summary>
        /// Because the list has no wrapper element, each "P" sits directly inside its "Parameters"
        /// element; for example, Parameters containing P, P, P gives three items.
        /// </summary>
        [XmlElement("P")]
        public List<ParameterArguments> Parameters { get; set; }
        #endregion
    }

    public class ImageDTCGroup
    {
        #region DTCs

        [XmlElement("DTC")]
        public List<DTCArguments> DTCs { get; set; }
        #endregion
    }

    public class ImageDTCFFGroup
    {
        #region DTCFFs

        [XmlElement("DTCFF")]
        public List<DTCFFArguments> DTCFFs { get; set; }
        #endregion
    }

    public class ImageDTCEDRGroup
    {
        #region DTCEDRs

        [XmlElement("DTCEDR")]
        public List<DTCEDRArguments> DTCEDRs { get; set; }
        #endregion
    }

    public class ParameterArguments
    {
        #region Attributes

        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("T")]
        public string Type { get; set; }

        [XmlAttribute("V")]
        public string Value { get; set; }

        /// <summary>
        /// This makes parameters recursive: a "P" can hold an "Elements" element with further "P"
        /// children, to any depth.
        /// </summary>
        [XmlElement("Elements")]
        public ImageParameterGroup Elements { get; set; }
        #endregion
    }

    public class DTCArguments
    {
        #region Attributes
        [XmlAttribute("CODE")]
        public string Code { get; set; }

        [XmlAttribute("STATUS")]
        public string Status { get; set; }

        [XmlAttribute("SPN")]
        public string SPN { get; set; }

        [XmlAttribute("FMI")]
        public string FMI { get; set; }
        #endregion
    }

    public class DTCFFArguments
    {
        #region Attributes

        [XmlAttribute("CODE")]
        public string Code { get; set; }

        /// <summary>
        /// A DTCFF may hold several "DTCFFRs" elements, and each one becomes a separate group here
        /// rather than being merged into one list.
        /// </summary>
        [XmlElement("DTCFFRs")]
        public List<DTCFFRecordGroup> DTCFFRecordGroup { get; set; }
        #endregion
    }

    public class DTCFFRecordGroup
    {
        #region DTCFFRs

        [XmlElement("DTCFFR")]
        public List<DTCFFRecord> DTCFFRecords { get; set; }
        #endregion
    }

    public class DTCFFRecord
    {
        #region Attributes

        [XmlAttribute("RECORDID")]
        public string RecordID { get; set; }

        /// <summary>
        /// This reuses the same "Parameters" layout as the image level, so nested "Elements" work
        /// here too.
        /// </summary>
        [XmlElement("Parameters")]
        public ImageParameterGroup ImageParameterGroup { get; set; }
        #endregion
    }

    public class DTCEDRArguments
    {
        #region Attributes
        [XmlAttribute("CODE")]
        public string CODE { get; set; }

        [XmlElement("Parameters")]
        public ImageParameterGroup ImageParameterGroup { get; set; }
        #endregion
    }
    #endregion


    #region Event Args

    /// <summary>
    /// It has no access modifier, so it is internal. Progress is set only through the constructor
    /// and is read-only afterwards.
    /// </summary>
    class SCMImageCreationEventArgs : EventArgs, ISCMImageCreationEventArgs
    {
        public SCMImageCreationEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; private set; }
    }
    #endregion


    public class ExportedTemplate
    {
        #region Attributes

        /// <summary>
        /// With no name given, the XML attribute takes the property name "Version".
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }
        #endregion

        #region Nodes

        /// <summary>
        /// This class has no XmlRoot, so as a root it is read and written as an "ExportedTemplate"
        /// element.
        /// </summary>
        [XmlElement("Header")]
        public TemplateHeader Header { get; set; }
        #endregion
    }



}
