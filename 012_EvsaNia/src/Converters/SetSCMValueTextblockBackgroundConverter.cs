using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace EvsaNia.Converters
{
    /// <summary>
    /// Converter class from value comparison and state flags to Text Block Background brush.
    /// </summary>
    internal class SetSCMValueTextblockBackgroundConverter : IMultiValueConverter
    {
        /// <summary>
        /// Assign Text Block Background Color, based on(ProcessingStandardCalibration) to (AppTitle)
        /// </summary>
        /// <param name="values">An array of values that the source bindings in the.MultiBinding produces. The array provides the values in the same order as the source bindings.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">Not Applicable</param>
        /// <param name="culture">A System.Globalization.CultureInfo object. Not Applicable</param>
        /// <returns>
        /// Provides the background brush of the text block.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects four values: the current text, the value compared with it, and two flags,
            // with the flag at index 3 taking priority over the one at index 2.
            if ((values.Length == 4) && values[0] is string)
            {
                // A difference from the compared value, or a compared value that is empty or null,
                // counts as no change and takes this branch.
                if (!values[0].Equals(values[1]) || ((values[1] == null) || (values[1].Equals(string.Empty))))
                {
                    if ((bool)values[3])
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFromString("#000000");
                    }
                    else if ((bool)values[2])
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFromString("#888888");
                    }
                    else
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
                    }
                }
                else
                {
                    // Casting the flag still throws if it is not a bool, even though its value is
                    // unused.
                    _ = (bool)values[3];
                    // The highlight colour is read from the application resources as a string that
                    // BrushConverter can parse.
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(Application.Current.Resources["UI.TextElement.FNPValueChangeBackground"].ToString());
                }
            }
            // Any other number of values, or a first value that is not a string, gives a white
            // background.
            return (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
        }

        /// <summary>
        /// ConvertBack is un implemented
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
