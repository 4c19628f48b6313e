/*
 * Holds the freeze-frame snapshot of a battery fault, plus the classes XmlSerializer maps for a
 * user parameter group. The group file has a DMLUserGroup root holding one CustomGroup element
 * with Name, ID and ConnectionType attributes, and a Parameters element made of Parameter items,
 * each with a ParameterCookie attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvsaNia.Models
{
    /// <summary>
    /// Inherits SPN, FMI, code, description and lamp color, so a freeze frame can go wherever a
    /// DiagnosticsFault is expected. Every reading is kept as a string, as displayed, with no
    /// numeric parsing.
    /// </summary>
    public class BMCFreezeFrame : DiagnosticsFault
    {

        public string OccuranceCount { get; set; }
        public string PMUFaultCode { get; set; }
        public string Subset { get; set; }
        public string BMCContactorCommand { get; set; }
        public string Voltage { get; set; }
        public string Current { get; set; }
        public string SOC { get; set; }
        public string SOH { get; set; }
        public string AvailableChargePower { get; set; }
        public string AvailableDischargePower { get; set; }
        public string HighestCellVoltage { get; set; }
        public string LowestCellVoltage { get; set; }
        public string SCMContactorCommand { get; set; }
        public string PackIDIsolation { get; set; }
        public string HeaterRequest { get; set; }
        public string HighestCellTemprature { get; set; }
        public string LowestCellTemprature { get; set; }
        public string IsolationResistance { get; set; }
        public string CoolantFlowRequest { get; set; }
        public string CoolantTempratureRequest { get; set; }
        public string SeverityLevel { get; set; }
        public string Timestamp { get; set; }
    }

    [XmlRoot("DMLUserGroup")]
    public class DMLUserGroup
    {
        [XmlElement("CustomGroup")]
        public CustomGroup CustomGroup { get; set; }
    }

    public class CustomGroup
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("ConnectionType")]
        public string ConnectionType { get; set; }

        /// <summary>
        /// The Parameters element wraps repeated Parameter elements; the initializer gives an empty
        /// list, not null, when the element is absent.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem("Parameter")]
        public List<GroupParameter> Parameters { get; set; } = new List<GroupParameter>();
    }

    public class GroupParameter
    {
        [XmlAttribute("ParameterCookie")]
        public string ParameterCookie { get; set; }
    }

}
