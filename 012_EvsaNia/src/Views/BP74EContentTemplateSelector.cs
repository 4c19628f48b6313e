using System.Windows;
using System.Windows.Controls;
using Applications.Core;
using Applications.Core.DataModel;
using EvsaNia.ViewModels;
using BaseServices.Models;

namespace EvsaNia.Views
{
    /// <summary>
    /// Defines the BP74EContentTemplateSelector class
    /// </summary>
    public class BP74EContentTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Gets or sets the ParameterNameValueUnitDataTemplate property
        /// </summary>
        public DataTemplate ParameterNameValueUnitDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the DynamicDataGridDataTemplate property
        /// </summary>
        public DataTemplate DynamicDataGridDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ButtonDataTemplate property
        /// </summary>
        public DataTemplate ButtonDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ArrayDataTemplate property
        /// </summary>
        public DataTemplate ArrayDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the CheckboxTemplate property
        /// </summary>
        public DataTemplate CheckboxTemplate { get; set; }

        /// <summary>
        /// Gets or sets the SectionsDataTemplate property
        /// </summary>
        public DataTemplate SectionsDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the AppUpgradeDataTemplate property
        /// </summary>
        public DataTemplate AppUpgradeDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the AppUpgradeInitializerDataTemplate property
        /// </summary>
        public DataTemplate AppUpgradeInitializerDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the AppUpgradeReflashDataTemplate property
        /// </summary>
        public DataTemplate AppUpgradeReflashDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the BootloaderReflasherDataTemplate property
        /// </summary>
        public DataTemplate BootloaderReflasherDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the SectionsContainerDataTemplate property
        /// </summary>
        public DataTemplate SectionsContainerDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ProgressColumnDataTemplate property
        /// </summary>
        public DataTemplate ProgressColumnDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ParameterColumnDefaultDataTemplate property
        /// </summary>
        public DataTemplate ParameterColumnDefaultDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the LogGraphDataTemplate property
        /// </summary>
        public DataTemplate LogGraphDataTemplate { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The SelectTemplate method
        /// </summary>
        /// <param name="item">The item<see cref="object"/></param>
        /// <param name="container">The container<see cref="DependencyObject"/></param>
        /// <returns>The <see cref="DataTemplate"/></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Stays null, so an item that matches no case gets no template and WPF falls back to
            // its default display.
            DataTemplate retVal = null;

            switch (item)
            {
                // A ViewModel is matched on its ViewModelType string, not its runtime type.
                // Renaming a view model class changes its nameof value and must be matched by what
                // ViewModelType reports, or the item silently gets no template.
                case ViewModel viewModel:
                    // ProgressMessage and IParameter are checked only after this case. An object
                    // that is also a ViewModel never reaches them, even when no ViewModelType case
                    // matches.
                    switch (viewModel.ViewModelType)
                    {
                        case nameof(BP74EParameterViewModel):
                            return ParameterNameValueUnitDataTemplate;
                        case nameof(BP74EGridViewModel):
                            // The type string and the runtime type can disagree. In that case the
                            // cast gives null, the cell selector is not injected, and the grid
                            // template is still returned.
                            BP74EGridViewModel dynamicDataGridViewModel = item as BP74EGridViewModel;
                            if (dynamicDataGridViewModel != null)
                            {
                                // Hands the grid this same selector, found by resource key, so its
                                // parameter cells pick templates through the ProgressMessage and
                                // IParameter cases below. Lookup runs from the container, so the
                                // key must be reachable from where the grid is shown; otherwise
                                // the property is set to null.
                                dynamicDataGridViewModel.DefaultParameterColumnCellTemplate = ViewModel.TryFindResourceRecursively(container, "UI.BP74E.ContentTemplateSelector") as DataTemplateSelector;
                            }
                            return DynamicDataGridDataTemplate;
                        case nameof(BP74EArrayViewModel):
                            return ArrayDataTemplate;
                        case nameof(BP74ELogGraphViewModel):
                            return LogGraphDataTemplate;

                        case nameof(BP74EButtonViewModel):
                            return ButtonDataTemplate;
                        case nameof(BP74ECheckBoxViewModel):
                            return CheckboxTemplate;
                        case nameof(BP74EElementsContainerViewModel):
                            return SectionsContainerDataTemplate;
                        case nameof(BP74EAppUpdateViewModel):
                            return AppUpgradeDataTemplate;
                        case nameof(BP74EAppUpdateInitializationViewModel):
                            return AppUpgradeInitializerDataTemplate;
                        case nameof(BP74EAppUpdateReflashViewModel):
                            // The same rule as for the grid applies: the progress column selector
                            // is set only when the runtime type really matches the reported type
                            // name.
                            BP74EAppUpdateReflashViewModel appUpdateReflashViewModel = item as BP74EAppUpdateReflashViewModel;
                            if (appUpdateReflashViewModel != null)
                            {
                                // Progress rows in the reflash view are ProgressMessage items,
                                // which this same selector maps to ProgressColumnDataTemplate.
                                appUpdateReflashViewModel.DefaultProgressColumnTemplateSelector = ViewModel.TryFindResourceRecursively(container, "UI.BP74E.ContentTemplateSelector") as DataTemplateSelector;
                            }
                            return AppUpgradeReflashDataTemplate;
                        case nameof(BP74EBootloaderUpdateViewModel):
                            return BootloaderReflasherDataTemplate;
                    }
                    // Reached for an unrecognised ViewModelType and returns null.
                    break;
                case ProgressMessage message:
                    return ProgressColumnDataTemplate;
                case IParameter parameter:
                    return ParameterColumnDefaultDataTemplate;
            }

            return retVal;
        }
        #endregion
    }
}
