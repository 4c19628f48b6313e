/*
 * Represents an error entry in a calibration selection tree: its type is always TABLERECORDERROR,
 * and it keeps its parent node and filter flag from construction, while the Error is set
 * afterwards.
 */
using BaseServices.Services.ECUCalibration.Models;
using System;

namespace EltaNia.Services
{
    public class CalibrationSelectionRecordError : ICalSelectionDataOM
    {
        public CalibrationSelectionRecordError(ICalSelectionDataOM parentTag, bool isFilterApplied) 
        {
            ParentTag = parentTag;
            IsFilterApplied = isFilterApplied;
        }

        public ECUCalibrationError Error { get; set; }
        public CalSelectionDataOMType Type => CalSelectionDataOMType.TABLERECORDERROR;
        public ICalSelectionDataOM ParentTag { get; internal set; }
        public bool IsFilterApplied { get; internal set; }
    }
}
