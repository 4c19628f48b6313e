using System;
using System.Xml.Serialization;

namespace EltaNia.Models.Workorder
{
    /// <summary>
    /// Represents the Exported image.
    /// </summary>
    public class ExportedImage
    {
        #region Public Functions
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [XmlAttribute]public string Version { get; set; }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        [XmlElement("Header")]
        public Header Header { get; set; }
        #endregion
    }
}
