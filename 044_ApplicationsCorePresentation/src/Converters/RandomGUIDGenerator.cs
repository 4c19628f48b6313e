/*
 * WPF binding converter that ignores its input and produces a new random GUID string on each
 * conversion.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Applications.Core.Presentation.Converters
{
    public class RandomGUIDGenerator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Re-evaluating the binding yields a different string each time.
            return Guid.NewGuid().ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is returned unchanged.
            return value;
        }
    }
}
