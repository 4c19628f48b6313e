/*
 * Gathers several entries under a name, with a purged flag. Its Details list is typed as
 * ICalSelectionDataOM, so it accepts any node kind, and Type always reports GROUP.
 */
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationGroup : ICalSelectionDataOM
    {
        private string m_groupName;
        private bool m_isPurged;
        private List<ICalSelectionDataOM> m_lstDetails;

        public string GroupName
        {
            get => m_groupName;
            set => m_groupName = value;
        }

        public bool IsPurged
        {
            get => m_isPurged;
            set => m_isPurged = value;
        }

        public List<ICalSelectionDataOM> Details
        {
            get => m_lstDetails;
            set => m_lstDetails = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.GROUP;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationGroup"/> class.
        /// </summary>
        public CalibrationGroup()
        {
            // Starts empty so entries can be added right away without a null check.
            m_lstDetails = new List<ICalSelectionDataOM>();
        }
    }
}
