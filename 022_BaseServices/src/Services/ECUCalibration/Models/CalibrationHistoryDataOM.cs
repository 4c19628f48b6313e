/*
 * Holds a calibration history as a table. It keeps a list of header strings and a list of rows,
 * and each row wraps its own list of cell strings.
 */
using System.Collections.Generic;

namespace BaseServices.Services.ECUCalibration.Models
{
    public class CalibrationHistoryTableRow
    {
        public CalibrationHistoryTableRow(List<string> tableRowCells)
        {
            // The row keeps a reference to the caller's list, so changes the caller makes to that
            // list later show up in the row.
            TableRowCells = tableRowCells;
        }
        public List<string> TableRowCells { get; private set; }
    }

    public class CalibrationHistoryDataOM
    {
        public CalibrationHistoryDataOM()
        {
            // Both lists start empty rather than null, so callers can add to them at once.
            TableHeaders = new List<string>();
            TableRows = new List<CalibrationHistoryTableRow>();
        }

        public List<string> TableHeaders { get; set; }
        public List<CalibrationHistoryTableRow> TableRows { get; set; }
    }
}
