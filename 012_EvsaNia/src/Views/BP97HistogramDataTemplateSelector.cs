using EvsaNia.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Defines the BP97HistogramDataTemplateSelector class
    /// </summary>
    public class BP97HistogramDataTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Gets or sets the BP97HistogramGraphView property
        /// </summary>
        public DataTemplate BP97HistogramGraphViewDataTemplate { get; set; }


        /// <summary>
        /// Gets or sets the BP97HistogramMainView
        /// </summary>
        public DataTemplate BP97HistogramMainViewDataTemplate { get; set; }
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
            // Only DisplayElementViewModel items are considered, and the match is on the
            // ViewModelType string rather than the runtime type.
            if (item is DisplayElementViewModel displayElementViewModel)
            {
                switch (displayElementViewModel.ViewModelType)
                {
                    case nameof(BP97HistogramGraphsViewModel):
                        return BP97HistogramGraphViewDataTemplate;
                    case nameof(BP97HistogramMainViewModel):
                        return BP97HistogramMainViewDataTemplate;
                }
            }

            // For any other item or type name, the base selector is used, which returns null, so
            // WPF applies its default display.
            return base.SelectTemplate(item, container);
        }
        #endregion
    }
}
