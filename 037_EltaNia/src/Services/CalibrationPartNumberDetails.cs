/*
 * Describes one calibration part number: its date, the part number, the calibration database file
 * and folder paths, the product ID and a string-to-string map of section queries. Type always
 * reports PARTNUMBER.
 */
using System;
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationPartNumberDetails : ICalSelectionDataOM
    {
        /// <summary>
        /// The class has no constructor, so this stays at DateTime.MinValue until a caller sets it.
        /// </summary>
        private DateTime m_calDate;
        private string m_partNumber;
        private string m_calDBFilePath;
        private string m_calibrationFolderPath;
        private string m_productID;
        /// <summary>
        /// Unlike the lists in the sibling node classes, no constructor creates this map. It stays
        /// null until a caller assigns one, so code reading it must allow for null.
        /// </summary>
        private Dictionary<string, string> m_calSectionQueries;

        public DateTime CalDate
        {
            get => m_calDate;
            set => m_calDate = value;
        }

        public string PartNumber
        {
            get => m_partNumber;
            set => m_partNumber = value;
        }

        public string CalibrationDBFilePath
        {
            get => m_calDBFilePath;
            set => m_calDBFilePath = value;
        }

        public string CalibrationFolderPath
        {
            get => m_calibrationFolderPath;
            set => m_calibrationFolderPath = value;
        }

        public string ProductID
        {
            get => m_productID;
            set => m_productID = value;
        }

        public Dictionary<string, string> CalSectionQueries
        {
            get => m_calSectionQueries;
            set => m_calSectionQueries = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.PARTNUMBER;
        }
    }
}
