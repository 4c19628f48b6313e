/*
 * Orders items by one named property for sorted views. The value is read from a DataRowView column
 * or by reflection. Values that parse as numbers come before any text and compare numerically, and
 * the remaining text compares in case-insensitive ordinal order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Data; // Include this for DataRowView

namespace EvsaNia.Behaviors
{
    public class StringComparing : IComparer
    {
        private readonly string _propertyName;
        private readonly ListSortDirection _direction;

        public StringComparing(string propertyName, ListSortDirection direction)
        {
            _propertyName = propertyName;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            object valX = GetValue(x, _propertyName);
            object valY = GetValue(y, _propertyName);

            bool nullX = valX == null;
            bool nullY = valY == null;

            // Null values, DBNull and missing properties return before the direction is applied,
            // so they sort last in both ascending and descending order.
            if (nullX && nullY) return 0;
            if (nullX) return 1;
            if (nullY) return -1;

            string strX = valX.ToString();
            string strY = valY.ToString();

            // Invariant numeric parsing makes "9" sort before "10", where ordinal text order would
            // put "10" first; "10" then still comes before "abc".
            bool isNumX = double.TryParse(strX, NumberStyles.Any, CultureInfo.InvariantCulture, out double numX);
            bool isNumY = double.TryParse(strY, NumberStyles.Any, CultureInfo.InvariantCulture, out double numY);

            int result;
            if (isNumX && isNumY)
                result = numX.CompareTo(numY);
            else if (isNumX && !isNumY)
                result = -1; // Numbers first
            else if (!isNumX && isNumY)
                result = 1; // Text last
            else
                result = string.Compare(strX, strY, StringComparison.OrdinalIgnoreCase);

            // Descending order negates the whole result, so numbers then follow text.
            return _direction == ListSortDirection.Ascending ? result : -result;
        }

        private object GetValue(object obj, string prop)
        {
            if (obj == null) return null;
            if (obj is DataRowView row) return row[prop] is DBNull ? null : row[prop];
            return obj.GetType().GetProperty(prop)?.GetValue(obj);
        }
    }
}
