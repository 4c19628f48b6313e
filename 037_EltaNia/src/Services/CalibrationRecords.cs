/*
 * Top-level container that holds a list of record nodes and reports RECORDS as its Type. The list
 * starts empty and accepts any ICalSelectionDataOM, so the kind of each element is not checked
 * here.
 */
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationRecords : ICalSelectionDataOM
    {
        private List<ICalSelectionDataOM> m_lstCalRecords;

        public List<ICalSelectionDataOM> CalibrationRecordList
        {
            get => m_lstCalRecords;
            set => m_lstCalRecords = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.RECORDS;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationRecords"/> class.
        /// </summary>
        public CalibrationRecords()
        {
            m_lstCalRecords = new List<ICalSelectionDataOM>();
        }
    }
}
