using EltaNia.Models.Feature;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public class SCMValueColumnDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the text box data template.
        /// </summary>
        public DataTemplate TextBoxDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the combo box data template.
        /// </summary>
        public DataTemplate ComboBoxDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time text box data template.
        /// </summary>
        public DataTemplate TimeTextBoxDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Value cell editor is chosen from the parameter's data type and display unit.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = item as IFnPElement;
            if (element != null)
            {
                // Enumerations always get the combo box, even when their display unit is "HHHHHH".
                if (element.Parameter.DataType == global::Common.ValueDataType.Enumeration)
                {
                    return ComboBoxDataTemplate;
                }

                // Null check keeps Equals from throwing on parameters without a display unit.
                if (element.Parameter.DisplayUnit != null && element.Parameter.DisplayUnit.Equals("HHHHHH"))
                {
                    return TimeTextBoxDataTemplate;
                }

                return TextBoxDataTemplate;
            }

            // Items that are not IFnPElement fall back to the base selector.
            return base.SelectTemplate(item, container);
        }
    }
}
