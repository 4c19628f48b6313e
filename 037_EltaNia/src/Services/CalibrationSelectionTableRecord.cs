/*
 * A table-row node that pairs a string-keyed map of cell values with a reference to another node,
 * plus availability and replacement flags. Type always reports TABLERECORD.
 */
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationSelectionTableRecord : ICalSelectionDataOM
    {
        private Dictionary<string, string> m_dictRecordItems;
        private ICalSelectionDataOM m_parentTag;
        private bool m_isCalibrationAvailable;
        private bool m_isCalibrationReplaced;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationSelectionTableRecord"/> class.
        /// </summary>
        public CalibrationSelectionTableRecord(ICalSelectionDataOM parentTag, bool isCalibrationAvailable, bool isCalibrationReplaced)
        {
            // Created here so RecordItems is not null right after construction. With this
            // Dictionary, Add throws on a duplicate key, while the indexer overwrites the existing
            // value.
            m_dictRecordItems = new Dictionary<string, string>();
            ParentTag = parentTag;
            IsCalibrationAvailable = isCalibrationAvailable;
            IsCalibrationReplaced = isCalibrationReplaced;
        }

        public Dictionary<string, string> RecordItems
        {
            get => m_dictRecordItems;
            set => m_dictRecordItems = value;
        }

        public CalSelectionDataOMType Type
        {
            get => CalSelectionDataOMType.TABLERECORD;
        }

        /// <summary>
        /// Holds the node passed to the constructor. Its internal setter lets only this assembly
        /// point it elsewhere later.
        /// </summary>
        public ICalSelectionDataOM ParentTag
        {
            get => m_parentTag;
            internal set => m_parentTag = value;
        }

        public bool IsCalibrationAvailable
        {
            get => m_isCalibrationAvailable;
            internal set => m_isCalibrationAvailable = value;
        }

        public bool IsCalibrationReplaced
        {
            get => m_isCalibrationReplaced;
            // Like IsCalibrationAvailable, this flag is fixed by the constructor unless code in
            // this assembly changes it.
            internal set => m_isCalibrationReplaced = value;
        }
    }
}
