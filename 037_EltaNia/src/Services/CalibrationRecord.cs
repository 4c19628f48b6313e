/*
 * Describes one drive that holds calibrations, with its name, type, free space and total size, and
 * keeps a list of release nodes beneath it. Type always reports RECORD.
 */
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationRecord : ICalSelectionDataOM
    {
        private string m_drivename;
        private string m_DriveType;
        /// <summary>
        /// Free space and total size are kept as text, so the caller must parse them before
        /// comparing them as numbers.
        /// </summary>
        private string m_AvalableFreeSpace;
        private string m_TotalSize;
        private List<ICalSelectionDataOM> m_lstReleases;

        public string DriveName
        {
            get => m_drivename;
            set => m_drivename = value;
        }

        public string DriveType
        {
            get => m_DriveType;
            set => m_DriveType = value;
        }

        public string AvailableFreeSpace
        {
            get => m_AvalableFreeSpace;
            set => m_AvalableFreeSpace = value;
        }

        public string TotalSize
        {
            get => m_TotalSize;
            set => m_TotalSize = value;
        }

        public List<ICalSelectionDataOM> CalibrationReleases
        {
            get => m_lstReleases;
            set => m_lstReleases = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.RECORD;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationRecord"/> class.
        /// </summary>
        public CalibrationRecord()
        {
            // The release list is typed as ICalSelectionDataOM, so nothing here limits it to
            // CalibrationRelease objects.
            m_lstReleases = new List<ICalSelectionDataOM>();
        }
    }
}
