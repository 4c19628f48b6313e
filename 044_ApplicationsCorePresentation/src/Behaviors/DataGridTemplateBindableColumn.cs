/*
 * Template column whose cells take their data through the Binding property rather than through the
 * row item directly; with Binding null both methods keep the base behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Applications.Core.Presentation.Behaviors
{
    public class DataGridTemplateBindableColumn : DataGridTemplateColumn
    {
        public BindingBase Binding { get; set; }
        
        protected override FrameworkElement  GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var elem = base.GenerateEditingElement(cell, dataItem); 
            if (elem != null && Binding != null)
            {
                // In edit mode the bound value becomes the element's DataContext.
                elem.SetBinding(FrameworkElement.DataContextProperty, Binding);
            }
            return elem;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var elem = base.GenerateElement(cell, dataItem);
            if (elem != null && Binding != null)
            {
                // The display element is a ContentPresenter, so the bound value becomes its
                // Content and the CellTemplate renders that value.
                elem.SetBinding(ContentPresenter.ContentProperty, Binding);
            }
            return elem;
        }
    }
}
