/*
 * Computes a star GridLength from two Visibility values, giving a larger share the more of them
 * are Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    public class SetCustomUpDownGridLengthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both values are unboxed directly, so each binding must supply a Visibility. Hidden
            // counts the same as Visible, because only Collapsed is tested.
            Visibility storageCabinatVisibility = (Visibility)values[0];
            Visibility booksAndManualVisibility = (Visibility)values[1];
            if (storageCabinatVisibility == Visibility.Collapsed && booksAndManualVisibility == Visibility.Collapsed)
            {
                return new GridLength(3.5, GridUnitType.Star);
            }
            else
            {
                // Exactly one collapsed gives 2.9*, whichever it is; both collapsed gives 3.5* and
                // neither gives 1*.
                if (storageCabinatVisibility == Visibility.Collapsed)
                {
                    return new GridLength(2.9, GridUnitType.Star);
                }
                else if (booksAndManualVisibility == Visibility.Collapsed)
                {
                    return new GridLength(2.9, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(1, GridUnitType.Star);
                }

            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        { 
            // One-way only: writing back throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
