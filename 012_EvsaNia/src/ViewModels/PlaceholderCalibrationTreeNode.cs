/*
 * A calibration tree node with no behaviour of its own that passes its name and data to
 * CalibrationTreeNode.
 */
using EltaNia.Services;

namespace EvsaNia.ViewModels
{
    public class PlaceholderCalibrationTreeNode : CalibrationTreeNode
    {
        public PlaceholderCalibrationTreeNode(string name, ICalSelectionDataOM data) : base(name, data)
        {
        }
    }
}
