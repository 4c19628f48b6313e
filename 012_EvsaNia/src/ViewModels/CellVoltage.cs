/*
 * Observable display-name and display-value pair for one cell. It also carries an ID and the
 * source row. Every property except Id raises change notification when set.
 */
using FendeDex.Models;

namespace EvsaNia.ViewModels
{
    public class CellVoltage : Applications.Core.ObservableObject
    {
        public string displayName;

        public string displayValue;

        private GalrotecFeatureSectionRow fCVMDataRow;

        public string DisplayName
        {
            get { return displayName; }
            set { SetPropertyValue<string>(ref displayName, value); }
        }
        public string DisplayValue
        {
            get { return displayValue; }
            set { SetPropertyValue<string>(ref displayValue, value); }
        }
        public string Id { get; set; }

        /// <summary>
        /// Keeps the row this cell was built from, so the cell can be traced back to its source
        /// data.
        /// </summary>
        public GalrotecFeatureSectionRow FCVMDataRow { get => fCVMDataRow; set => SetPropertyValue(ref fCVMDataRow, value); }
    }
}
