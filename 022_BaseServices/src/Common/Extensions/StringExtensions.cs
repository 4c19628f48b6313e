using System;
using System.Globalization;

namespace Common.Extensions
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Rounds a number given as text to a numeric display format such as "0.00"; text without a
        /// format, or a format that does not give a number back, is returned unchanged.
        /// </summary>
        internal static string FormatDecimal(this string value, string displayFormat)
        {
            if (string.IsNullOrEmpty(displayFormat) || !double.TryParse(value, out double number))
            {
                return value;
            }
            string formatted = number.ToString(displayFormat, CultureInfo.CurrentCulture);
            return double.TryParse(formatted, out _) ? formatted : value;
        }
    }
}
