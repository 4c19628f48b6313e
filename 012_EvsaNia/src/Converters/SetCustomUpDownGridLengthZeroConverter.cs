using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    /// <summary>
    /// Converter this class to set Column width as per CustomUpDown.Visibilty
    /// </summary>
    public class SetCustomUpDownGridLengthZeroConverter : IValueConverter
    {
        /// <summary>
        /// Collapsed gives a zero-width column; any other visibility, including Hidden, gives one
        /// star share of the remaining width.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((Visibility)value == Visibility.Collapsed)
            {
                // The value is a zero-width GridLength.
                return new GridLength(0);
            }
            else
            {
                return new GridLength(1, GridUnitType.Star);
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
