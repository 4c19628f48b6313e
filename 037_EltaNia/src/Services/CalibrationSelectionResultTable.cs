/*
 * Describes a result grid. CalibrationSelectionResultTable holds the header texts and a list of
 * rows, and each CalibrationSelectionTableRow carries its cell texts plus availability and
 * replacement flags. Neither class ties a row's cell count to the header count, so matching them
 * is left to the code that fills the table.
 */
using System.Collections.Generic;

namespace EltaNia.Services
{
    public class CalibrationSelectionTableRow
    {
        private bool m_isCalibrationAvailable;
        private bool m_isCalibrationReplaced;
        private List<string> m_TableRowCells;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationSelectionTableRow"/> class.
        /// </summary>
        public CalibrationSelectionTableRow(List<string> tableRowCells, bool isAvailable, bool isReplaced)
        {
            // The cell list is stored by reference, so later changes to the caller's list show up
            // in this row.
            TableRowCells = tableRowCells;
            IsAvailable = isAvailable;
            IsReplaced = isReplaced;            
        }

        public bool IsAvailable
        {
            get => m_isCalibrationAvailable;
            // Because the setter is internal, only code in this assembly can change the flag after
            // the row is built.
            internal set => m_isCalibrationAvailable = value;
        }

        public bool IsReplaced
        {
            get => m_isCalibrationReplaced;
            internal set => m_isCalibrationReplaced = value;
        }

        public List<string> TableRowCells
        {
            get => m_TableRowCells;
            internal set => m_TableRowCells = value;
        }
    }

    public class CalibrationSelectionResultTable
    {
        private List<string> m_lstTableHeaders;
        private List<CalibrationSelectionTableRow> m_lstTableRows;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationSelectionResultTable"/> class.
        /// </summary>
        public CalibrationSelectionResultTable()
        {
            // Both lists start empty, so a new table can be filled with Add calls right away.
            TableHeaders = new List<string>();
            TableRows = new List<CalibrationSelectionTableRow>();
        }

        public List<string> TableHeaders
        {
            get => m_lstTableHeaders;
            set => m_lstTableHeaders = value;
        }

        public List<CalibrationSelectionTableRow> TableRows
        {
            get => m_lstTableRows;
            set => m_lstTableRows = value;
        }
    }
}
