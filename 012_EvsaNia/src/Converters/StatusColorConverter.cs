/*
 * Turns a status value into a brush for a multi-binding. Gray, Red and Green map to palette colors
 * from application resources, and any other text is parsed as a color such as "#FF00FF00" or
 * "Blue". A second value that is a Parameter with a raw value of 0 forces gray, and a null first
 * value returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BaseServices.Models;

namespace EvsaNia.Converters
{
    class StatusColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (values[0] == null)
            {
                return null;
            }

            var status = values[0].ToString();
            var statusBrush = Brushes.Transparent;
            switch (status)
            {
                case "Gray":
                    // Each named status needs its resource key to be present, since ToString is
                    // called on the lookup result. The resource's text is then parsed into a
                    // brush.
                    statusBrush = new BrushConverter().ConvertFromString(Application.Current.Resources["UI.ColorPalette.BlackShade60Per"].ToString()) as SolidColorBrush;
                    break;

                case "Red":
                    statusBrush = new BrushConverter().ConvertFromString(Application.Current.Resources["UI.ColorPalette.Red"].ToString()) as SolidColorBrush;
                    break;

                case "Green":
                    statusBrush = new BrushConverter().ConvertFromString(Application.Current.Resources["UI.ColorPalette.AccentColor"].ToString()) as SolidColorBrush;
                    break;

                default:
                    // Text that BrushConverter can't parse throws rather than returning a default.
                    statusBrush = new BrushConverter().ConvertFromString(status) as SolidColorBrush;
                    break;
            }

            // Needs at least two values, because indexing values[1] throws on a shorter array.
            if (values[1] is Parameter parameter1)
            {
                if (parameter1.RawValueAs<int>().Equals(0))
                {
                    statusBrush = Brushes.Gray;
                }
            }

            return statusBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
