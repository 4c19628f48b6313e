/*
 * Inverts a bool in both binding directions, so one property can drive a control's opposite state;
 * any non-bool input, null included, yields false.
 */
using System;
using System.Windows.Data;

namespace EvsaNia.Converters
{
	internal class BooleanToInverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool)
			{
				bool state = (bool)value;
				return !state;
			}
			return false;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool)
			{
				bool state = (bool)value;
				return !state;
			}
			return false;
		}
	}
}
