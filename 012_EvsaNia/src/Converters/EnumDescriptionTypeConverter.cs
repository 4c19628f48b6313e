using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace EvsaNia.Converters
{
    /// <summary>
    /// <para>Represents an <see cref="EnumConverter"/> used to determine enumeration descriptions as opposed to raw values.</para>
    /// <para>This is a concrete implementation of a type converter class.</para>
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDescriptionTypeConverter"/> class.
        /// <para>This constructor uses the <see cref="Enum"/> type as an explicit parameter.</para>
        /// </summary>
        /// <param name="type">The <see cref="Enum"/> type from which values are converted.</param>
        public EnumDescriptionTypeConverter(Type type): base(type)
        {
           
        }
        /// <summary>
        /// <para>Converts the specified value object to the specified type.</para>
        /// <para>For strings the description of the enum value is returned, otherwise the base class converts the value.</para>
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object which provides an extended context for type descriptors.</param>
        /// <param name="culture">A culture.</param>
        /// <param name="value">A value to convert.</param>
        /// <param name="destinationType">The type to convert the specified value to.</param>
        /// <returns>The converted type as an <see cref="Object"/> object.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only string output is handled here; every other destination type goes to the base
            // EnumConverter.
            if (destinationType == typeof(String))
            {
                if (value != null)
                {
                    // The field is looked up by the value's name, so a combined flags value or an
                    // undefined number finds no field and falls through to an empty string.
                    FieldInfo field = value.GetType().GetField(value.ToString());

                    if (field != null)
                    {
                        // Look for a static instance of DescriptionAttribute attached to
                        // the enum instance.
                        DescriptionAttribute[] aa = (DescriptionAttribute[])
                            field.GetCustomAttributes(
                                typeof(DescriptionAttribute), false);

                        // If any instance of DescriptionAttribute exists  and has a value,
                        // use the value, otherwise use the default 'ToString()' value. 
                        if (aa.Length == 0 || String.IsNullOrEmpty(aa[0].Description))
                            return value.ToString();

                        // Only the first DescriptionAttribute is used, since inheritance is off
                        // and the attribute is normally applied once.
                        return aa[0].Description;
                    }
                }

                // A null value, or one with no matching field, becomes an empty string rather than
                // null.
                return String.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
