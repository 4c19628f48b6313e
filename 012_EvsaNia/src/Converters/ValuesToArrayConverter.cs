using System;
using System.Globalization;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    /// <summary>
    /// Hands a multi-binding's values on as one object array, the command parameter that
    /// DMLGridViewModel's remove command reads (edit-mode, monitoring and create-mode selections).
    /// </summary>
    public class ValuesToArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
