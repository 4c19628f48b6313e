using System;
using System.Windows;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    public class WorkOrderViewsRowHeightConverter : IMultiValueConverter
    {
        /// <summary>
        /// MultiValueConverter to customize the percentage height for Row1 and Row2
        /// Row1 and Row 2 could be * for 50:50 or Auto for 100:0 or 0.5:0.5 using star for 50:50
        /// However Auto for one row and * for another row is not occurring cases. skipped
        /// Star is used along with Auto Height.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Ensure bindings have resolved
            if (values == null || values.Length < 2 ||
                values[0] == DependencyProperty.UnsetValue ||
                values[1] == DependencyProperty.UnsetValue)
            {
                // Auto is returned until both bindings resolve, so the row sizes to its content
                // rather than throwing on an unset value.
                return GridLength.Auto;
            }
            // Both values must be bool once they are set, or the casts throw.
            bool isActive1 = (bool)values[0];
            bool isActive2 = (bool)values[1];
            // The row parameter is read only by the final branches.
            string rowParam = parameter as string; // "First" or "Second"

            // Both inactive
            if (!isActive1 && !isActive2)
            {
                // star = proportional, auto = actual height
                return new GridLength(1, GridUnitType.Auto);
            }
          
            // Both active
            if (isActive1 && isActive2)
               return  new GridLength(1, GridUnitType.Star);

            // Only first active
            if (isActive1 && !isActive2)
               return new GridLength(1, GridUnitType.Star);

            // Only second active
            if (!isActive1 && isActive2) 
                return new GridLength(1, GridUnitType.Auto);

            // Fallback
            if (isActive1)
                return  (rowParam == "First")  ? new GridLength(1, GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
            else
                return (rowParam == "Second") ? new GridLength(1, GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);          
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
