/*
 * Describes one header record whose public properties XmlSerializer writes as XML attributes on a
 * single element rather than as child elements. Every value is a string, so dates, odometer
 * readings and flags pass through serialization as text, with no parsing or checking. A null
 * property produces no attribute, and an attribute missing from the XML leaves its property null
 * after deserialization.
 */
namespace EltaNia.Models.Workorder
{
  
    public class Header
    {

        /// <summary>
        /// XmlAttribute is given no name, so the attribute takes the property name; renaming any
        /// property here changes the XML it reads and writes.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public string WOID { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string Location { get; set; }

        /// <summary>
        /// Kept as text: XmlSerializer copies whatever string is set, so no date format is enforced
        /// or converted here.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public string ImageCreationDate { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ECM { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string SystemTypeName { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ECMState { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ImageName { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ImageFileName { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ImageType { get; set; }

        /// <summary>
        /// Reads and writes the private mymkt property. XmlSerializer handles only public members,
        /// so mymkt never appears in the XML, and this attribute alone carries its value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public string SECMMktName { get { return mymkt; } set { mymkt = value; } }
        
        private string mymkt { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ImgTechnicianNote { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string XSLStatus { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string WorkOrderName { get; set; }
        
        [System.Xml.Serialization.XmlAttribute()]
        public string CustomerName { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string WorkOrderStatus { get; set; }
        
        [System.Xml.Serialization.XmlAttribute()]
        public string EngineMake { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string EngineModel { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string VehicleOdometer { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string VehicleMake { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string VehicleModel { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string VehicleId { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string VehicleUnitNumber { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string StartRepairDate { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string LastModifiedDate { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string CustomerContact { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string TechnicianName { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ServiceSite { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ECMSerialNumber { get; set; }

        /// <summary>
        /// ECMSerialNumber and ECMSerialNumbers are two separate attributes, and nothing here keeps
        /// them consistent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public string ECMSerialNumbers { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string WorkOrderTehnicianNotes { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string ProductId { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public string CustomerUnitNumber { get; set; }

        /// <summary>
        /// A string rather than a bool, so any text, such as "true", "1" or "yes", round-trips
        /// unchanged and callers must interpret it themselves.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public string IsTemplateCreationSupported { get; set; }
        
    }
   
}
