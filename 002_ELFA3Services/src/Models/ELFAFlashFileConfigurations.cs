using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELFA3Services.Models
{
    /// <summary>
    /// The container root must be named CANFlashContainer, or XmlSerializer rejects the document.
    /// Every value below is kept as the raw attribute string, so numbers, flags and addresses are
    /// parsed wherever they are used, and a missing attribute arrives as null rather than a
    /// default.
    /// </summary>
    [XmlRoot(ElementName = "CANFlashContainer")]
    public class ELFAFlashFileConfigurations
    {
        /// <summary>
        /// This holds reference to the configuration files given in the xml
        /// </summary>
        [XmlElement(ElementName = "ConfigurationTable")]
        public ConfigurationTable ConfigurationTable { get; set; }

        /// <summary>
        /// When the Messages element is missing, this stays null instead of holding an empty list.
        /// </summary>
        [XmlElement(ElementName = "Messages")]
        public Messages Messages { get; set; }
    }

    /// <summary>
    /// The bootloader version and project id come from attributes on this element. The CAN, CRC, SB
    /// and SecurityKey settings are single child elements and are null when absent.
    /// </summary>
    public class ConfigurationTable
    {
        /// <summary>
        /// This hold the reference to the bootloader major version to which this came
        /// </summary>
        [XmlAttribute(AttributeName = "bootloader_major")]
        public string BootloaderMajor { get; set; }

        /// <summary>
        /// This hold the reference to the bootloader minor version to which this came
        /// </summary>
        [XmlAttribute(AttributeName = "bootloader_minor")]
        public string BootloaderMinor { get; set; }

        /// <summary>
        /// This hold the reference to the project id
        /// </summary>
        [XmlAttribute(AttributeName = "project_id")]
        public string ProjectId { get; set; }

        /// <summary>
        /// This is CAN settings
        /// </summary>
        [XmlElement(ElementName = "CAN")]
        public CAN CAN { get; set; }

        /// <summary>
        /// This is CRC settings
        /// </summary>
        [XmlElement(ElementName = "CRC")]
        public CRC CRC { get; set; }

        /// <summary>
        /// This list holds all the configuration files that are available in the container
        /// </summary>
        [XmlElement(ElementName = "ConfigurationFile")]
        public List<ConfigurationFile> ConfigurationFiles { get; set; }

        /// <summary>
        /// This is SB settings
        /// </summary>
        [XmlElement(ElementName = "SB")]
        public SB SB { get; set; }

        /// <summary>
        /// This is Security key settings
        /// </summary>
        [XmlElement(ElementName = "SecurityKey")]
        public SecurityKey SecurityKey { get; set; }
    }

    /// <summary>
    /// Bitrate, rx and tx stay unparsed strings, so their number format is decided by whoever reads
    /// them.
    /// </summary>
    public class CAN
    {
        /// <summary>
        /// This hold the reference to CAN bitrate
        /// </summary>
        [XmlAttribute(AttributeName = "bitrate")]
        public string Bitrate { get; set; }
        /// <summary>
        /// This hold the reference to received data size
        /// </summary>
        [XmlAttribute(AttributeName = "rx")]
        public string Rx { get; set; }
        /// <summary>
        /// This hold the reference to transmitted data size
        /// </summary>
        [XmlAttribute(AttributeName = "tx")]
        public string Tx { get; set; }
    }

    /// <summary>
    /// Only the XOR value is carried here, still in its raw text form.
    /// </summary>
    public class CRC
    {
        /// <summary>
        /// This hold the reference to CRC XOR
        /// </summary>
        [XmlAttribute(AttributeName = "xor")]
        public string Xor { get; set; }
    }

    /// <summary>
    /// One region of the controller to erase and program. The name constants are matched against
    /// the Name attribute, so they must agree with the container text exactly, including spaces and
    /// the underscore in Application Code_1.
    /// </summary>
    public class ConfigurationFile
    {
        /// <summary>
        /// This holds the Flash driver file name
        /// </summary>
        public const string FlashDriverConfigName = "Flash Driver";

        /// <summary>
        /// This holds the ApplicationCode_1 file name
        /// </summary>
        public const string ApplicationCode1ConfigName = "Application Code_1";

        /// <summary>
        /// This holds the ApplicationCode_2 file name
        /// </summary>
        public const string ApplicationCode2ConfigName = "Application Code_2";

        /// <summary>
        /// This holds the ApplicationCode_3 file name
        /// </summary>
        public const string ApplicationCode3ConfigName = "Application Code_3";

        /// <summary>
        /// This holds the Post Build Configuration file name
        /// </summary>
        public const string PostBuildConfigName = "Post Build Configuration";

        /// <summary>
        /// This holds the Application Data QM file name
        /// </summary>
        public const string ApplicationDataQMConfigName = "Application Data QM";

        /// <summary>
        /// This holds the Application Data Safety file name
        /// </summary>
        public const string ApplicationDataSafetyConfigName = "Application Data Safety";

        /// <summary>
        /// This hold the reference to alignment of last block
        /// </summary>
        [XmlAttribute(AttributeName = "alignment_last_block")]
        public string AlignmentLastBlock { get; set; }

        /// <summary>
        /// This hold the reference to category
        /// </summary>
        [XmlAttribute(AttributeName = "category")]
        public string Category { get; set; }

        /// <summary>
        /// This hold the reference to CRC check requirement
        /// </summary>
        [XmlAttribute(AttributeName = "crc_check_required")]
        public string CrcCheckRequired { get; set; }

        /// <summary>
        /// This hold the reference to erase length
        /// </summary>
        [XmlAttribute(AttributeName = "erase_length")]
        public string EraseLength { get; set; }

        /// <summary>
        /// This hold the reference to erase start
        /// </summary>
        [XmlAttribute(AttributeName = "erase_start")]
        public string EraseStart { get; set; }

        /// <summary>
        /// This hold the reference to flash driver
        /// </summary>
        [XmlAttribute(AttributeName = "flashdriver")]
        public string Flashdriver { get; set; }

        /// <summary>
        /// This hold the reference to flash driver requirement
        /// </summary>
        [XmlAttribute(AttributeName = "flashdriver_required")]
        public string FlashdriverRequired { get; set; }

        /// <summary>
        /// This hold the reference to name
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// This hold the reference to programing length
        /// </summary>
        [XmlAttribute(AttributeName = "prog_length")]
        public string ProgLength { get; set; }

        /// <summary>
        /// This hold the reference to programing start range
        /// </summary>
        [XmlAttribute(AttributeName = "prog_start")]
        public string ProgStart { get; set; }

        /// <summary>
        /// This hold the reference to default selection
        /// </summary>
        [XmlAttribute(AttributeName = "select_default")]
        public string SelectDefault { get; set; }

        /// <summary>
        /// This hold the reference to session id
        /// </summary>
        [XmlAttribute(AttributeName = "session_id")]
        public string SessionId { get; set; }

        /// <summary>
        /// This holds the reference to the collection of HEX files
        /// </summary>
        [XmlElement(ElementName = "src")]
        public List<string> Src { get; set; }

        /// <summary>
        /// This property has no XmlAttribute or XmlIgnore, so XmlSerializer maps it to a child
        /// element named ActiveSourceFile. It is read from the container if such an element is
        /// present and is written back on serialization.
        /// </summary>
        public string ActiveSourceFile { get; set; }

        /// <summary>
        /// This method is responsible for comparing object and returning comparison status
        /// </summary>
        /// <param name="obj">This holds the reference to object which needs to be compared</param>
        /// <returns>returns comparison status whether its equal or not</returns>
        public override bool Equals(object obj)
        {
            // Anything that is not a ConfigurationFile, including null or an unrelated type,
            // becomes null here and compares unequal.
            var configFile = obj as ConfigurationFile;

            // Two files are equal exactly when their Name strings match ordinally, so two entries
            // with the same name but different ranges or sources count as the same file. Two
            // objects that both have a null Name are equal to each other.
            return configFile != null && string.Equals(Name, configFile.Name);
        }

        /// <summary>
        /// This method is responsible for returning hash code
        /// </summary>
        /// <returns>returns the hash code</returns>
        public override int GetHashCode()
        {
            // This must stay consistent with Equals, so only Name feeds the hash. A null or empty
            // Name hashes to -1, which is also why a null Name here never throws. Changing Equals
            // to use more fields without changing this would break dictionary and set lookups.
            return string.IsNullOrEmpty(Name) ? -1 : Name.GetHashCode();
        }
    }

    /// <summary>
    /// Request, response, send_request and version are all raw strings. A flag such as send_request
    /// is not turned into a bool here.
    /// </summary>
    public class SB
    {
        /// <summary>
        /// This hold the reference to request
        /// </summary>
        [XmlAttribute(AttributeName = "request")]
        public string Request { get; set; }

        /// <summary>
        /// This hold the reference to response
        /// </summary>
        [XmlAttribute(AttributeName = "response")]
        public string Response { get; set; }

        /// <summary>
        /// This hold the reference to send request flag
        /// </summary>
        [XmlAttribute(AttributeName = "send_request")]
        public string SendRequest { get; set; }

        /// <summary>
        /// This hold the reference to bootloader version
        /// </summary>
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// The path is taken as written in the container and is not resolved or checked for existence
    /// here.
    /// </summary>
    public class SecurityKey
    {
        /// <summary>
        /// This hold the reference to security key file path
        /// </summary>
        [XmlAttribute(AttributeName = "path")]
        public string Path { get; set; }
    }

    /// <summary>
    /// Each repeated Message element becomes one list entry, in document order. Duplicate ids are
    /// kept as they are.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// This holds the reference to the message list.
        /// </summary>
        [XmlElement(ElementName = "Message")]
        public List<Message> MessageList { get; set; }
    }

    /// <summary>
    /// Id, text and title are all read from attributes, not from element content.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// This property is responsible for returning and setting message id
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// This property is responsible for returning and setting message text
        /// </summary>
        [XmlAttribute(AttributeName = "message")]
        public string MessageText { get; set; }

        /// <summary>
        /// This property is responsible for returning and setting message title
        /// </summary>
        [XmlAttribute(AttributeName = "title")]
        public string Title { get; set; }
    }
}
