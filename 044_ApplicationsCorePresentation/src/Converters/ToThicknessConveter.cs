/*
 * A one-way converter that builds a Thickness from a number, optionally scaled per side by factors
 * in the converter parameter. The value is turned into a double, and a failed conversion is logged
 * and treated as 0. A positive value is multiplied by four factors when the parameter supplies
 * them, otherwise used for all four sides; zero or negative gives an empty Thickness.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using Common;

namespace Applications.Core.Presentation.Converters
{
    public class ToThicknessConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var doubleValue = ToDouble(value);
            if (0 < doubleValue)
            {
                var param = ToDoubles(parameter);
                if (null != param && 4 == param.Length)
                {
                    // Factors are left, top, right, bottom: value 2 with parameter "1,0,1,0" gives
                    // Thickness(2, 0, 2, 0).
                    return new Thickness(doubleValue * param[0], doubleValue * param[1], doubleValue * param[2], doubleValue * param[3]);
                }
                else
                {
                    return new Thickness(doubleValue);
                }
            }
            else
            {
                return new Thickness(0, 0, 0, 0);
            }
        }

        private double ToDouble(object d)
        {
            var ret = 0.0;
            try
            {
                // A null value converts to 0 and so ends as a zero Thickness; text that cannot be
                // parsed throws and is caught below.
                ret = System.Convert.ToDouble(d);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return ret;
        }

        private double[] ToDoubles(object d)
        {
            if (d is string s)
            {
                // The parameter is split on spaces and the first token holding exactly four
                // comma-separated numbers wins; a token like "1,2,3" is skipped and the next one
                // is tried.
                foreach (var tv in s.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    if (tv.Contains(','))
                    {
                        var vs = tv.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (4 == vs.Length
                            && double.TryParse(vs[0].Trim(), out var left)
                            && double.TryParse(vs[1].Trim(), out var top)
                            && double.TryParse(vs[2].Trim(), out var right)
                            && double.TryParse(vs[3].Trim(), out var hight))
                        {
                            return new double[] { left, top, right, hight };
                        }
                    }
                }
            }

            // An empty array has length 0, so Convert falls back to a uniform Thickness.
            return new double[] { };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
