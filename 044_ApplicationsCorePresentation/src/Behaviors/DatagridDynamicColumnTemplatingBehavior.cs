/*
 * Attached property that rebuilds a DataGrid's columns from a SortedList of column metadata
 * whenever the property's value changes. The change callback acts only when the target is a
 * DataGrid and the new value is such a list; in any other case, null included, the existing
 * columns stay as they are. Columns are added in ascending key order, each bound to the metadata's
 * ColumnBindingPropertyName and headed by its ColumnHeader.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Applications.Core.Presentation.Behaviors
{
    public static class DatagridDynamicColumnTemplatingBehavior
    {
        /// <summary>
        /// The callback runs only when the value changes, so setting the same list instance again,
        /// or editing that list in place, does not rebuild the columns.
        /// </summary>
        public static readonly DependencyProperty DynamicColumnsMetadataProperty =
            DependencyProperty.RegisterAttached("DynamicColumnsMetadata", typeof(SortedList<int, DynamicDataGridColumnMetadata>), typeof(DatagridDynamicColumnTemplatingBehavior), new UIPropertyMetadata(null, (d, e) =>
            {
                if (d is DataGrid dgRelationships)
                {
                    if (e.NewValue is SortedList<int, DynamicDataGridColumnMetadata> dynamicColMetadata)
                    {
                        // Every existing column is removed, including ones declared in XAML, and
                        // auto-generation and the new-item row are turned off so that only the
                        // listed columns appear.
                        dgRelationships.Columns.Clear();
                        dgRelationships.CanUserAddRows = false;
                        dgRelationships.AutoGenerateColumns = false;
                        foreach (var metadata in dynamicColMetadata.Values)
                        {
                            DataGridColumn newColumn = null;
                            // The column type comes from the first rule that matches: template
                            // selectors, then a single DataTemplate, then bool content, then plain
                            // read-only text.
                            if (metadata.DefaultTemplateSelector != null || metadata.EditingTemplateSelector != null)
                            {
                                newColumn = new DataGridTemplateBindableColumn()
                                {
                                    CellTemplateSelector = metadata.DefaultTemplateSelector,
                                    CellEditingTemplateSelector = metadata.EditingTemplateSelector,
                                    Binding = new Binding(metadata.ColumnBindingPropertyName)
                                };
                            }
                            else if (metadata.DataTemplate != null)
                            {
                                // One template serves both display and editing, and IsEditable
                                // only sets IsReadOnly here; the selector branch above leaves
                                // IsReadOnly unset.
                                newColumn = new DataGridTemplateBindableColumn()
                                {
                                    CellTemplate = metadata.DataTemplate,
                                    CellEditingTemplate = metadata.DataTemplate,
                                    Binding = new Binding(metadata.ColumnBindingPropertyName),
                                    IsReadOnly = !metadata.IsEditable
                                };
                            }
                            else if (typeof(bool).Equals(metadata.ContentType))
                            {
                                // bool content gets a check box column; IsEditable is not
                                // consulted.
                                newColumn = new DataGridCheckBoxColumn()
                                {
                                    Binding = new Binding(metadata.ColumnBindingPropertyName)
                                };
                            }
                            else
                            {
                                // Any other content falls back to a read-only text column.
                                newColumn = new DataGridTextColumn()
                                {
                                    Binding = new Binding(metadata.ColumnBindingPropertyName),
                                    IsReadOnly = true
                                };
                            }
                            // The header is set after the branch so every column type gets it the
                            // same way.
                            newColumn.Header = metadata.ColumnHeader;
                            dgRelationships.Columns.Add(newColumn);
                        }
                    }
                }
            }
          ));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SortedList<int, DynamicDataGridColumnMetadata> GetDynamicColumnsMetadata(DataGrid datagrid)
        {
            return (SortedList<int, DynamicDataGridColumnMetadata>)datagrid.GetValue(DynamicColumnsMetadataProperty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetDynamicColumnsMetadata(DataGrid datagrid, SortedList<int, DynamicDataGridColumnMetadata> value)
        {
            datagrid.SetValue(DynamicColumnsMetadataProperty, value);
        }
    }
}
