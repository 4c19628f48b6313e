/*
 * Holds one work order's customer, technician, site, vehicle, engine and control-module details as
 * plain settable properties with no logic. The constructor is its only behaviour: it starts most
 * text fields as empty strings so readers need not null-check them.
 */
using System;

namespace Common.Models
{
    public class WorkOrder
    {
        /// <summary>
        /// WOID, WOName and WOStatus are the only string properties the constructor leaves unset,
        /// so they stay null until assigned.
        /// </summary>
        public string WOID { get; set; }

        public string WOName { get; set; }

        public string CustomerName { get; set; }

        public string CustomerContact { get; set; }

        public string TechnicianName { get; set; }

        public string ServSiteLocation { get; set; }

        public string WOStatus { get; set; }

        public string VMake { get; set; }

        public string VModel { get; set; }

        public string UNumber { get; set; }

        public string VID { get; set; }

        public string VOdometer { get; set; }

        public string EMake { get; set; }

        public string EModel { get; set; }

        public string ECMSN { get; set; }

        /// <summary>
        /// Neither date is set by the constructor, so both hold DateTime.MinValue until a caller
        /// assigns them.
        /// </summary>
        public DateTime StartRepairDate { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string WONotes { get; set; }

        public string ECMSerialNumbers { get; set; }

        // ECM related fields
        public string ECMName { get; set; }

        // SystemType related fields
        public string SystemTypeName { get; set; }

        // Product related fields
        public string ProductId { get; set; }

        public string ToolVersion { get; set; }

        public string CustomerUnitNumber { get; set; }

        /// <summary>
        /// Sets every string property except WOID, WOName and WOStatus to string.Empty; a new
        /// string property needs adding here too if it should avoid starting as null.
        /// </summary>
        public WorkOrder()
        {
            // Assign default values
            CustomerName = string.Empty;
            CustomerContact = string.Empty;
            TechnicianName = string.Empty;
            ServSiteLocation = string.Empty;
            VMake = string.Empty;
            VModel = string.Empty;
            UNumber = string.Empty;
            VID = string.Empty;
            VOdometer = string.Empty;
            EMake = string.Empty;
            EModel = string.Empty;
            ECMSN = string.Empty;
            WONotes = string.Empty;
            ECMSerialNumbers = string.Empty;

            ECMName = string.Empty;
            SystemTypeName = string.Empty;
            ProductId = string.Empty;
            ToolVersion = string.Empty;
            CustomerUnitNumber = string.Empty;
        }
    }
}
