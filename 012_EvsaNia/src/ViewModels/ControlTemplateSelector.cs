/*
 * Picks the WPF data template for a parameter item by its ControlType: LV items get
 * LableValueTemplate and TBL items get TableTemplate.
 */
namespace EvsaNia.ViewModels
{
    using EvsaNia.Models;
    using System.Windows;
    using System.Windows.Controls;

    public class ControlTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LableValueTemplate { get; set; }
        public DataTemplate TableTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a ParameterViewModel, null items and unmatched control types all
            // fall back to the base selector's result.
            var element = item as ParameterViewModel;
            if (element != null)
            {
                switch (element.ControlType)
                {
                    case UserControlType.LV:
                        {
                            return LableValueTemplate;
                        }
                    case UserControlType.TBL:
                        {
                            return TableTemplate;
                        }
                    default:
                        return base.SelectTemplate(item, container);
                }
            }
             return base.SelectTemplate(item, container);
        }       
    }
}
