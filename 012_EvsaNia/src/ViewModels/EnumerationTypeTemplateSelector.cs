/*
 * Picks the WPF data template for a parameter element from its parameter's data type, so a view
 * can show a combo box, decimal box, numeric box or text box per row; the four templates are set
 * from outside, usually in XAML.
 */
using EltaNia.Models.Feature;
using Common;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    public class EnumerationTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ComboBoxTemplate { get; set; }
        public DataTemplate TextBoxTemplate { get; set; }
        public DataTemplate DecimalBoxTemplate { get; set; }
        public DataTemplate NumericBoxTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IFnPElement element = item as IFnPElement;

            if (element != null)
            {
                switch (element.Parameter.DataType)
                {
                    // Booleans get the plain text box, the same as any type not listed below.
                    case ValueDataType.BOOLEAN:
                        return TextBoxTemplate;
                    case ValueDataType.DECIMAL:
                        return DecimalBoxTemplate;
                    case ValueDataType.INTEGER:
                    case ValueDataType.NaturalNumber:
                    case ValueDataType.NON_NEGATIVE_INTEGER:
                    case ValueDataType.POSITIVE_INTEGER:
                        return NumericBoxTemplate;
                    case ValueDataType.ENUMERATION_TYPE:
                        return ComboBoxTemplate;
                    default:
                        return TextBoxTemplate;
                }
            }

            // Items that are not IFnPElement, null included, fall back to the base selector.
            return base.SelectTemplate(item, container);
        }
    }
}
