using System;
using System.Globalization;
using System.Windows.Data;

namespace EvsaNia.Converters
{
    // Translates a selected enum value into a boolean for a RadioButton and back.
    public class EnumBooleanConverter : IValueConverter
    {
        /// <summary>
        /// The way we choose an enum.The UI gets information for whether to set a radiobutton to checked.
        /// </summary>
        /// <param name="value">What to change from. What input is given for me to convert</param>
        /// <param name="targetType">To which Type is the binding being generated</param>
        /// <param name="parameter">string from the converter from the user interface</param>
        /// <param name="culture">Any culture specific data</param>
        /// <returns>True when the value matches the parameter, otherwise false.</returns>
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // A null value or parameter leaves the radio button unchecked rather than throwing.
            if (value == null || parameter == null)
            {
                return false;
            }
            // Enum names are compared as ordinal, case-sensitive text, so the parameter must match
            // the member name exactly.
            return value.ToString().Equals(parameter.ToString(), StringComparison.Ordinal);
        }

        /// <summary>
        /// If the user makes a selection and it changes the value back the other way
        /// </summary>
        /// <param name="value">either true or false</param>
        /// <param name="targetType">The enum type of the binding source</param>
        /// <param name="parameter">The enum value name</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            // Only a button turning checked writes back; unchecking leaves the source alone,
            // because the other checked button sets the new value.
            if(value is bool boolean && boolean && targetType.IsEnum)
            {
                // If the parameter - which is an enum in our case - cannot be parsed to whatever
                // you are looking for then you just do nothing.
                try
                {
                    // A null parameter throws NullReferenceException, which is not caught here.
                    return Enum.Parse(targetType, parameter.ToString());
                }
                catch (ArgumentException)
                {
                    // A name that does not parse leaves the source unchanged instead of raising a
                    // binding error.
                    return Binding.DoNothing;
                }
            }
            else
            {
                return Binding.DoNothing;
            }
        }
    }
}
