/*
 * Chooses the WPF data template for dialog content by matching the view model's ViewModelType
 * string against a fixed list of names. Each recognized name returns one template property. Any
 * dialog view model whose name is not listed falls back to DefaultDialogTemplate. An item that is
 * not a DialogContextViewModel gets null.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Applications.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public class DialogDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returned for every ViewModelType not matched by an earlier case, including the two names
        /// that are listed with it.
        /// </summary>
        internal DataTemplate DefaultDialogTemplate { get; set; }

        public DataTemplate DecisionDialogTemplate { get; set; }

        public DataTemplate InformationDialogTemplate { get; set; }

        public DataTemplate WarningDialogTemplate { get; set; }

        public DataTemplate ErrorDialogTemplate { get; set; }

        public DataTemplate SystemDialogTemplate { get; set; }

        /// <summary>
        /// Returned for the WaitDialogViewModel name; it is a single template despite the plural
        /// name.
        /// </summary>
        public DataTemplate WaitDialogTemplates { get; set; }

        public DataTemplate DataLinkAdapterDialogTemplate { get; set; }

        public DataTemplate DetectionFailureDialogTemplate { get; set; }

        public DataTemplate InderterminateDeterminateTemplate { get; set; }

        public DataTemplate CalenderViewTemplate { get; set; }

        public DataTemplate ConnectionProgressViewDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The "as" cast gives null for a null item or any other type, so such items skip the
            // switch and get null.
            var viewModel = item as DialogContextViewModel;
            if (viewModel != null)
            {
                // Most cases expect a namespace-qualified name, while some listed cases are plain
                // names.
                switch (viewModel.ViewModelType)
                {
                    // String switch labels match exactly and case-sensitively. For example, a
                    // plain "InformationDialogViewModel" would match nothing here and fall through
                    // to DefaultDialogTemplate.
                    case "EvsaNia.ViewModels.InformationDialogViewModel":
                        return InformationDialogTemplate;
                    case "EvsaNia.ViewModels.WarningDialogViewModel":
                        return WarningDialogTemplate;
                    case "EvsaNia.ViewModels.ErrorDialogViewModel":
                        return ErrorDialogTemplate;
                    case "EvsaNia.ViewModels.WaitDialogViewModel":
                        return WaitDialogTemplates;
                    case "EvsaNia.ViewModels.DetectionFailureViewModel":
                        return DetectionFailureDialogTemplate;
                    case "EvsaNia.ViewModels.InderterminateDeterminateViewModel":
                        return InderterminateDeterminateTemplate;
                    case "EvsaNia.ViewModels.CalenderViewmodel":
                        return CalenderViewTemplate;
                    case "EvsaNia.ViewModels.SystemDialogViewModel":
                        return SystemDialogTemplate;
                    case "EvsaNia.ViewModels.DecisionDialogViewModel":
                        return DecisionDialogTemplate;
                    // The reverse also applies: a namespace-qualified
                    // "EvsaNia.ViewModels.ConnectionProgressViewModel" would not match this plain
                    // label and would get the default template.
                    case "ConnectionProgressViewModel":
                        return ConnectionProgressViewDataTemplate;
                    case "DatalinkAdapterSelectionViewModel":
                        return DataLinkAdapterDialogTemplate;
                    // These types and any unknown name all share the default template.
                    case "ProgressDialogContextViewModel":
                    case "ZenvivanDialogContextViewModel":
                    default:
                        // A null ViewModelType matches no case label, so it also ends up here.
                        return DefaultDialogTemplate;
                }
            }

            // No template is chosen for items that are not dialog view models.
            return null;
        }
    }
}
