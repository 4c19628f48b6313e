/*
 * Chooses the content template for a settings tab by matching the ViewModelType string of its view
 * model, with one settable template property for each recognised tab.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Models;
using Applications.Core;
namespace EvsaNia.ViewModels
{
    public class SettingTabContentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MasterTabTemplate { get; set; }
        public DataTemplate AdjustmentTabTemplate { get; set; }
        public DataTemplate ResetTabTemplate { get; set; }
        public DataTemplate OemTabTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ViewModel obj)
            {
                switch (obj.ViewModelType)
                {
                    
                    case "MasterDomainViewModel":
                        return this.MasterTabTemplate;
                    case "AdjustmentViewModel":
                        return this.AdjustmentTabTemplate;
                    case "OemViewModel":
                        return this.OemTabTemplate;
                    case "ResetViewModel":
                        return this.ResetTabTemplate;
                    // An unrecognised ViewModelType yields null, so that tab gets no template from
                    // this selector.
                    default:
                        return null;

                }
            }

            // Items that are not ViewModel instances are passed to the base DataTemplateSelector.
            return base.SelectTemplate(item, container);
        }
    }

}
