/*
 * A one-way converter that turns a value into a bool and then reshapes it with space-separated
 * keywords from the converter parameter. A bool is taken as is, a string is true only when it
 * equals "True" ignoring case, an int is true when positive, and anything else starts as false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Applications.Core.Presentation.Converters
{
    public class ToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ret = false;

            if (value is bool b) ret = b;
            else if (value is string s)
            {
                ret = bool.TrueString.Equals(s, StringComparison.InvariantCultureIgnoreCase);
            }
            else if (value is int count)
            {
                ret = 0 < count;
            }

            // Keywords apply left to right and later ones act on the running result: "empty",
            // "notempty", "null" and "notnull" replace it outright, while "not" flips it. With
            // value null and parameter "notnull not", notnull gives false and not gives true.
            // Unknown keywords are ignored.
            if (parameter is string p)
            {
                foreach (var pv in p.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    switch (pv.ToLower())
                    {
                        case "not":
                            ret = !ret;
                            break;
                        case "empty":
                            ret = string.IsNullOrEmpty(value as string);
                            break;
                        case "notempty":
                            ret = !string.IsNullOrEmpty(value as string);
                            break;
                        case "notnull":
                            ret = null != value;
                            break;
                        case "null":
                            ret = null == value;
                            break;
                    }
                }
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
