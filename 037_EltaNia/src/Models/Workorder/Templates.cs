/*
 * Classes here map the XML layout of a template document to objects for XmlSerializer. A Template
 * root holds attributes and a Features element, and each Feature can carry a SubFeatures element.
 * Each SubFeature can hold Parameters and further nested SubFeature elements. All values,
 * including limits and dates, are kept as strings, so any parsing is left to the caller.
 * Properties marked XmlIgnore carry run-time data beside the XML and are neither read nor written
 * by the serializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using EltaNia.Models.Feature;

namespace EltaNia.Models.Workorder
{
    /// <summary>
    /// Every property is an XML attribute, so a header is a single element with no children, and a
    /// missing attribute leaves its property null.
    /// </summary>
    public class TemplateHeader
    {
        [XmlAttribute]
        public string Location { get; set; }
        [XmlAttribute]
        public string TemplateCreationDate { get; set; }
        [XmlAttribute]
        public string Origin { get; set; }
        [XmlAttribute]
        public string ECM { get; set; }
        [XmlAttribute]
        public string TemplateName { get; set; }
        [XmlAttribute]
        public string SystemTypeName { get; set; }
        [XmlAttribute]
        public string TemplateTechnicianNote { get; set; }
        [XmlAttribute]
        public string XSLStatus { get; set; }
        [XmlAttribute]
        public string CustomerName { get; set; }
        [XmlAttribute]
        public string ProductId { get; set; }
    }

    /// <summary>
    /// Plain holder of two paths and a node's content as text, with no XML mapping attributes.
    /// </summary>
    public class ExportTemplateInputArguments
    {
        public string FilePathToExport { get; set; }
        public string DestinationFilePath { get; set; }
        public string ExportedTemplateNodeContent { get; set; }
    }

    public class Feature
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        /// <summary>
        /// The short attribute name V differs from the property name, so renaming the attribute
        /// would stop existing files from reading into Value.
        /// </summary>
        [XmlAttribute("V")]
        public string Value { get; set; }

        [XmlAttribute("EnumerationValues")]
        public string EnumerationValues { get; set; }

        [XmlElement(ElementName = "SubFeatures")]
        public SubFeatureGroup SubFeatures { get; set; }
    }

    public class FeatureGroup
    {
        /// <summary>
        /// XmlElement on a list writes each item as a repeated Feature child directly under
        /// Features, with no extra wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Feature")]
        public List<Feature> Features { get; set; }
    }

    public class SubFeature
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("V")]
        public string Value { get; set; }

        [XmlAttribute("MinValue")]
        public string MinValue { get; set; }

        [XmlAttribute("MaxValue")]
        public string MaxValue { get; set; }

        [XmlAttribute("EnumerationValues")]
        public string EnumerationValues { get; set; }

        [XmlElement(ElementName = "Parameters")]
        public TemplateParameterGroup TemplateParameterGroup { get; set; }

        /// <summary>
        /// This uses the same element name as in SubFeatureGroup, so sub-features can nest to any
        /// depth by repeating SubFeature inside SubFeature.
        /// </summary>
        [XmlElement(ElementName = "SubFeature")]
        public List<SubFeature> InnerSubFeature { get; set; }
    }

    public class SubFeatureGroup
    {
        [XmlElement(ElementName = "SubFeature")]
        public List<SubFeature> SubFeature { get; set; }
    }

    [XmlRoot(ElementName = "Template")]
    public class TemplateInputArguments
    {
        /// <summary>
        /// This is not part of the XML and is set in code after reading or before writing.
        /// </summary>
        [XmlIgnore]
        public string DestinationPath { get; set; }

        [XmlAttribute("CanWrite")]
        public bool CanWrite { get; set; }

        [XmlAttribute("TemplateVersion")]
        public string TemplateVersion { get; set; }

        [XmlAttribute("ImageVersion")]
        public string ImageVersion { get; set; }

        /// <summary>
        /// The attribute SysType is read into SystemTag, since the two names differ.
        /// </summary>
        [XmlAttribute("SysType")]
        public string SystemTag { get; set; }

        [XmlAttribute("ToolId")]
        public string ToolId { get; set; }

        [XmlIgnore]
        public string SCMName { get; set; }

        [XmlElement(ElementName = "Features")]
        public FeatureGroup Features { get; set; }

        /// <summary>
        /// The serializer skips this property, and it has no initializer, so it is null after
        /// deserialization until code assigns it.
        /// </summary>
        [XmlIgnore]
        public List<IFnPElement> TemplateParametersBucket { get; set; }
    }

    public class TemplateParameterArguments
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("V")]
        public string Value { get; set; }

        [XmlAttribute("MinValue")]
        public string MinValue { get; set; }

        [XmlAttribute("MaxValue")]
        public string MaxValue { get; set; }

        [XmlAttribute("EnumerationValues")]
        public string EnumerationValues { get; set; }
    }

    public class TemplateParameterGroup
    {
        /// <summary>
        /// Each Parameter child becomes one entry, and its MinValue and MaxValue remain unparsed
        /// strings.
        /// </summary>
        [XmlElement(ElementName = "Parameter")]
        public List<TemplateParameterArguments> Parameters { get; set; }
    }
}
