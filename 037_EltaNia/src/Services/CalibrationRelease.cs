/*
 * Represents one calibration release with its date, separate display text for that date, a purged
 * flag and a list of group nodes. Type always reports RELEASE.
 */
using System;
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationRelease : ICalSelectionDataOM
    {
        private DateTime m_calDate;
        /// <summary>
        /// Kept apart from CalDate and never worked out from it here, so the two can disagree
        /// unless whoever fills the object sets both.
        /// </summary>
        private string m_displayDate;
        private bool m_isPurged;
        private List<ICalSelectionDataOM> m_lstCalGroups;

        public DateTime CalDate
        {
            get => m_calDate;
            set => m_calDate = value;
        }

        public string DisplayDate
        {
            get => m_displayDate;
            set => m_displayDate = value;
        }

        public bool IsPurged
        {
            get => m_isPurged;
            set => m_isPurged = value;
        }

        public List<ICalSelectionDataOM> CalibrationGroups
        {
            get => m_lstCalGroups;
            set => m_lstCalGroups = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.RELEASE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationRelease"/> class.
        /// </summary>
        public CalibrationRelease()
        {
            // The group list starts empty and accepts any ICalSelectionDataOM, not only
            // CalibrationGroup.
            m_lstCalGroups = new List<ICalSelectionDataOM>();
        }
    }
}
