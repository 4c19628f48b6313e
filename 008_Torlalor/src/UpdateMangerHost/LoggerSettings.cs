/*
 * Logger options that XmlSerializer reads and writes as a Logger element with two boolean child
 * elements.
 */
using System;

namespace UpdateMangerHost
{
    #region Settings

    [Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "Logger")]
    public struct LoggerSettings
    {
        /// <summary>
        /// Both flags default to false when their element is missing from the XML.
        /// </summary>
        [System.Xml.Serialization.XmlElement] public bool Append;

        [System.Xml.Serialization.XmlElement] public bool LogToFile;
    }

    #endregion Settings
}
