using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    /// <summary>
    /// A converter for passing the the width of a scrollbar(if there is one) to a DescriptionGrid in the Audit Trail.
    /// This is done to make the widths of both DescriptionGrid's match so that there are no grid lines after the scrollbar.
    /// </summary>
    public class AuditTrailColumnWidthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Turns the first bound value into a DataGrid column width. That value must be a boxed
        /// double, or the cast throws. An empty array throws as well.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return new DataGridLength((double)value[0]);
            }
            // A null values array gives a plain integer 0, not a DataGridLength.
            return 0;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
