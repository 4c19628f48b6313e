/*
 * A one-way converter that maps a value to Visibility, shaped by space-separated keywords in the
 * converter parameter. Only a bool value sets the starting flag; any other value starts as false
 * until a keyword sets it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Applications.Core.Presentation.Converters
{
    public class ToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The hidden state when the flag ends false; Collapsed unless the parameter contains
            // "hidden".
            var ret = Visibility.Collapsed;

            var flag = false;
            if (value is bool b) flag = b;
            if (parameter is string p)
            {
                // Keywords apply left to right: "not" flips the flag, "empty", "notempty", "null"
                // and "notnull" replace it, and "hidden" changes only the hidden state. With value
                // "" and parameter "notempty hidden", the flag is false and the result is Hidden.
                foreach (var pv in p.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    switch (pv.ToLower())
                    {
                        case "not":
                            flag = !flag;
                            break;
                        case "hidden":
                            ret = Visibility.Hidden;
                            break;
                        case "empty":
                            flag = string.IsNullOrEmpty(value as string);
                            break;
                        case "notempty":
                            flag = !string.IsNullOrEmpty(value as string);
                            break;
                        case "notnull":
                            flag = null != value;
                            break;
                        case "null":
                            flag = null == value;
                            break;
                        case "zero":
                            // For a non-int value "zero" leaves the flag unchanged; for an int, a
                            // count of 0 makes it false.
                            if (value is int count)
                            {
                                flag = 0 != count;
                            }
                            break;
                    }
                }
            }

            return flag ? Visibility.Visible : ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
