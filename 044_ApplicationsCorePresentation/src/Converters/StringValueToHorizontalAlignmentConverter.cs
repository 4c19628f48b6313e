/*
 * A one-way value converter that maps a text value to a HorizontalAlignment. The value's ToString
 * is lower-cased and compared with "stretch", "center" and "right". A null value, "left" or any
 * other text gives Left, so the converter never fails on unknown input.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Applications.Core.Presentation.Converters
{
    public class StringValueToHorizontalAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ret = HorizontalAlignment.Left;

            if (null != value)
            {
                switch (value.ToString().ToLower())
                {
                    case "stretch":
                        ret = HorizontalAlignment.Stretch;
                        break;
                    case "center":
                        ret = HorizontalAlignment.Center;
                        break;
                    case "right":
                        ret = HorizontalAlignment.Right;
                        break;
                    case "left":
                    default:
                        ret = HorizontalAlignment.Left;
                        break;
                }
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the forward direction is supported, so bindings using this converter must be
            // one-way.
            throw new NotImplementedException();
        }
    }
}
