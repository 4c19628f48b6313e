namespace EvsaNia.Views
{
    using global::EltaNia.Models.Feature.DTSF;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class ColumnDataTemplateSelector.
    /// Implements the <see cref="System.Windows.Controls.DataTemplateSelector" />
    /// </summary>
    /// <seealso cref="System.Windows.Controls.DataTemplateSelector" />
    public class ColumnDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the textbox data template.
        /// </summary>
        /// <value>The textbox data template.</value>
        public DataTemplate TextBoxDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the combobox data template.
        /// </summary>
        /// <value>The combobox data template.</value>
        public DataTemplate ComboBoxDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the label data template.
        /// </summary>
        /// <value>The label data template.</value>
        public DataTemplate LabelTemplate { get; set; }

        /// <summary>
        /// Gets the template to display for an item.
        /// </summary>
        /// <param name="item">The content being displayed. This is the object that is passed to the <see cref="T:System.Windows.Controls.ContentPresenter" /> as its <see cref="P:System.Windows.Controls.ContentPresenter.Content" /> property value.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>The actual template to apply to <paramref name="item" />.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item, such as an empty cell, goes straight to the base selector.
            if (item == null)
            {
                return base.SelectTemplate(item, container);
            }

            if (item is DTSFInput)
            {
                DTSFInput input = item as DTSFInput;

                // Only TextBox, Label and DropDown inputs are mapped; every other type gets the
                // base result.
                switch (input.Type)
                {
                    case DTSFInputType.TextBox:
                        return TextBoxDataTemplate;
                    case DTSFInputType.Label:
                        return LabelTemplate;
                    case DTSFInputType.DropDown:
                        return ComboBoxDataTemplate;

                }
            }
            return base.SelectTemplate(item, container);
        }
    }




    /// <summary>
    /// Counterpart of ColumnDataTemplateSelector for hybrid grid cells. It switches on
    /// ModifiedOverrideValue.InPutType instead of DTSFInput.Type.
    /// </summary>
    public class ColumnDataHybridTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the textbox data template.
        /// </summary>
        /// <value>The textbox data template.</value>
        public DataTemplate TextBoxDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the combobox data template.
        /// </summary>
        /// <value>The combobox data template.</value>
        public DataTemplate ComboBoxDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the label data template.
        /// </summary>
        /// <value>The label data template.</value>
        public DataTemplate LabelTemplate { get; set; }

        /// <summary>
        /// Gets the template to display for an item.
        /// </summary>
        /// <param name="item">The content being displayed. This is the object that is passed to the <see cref="T:System.Windows.Controls.ContentPresenter" /> as its <see cref="P:System.Windows.Controls.ContentPresenter.Content" /> property value.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>The actual template to apply to <paramref name="item" />.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return base.SelectTemplate(item, container);
            }

            if (item is CyvoDex.Services.Features.DTSF.ModifiedOverrideValue)
            {
                CyvoDex.Services.Features.DTSF.ModifiedOverrideValue modifiedInput = item as CyvoDex.Services.Features.DTSF.ModifiedOverrideValue;

                // Only TextBox, Label and DropDown map to templates; other types fall through to
                // the base result.
                switch (modifiedInput.InPutType)
                {
                    case DTSFInputType.TextBox:
                        return TextBoxDataTemplate;
                    case DTSFInputType.Label:
                        return LabelTemplate;
                    case DTSFInputType.DropDown:
                        return ComboBoxDataTemplate;

                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
