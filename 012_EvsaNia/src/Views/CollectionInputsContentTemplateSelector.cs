/*
 * Picks a data template for DTSF inputs from their Type, and for grid inputs first builds the
 * column layout the grid needs. Each described column becomes column metadata with a template or
 * template selector. Templates come from resources found upward from the container, or from this
 * selector itself for nested columns. The columns are sorted by display order and stored in the
 * input's UIContext before the grid template is returned. Items that are not DTSF inputs go to the
 * base selector.
 */
namespace EvsaNia.Views
{
    using EltaNia.Models.Feature.DTSF;
    using Applications.Core.Presentation.Behaviors;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This class defines the collection inputs content template selector.
    /// </summary>
    public class CollectionInputsContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the DataGridTemplate
        /// </summary>
        public DataTemplate DataGridTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ArrayTemplate
        /// </summary>
        public DataTemplate ArrayTemplate { get; set; }

        /// <summary>
        /// Gets or sets the DefaultTemplate
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// Selects the collection input data template.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Anything that is not a DTSFInput skips to the base selector at the end.
            if (item is DTSFInput input)
            {
                switch (input.Type)
                {
                    case DTSFInputType.Grid:
                        // Columns are built only when the item is the DTSFGRidInput subtype; a
                        // Grid-typed input of another class still gets DataGridTemplate, but its
                        // UIContext is not touched.
                        if (item is DTSFGRidInput val)
                        {
                            // Keyed by DisplayOrder, so columns with orders 3, 1, 2 come out as 1,
                            // 2, 3. Each column's DisplayOrder must be unique, since
                            // SortedList.Add throws on a duplicate key.
                            SortedList<int, DynamicDataGridColumnMetadata> columns = new SortedList<int, DynamicDataGridColumnMetadata>();
                            foreach (DTSFGridColumnInfo column in val.Columns)
                            {                               
                                // Stays null for column types with no case below, and such columns
                                // are left out of the grid.
                                DynamicDataGridColumnMetadata dynamicDataGridColumnMetadata = null;
                                switch (column.Type)
                                {                                                                                                             
                                    case DTSFInputType.Label:
                                        dynamicDataGridColumnMetadata = new DynamicDataGridColumnMetadata<string>(column.Name, column.BindingPropertyName);
                                        // Needs container to be a FrameworkElement that can reach
                                        // the "UI.DTOverride.GridInputTemplateSelectors" resource
                                        // as a ColumnDataTemplateSelector; the label column uses
                                        // its LabelTemplate.
                                        dynamicDataGridColumnMetadata.DataTemplate = ((container as FrameworkElement).TryFindResource("UI.DTOverride.GridInputTemplateSelectors") as ColumnDataTemplateSelector).LabelTemplate;                                        
                                        break;


                                    case DTSFInputType.Checkbox:
                                        // Checkbox columns are typed bool and get no explicit
                                        // template or selector here.
                                        dynamicDataGridColumnMetadata = new DynamicDataGridColumnMetadata<bool>(column.Name, column.BindingPropertyName);
                                        break;

                                    case DTSFInputType.ToggleButton:
                                    case DTSFInputType.Button:
                                    case DTSFInputType.Grid:
                                    case DTSFInputType.Array:
                                        dynamicDataGridColumnMetadata = new DynamicDataGridColumnMetadata<string>(column.Name, column.BindingPropertyName);
                                        // These columns use this same selector for their cells, so
                                        // a nested grid cell comes back through SelectTemplate and
                                        // has its own columns built.
                                        dynamicDataGridColumnMetadata.DefaultTemplateSelector = this;
                                        break;

                                    case DTSFInputType.DropDown:
                                        dynamicDataGridColumnMetadata = new DynamicDataGridColumnMetadata<string>(column.Name, column.BindingPropertyName);
                                        // Drop-down and text box columns take fixed templates from
                                        // the same resource and are marked not editable.
                                        dynamicDataGridColumnMetadata.DataTemplate = ((container as FrameworkElement).TryFindResource("UI.DTOverride.GridInputTemplateSelectors") as ColumnDataTemplateSelector).ComboBoxDataTemplate;
                                        dynamicDataGridColumnMetadata.IsEditable = false;
                                        break;

                                    case DTSFInputType.TextBox:
                                        dynamicDataGridColumnMetadata = new DynamicDataGridColumnMetadata<string>(column.Name, column.BindingPropertyName);
                                        dynamicDataGridColumnMetadata.DataTemplate = ((container as FrameworkElement).TryFindResource("UI.DTOverride.GridInputTemplateSelectors") as ColumnDataTemplateSelector).TextBoxDataTemplate;
                                        dynamicDataGridColumnMetadata.IsEditable = false;
                                        break;
                                    case DTSFInputType.HybridGrid:
                                        dynamicDataGridColumnMetadata = new DynamicDataGridColumnMetadata<string>(column.Name, column.BindingPropertyName);
                                        // Hybrid grid cells choose per value through the
                                        // ColumnDataHybridTemplateSelector, which switches on each
                                        // ModifiedOverrideValue's input type.
                                        dynamicDataGridColumnMetadata.DefaultTemplateSelector = (container as FrameworkElement).TryFindResource("UI.DTOverride.HybridGridInputTemplateSelectors") as ColumnDataHybridTemplateSelector;
                                        dynamicDataGridColumnMetadata.IsEditable = false;
                                        break;

                                }

                                if (dynamicDataGridColumnMetadata != null)
                                {
                                    // The display order copied here becomes the sort key used just
                                    // below.
                                    dynamicDataGridColumnMetadata.ColumnDisplayOrder = column.DisplayOrder;
                                    dynamicDataGridColumnMetadata.ColumnBindingPropertyName = column.BindingPropertyName;
                                    dynamicDataGridColumnMetadata.ColumnHeader = column.Name;
                                    columns.Add(dynamicDataGridColumnMetadata.ColumnDisplayOrder, dynamicDataGridColumnMetadata);
                                }
                            }

                            // The column set is rebuilt and replaces the old one each time this
                            // item's template is selected.
                            input.UIContext = (object)columns;
                        }

                        // Returned for every Grid-typed input, whether or not columns were built.
                        return DataGridTemplate;

                    case DTSFInputType.Array:
                        return ArrayTemplate;

                    default:
                        // All other input types share DefaultTemplate.
                        return DefaultTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
