namespace EvsaNia.Views
{
    using EvsaNia.ViewModels;
    using Applications.Core;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class SettingsTemplateSelector.
    /// Implements the <see cref="System.Windows.Controls.DataTemplateSelector" />
    /// </summary>
    /// <seealso cref="System.Windows.Controls.DataTemplateSelector" />
    public class SettingsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the general template.
        /// </summary>
        /// <value>The general template.</value>
        public DataTemplate GeneralTemplate { get; set; }

        /// <summary>
        /// Gets or sets the script password template.
        /// </summary>
        /// <value>The script password template.</value>
        public DataTemplate ScmPasswordsTemplate { get; set; }

        /// <summary>
        /// Gets the template to display for an item.
        /// </summary>
        /// <param name="item">The content being displayed. This is the object that is passed to the <see cref="T:System.Windows.Controls.ContentPresenter" /> as its <see cref="P:System.Windows.Controls.ContentPresenter.Content" /> property value.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>The actual template to apply to <paramref name="item" />.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Selects on the tab's Content view model by its ViewModelType string. A tab with null
            // Content, or with an unlisted type, gets GeneralTemplate below.
            if (item is TabMenuItemViewModel)
            {
                CollectionItemViewModel cvm = (item as TabMenuItemViewModel)?.Content;
                if (cvm != null)
                {
                    switch (cvm.ViewModelType)
                    {
                        case nameof(GeneralSettingsViewModel):
                            return GeneralTemplate;
                        case nameof(SidePanelViewModel):
                            // The side panel view model is shown with the password template.
                            return ScmPasswordsTemplate;
                    }
                }
            }

            // Return default, since when updating ObservableCollection for Configuration it first activate ViewModel's Content through ItemControl.ItemsSource.
            return GeneralTemplate;
        }
    }
}
