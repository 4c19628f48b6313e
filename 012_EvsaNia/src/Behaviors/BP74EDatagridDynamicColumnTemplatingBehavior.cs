/*
 * Builds a DataGrid's columns from a sorted list of column metadata attached to the grid. Setting
 * the attached property runs OnDynamicColumnsMetadataChanged, which clears the grid's columns and
 * adds one column per metadata entry, in ascending key order, because SortedList enumerates its
 * values by key. Each entry becomes a template, check-box or text column, depending on which of
 * its fields are set. Columns are rebuilt only when a different list instance is assigned, so
 * editing the current list in place changes nothing on screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Applications.Core.DataModel;
using Applications.Core.Presentation.Behaviors;
using DynamicDataGridColumnMetadata = Applications.Core.Presentation.Behaviors.DynamicDataGridColumnMetadata;

namespace EvsaNia.Behaviors
{
    public static class BP74EDatagridDynamicColumnTemplatingBehavior
    {
        /// <summary>
        /// Attached property that holds the column metadata. Null is the default, and setting null
        /// leaves any columns the grid already has.
        /// </summary>
        public static readonly DependencyProperty DynamicColumnsMetadataProperty =
              DependencyProperty.RegisterAttached("DynamicColumnsMetadata", typeof(SortedList<int, DynamicDataGridColumnMetadata>), typeof(BP74EDatagridDynamicColumnTemplatingBehavior),
              new UIPropertyMetadata(null, OnDynamicColumnsMetadataChanged));

        public static SortedList<int, DynamicDataGridColumnMetadata> GetDynamicColumnsMetadata(DataGrid datagrid)
        {
            return (SortedList<int, DynamicDataGridColumnMetadata>)datagrid.GetValue(DynamicColumnsMetadataProperty);
        }

        public static void SetDynamicColumnsMetadata(DataGrid datagrid, SortedList<int, DynamicDataGridColumnMetadata> value)
        {
            datagrid.SetValue(DynamicColumnsMetadataProperty, value);
        }

        private static void OnDynamicColumnsMetadataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to anything other than a DataGrid is ignored.
            var dataGrid = d as DataGrid;
            if (dataGrid != null)
            {
                SortedList<int, DynamicDataGridColumnMetadata> columns = e.NewValue as SortedList<int, DynamicDataGridColumnMetadata>;
                if (columns != null)
                {
                    // Old columns are removed first and auto-generation is turned off, so the grid
                    // shows only the metadata's columns and offers no row for adding items.
                    dataGrid.Columns.Clear();
                    dataGrid.CanUserAddRows = false;
                    dataGrid.AutoGenerateColumns = false;

                    foreach (DynamicDataGridColumnMetadata item in columns.Values)
                    {
                        DataGridColumn dataGridColumn = null;

                        // Selectors take precedence over a DataTemplate, and a DataTemplate takes
                        // precedence over a Boolean content type; any other entry becomes a
                        // read-only text column. This branch leaves IsReadOnly at its default.
                        if (item.DefaultTemplateSelector != null || item.EditingTemplateSelector != null)
                        {
                            dataGridColumn = new DataGridTemplateBindableColumn()
                            {
                                CellTemplateSelector = item.DefaultTemplateSelector,
                                CellEditingTemplateSelector = item.EditingTemplateSelector,
                                Binding = new Binding(item.ColumnBindingPropertyName)
                            };
                        }
                        else if (item.DataTemplate != null)
                        {
                            // One template serves for both display and editing, and the read-only
                            // flag follows IsEditable.
                            dataGridColumn = new DataGridTemplateBindableColumn()
                            {
                                CellTemplate = item.DataTemplate,
                                CellEditingTemplate = item.DataTemplate,
                                Binding = new Binding(item.ColumnBindingPropertyName),
                                IsReadOnly = !item.IsEditable
                            };
                        }
                        else if (typeof(Boolean).Equals(item.ContentType))
                        {
                            dataGridColumn = new DataGridCheckBoxColumn()
                            {
                                Binding = new Binding(item.ColumnBindingPropertyName)
                            };
                        }
                        else
                        {
                            var dataGridTextColumn = new DataGridTextColumn();

                            // Shows a value and its unit in one cell. For the path
                            // Row.DisplayValue, the second binding is Row.DisplayUnit, so the
                            // values 12.5 and V render as "12.5 V". Replace changes every
                            // occurrence of DisplayValue in the path. ColumnBindingPropertyName
                            // must not be null here, since Contains is called on it.
                            if (item.ColumnBindingPropertyName.Contains("DisplayValue"))
                            {
                                var multiBinding = new MultiBinding();
                                multiBinding.StringFormat = "{0} {1}";
                                multiBinding.Bindings.Add(new Binding(item.ColumnBindingPropertyName));
                                multiBinding.Bindings.Add(new Binding(item.ColumnBindingPropertyName.Replace("DisplayValue", "DisplayUnit")));

                                dataGridTextColumn.Binding = multiBinding;
                            }
                            else
                            {
                                dataGridTextColumn.Binding = new Binding(item.ColumnBindingPropertyName);
                            }

                            dataGridTextColumn.IsReadOnly = true;

                            dataGridColumn = dataGridTextColumn;
                        }

                        dataGridColumn.Header = item.ColumnHeader;
                        dataGrid.Columns.Add(dataGridColumn);
                    }
                }
            }
        }
    }
}
