/*
 * Holds one calibration entry for a product: its date, the days left before expiry, a marketing
 * name, the product ID and folder path, a purged flag and the part numbers beneath it. Type always
 * reports DETAILS, so code holding an ICalSelectionDataOM can tell this node from the other node
 * classes.
 */
using System;
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationDetails : ICalSelectionDataOM
    {
        private DateTime m_calDate;
        /// <summary>
        /// Stored as a double, so it can carry fractional or negative day counts. Nothing in this
        /// class works it out from CalDate.
        /// </summary>
        private double m_remainingDaysForExpiration;
        private string m_serviceMarketingName;
        private string m_productID;
        private string m_productIDFolderPath;
        private bool m_isPurged;
        private List<CalibrationPartNumberDetails> m_lstPartNumbers;

        public DateTime CalDate
        {
            get => m_calDate;
            set => m_calDate = value;
        }

        public double RemainingDaysForExpiration
        {
            get => m_remainingDaysForExpiration;
            set => m_remainingDaysForExpiration = value;
        }

        public string ServiceMarketingName
        {
            get => m_serviceMarketingName;
            set => m_serviceMarketingName = value;
        }

        public string ProductID
        {
            get => m_productID;
            set => m_productID = value;
        }

        public string ProductIDFolderPath
        {
            get => m_productIDFolderPath;
            set => m_productIDFolderPath = value;
        }

        public bool IsPurged
        {
            get => m_isPurged;
            set => m_isPurged = value;
        }

        /// <summary>
        /// The setter keeps the given list reference as is, so assigning null here would undo the
        /// empty list the constructor creates.
        /// </summary>
        public List<CalibrationPartNumberDetails> PartNumbers
        {
            get => m_lstPartNumbers;
            set => m_lstPartNumbers = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.DETAILS;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationDetails"/> class.
        /// </summary>
        public CalibrationDetails()
        {
            // Starts empty so callers can add part numbers straight away without a null check.
            m_lstPartNumbers = new List<CalibrationPartNumberDetails>();
        }
    }
}
