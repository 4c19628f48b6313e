/*
 * Picks the data template for a help tab from the ViewModelType string on the tab's content. An
 * item that is not a TabMenuItemViewModel, null content or an unmatched type string all fall back
 * to ContactUsTemplate.
 */
using Applications.Core;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    public class HelpTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? ContactUsTemplate { get; set; }
        public DataTemplate? ToolDiagnosticLogTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TabMenuItemViewModel? tabMenuItemViewModel = item as TabMenuItemViewModel;
            CollectionItemViewModel? viewModel = tabMenuItemViewModel?.Content;
            if (viewModel != null)
            {
                // These strings must equal the ViewModelType values assigned when HelpTabViewModel
                // builds its tabs.
                switch (((ViewModel)viewModel).ViewModelType)
                {
                    case "ContactUsViewmodel":
                        return this.ContactUsTemplate!;
                    case "ToolDiagnosticLogViewModel":
                        return this.ToolDiagnosticLogTemplate!;
                }
            }
            return this.ContactUsTemplate!;
        }
    }
}
