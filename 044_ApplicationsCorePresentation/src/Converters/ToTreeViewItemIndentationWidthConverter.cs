/*
 * A one-way converter that computes the left indentation for an element inside a tree from how
 * many TreeViewItem ancestors it has. The parameter gives the width per level. Non-element values
 * give null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Common;

namespace Applications.Core.Presentation.Converters
{
    public class ToTreeViewItemIndentationWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DependencyObject elm)
            {
                var ret = 0.0;

                try
                {
                    // A null parameter converts to 0, so the result is 0; only text or types that
                    // fail conversion fall back to 10.
                    ret = System.Convert.ToDouble(parameter);
                }
                catch
                {
                    ret = 10.0;
                }

                // With per-level width 19 and three TreeViewItem ancestors yielded, the result is
                // 19 * (3 - 1) = 38.
                ret *= elm.VisualAncestors().OfType<TreeViewItem>().Count() - 1;

                return ret;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
