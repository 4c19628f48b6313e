/*
 * Shows a placeholder for null bound values and passes every other value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    public class NullToNotAvailableTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If there is no current Application or the NOT_AVAILABLE resource is not found, the
            // ?? falls back to the English literal.
            return value == null
                ? Application.Current?.TryFindResource("NOT_AVAILABLE") ?? "Not Available"
                : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
