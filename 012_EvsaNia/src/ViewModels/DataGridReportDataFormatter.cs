/*
 * Turns the rows shown in a WPF DataGrid into a DataTable of strings for report export.
 * ConvertToDataTable creates one DataTable column for each visible text or template column. It
 * then walks the grid items and fills each row by reading the item's properties through the
 * column's binding path with reflection. Template columns go through GetCellValue, which loads the
 * cell template and evaluates the first resolvable TextBlock binding path against the item, and
 * GetNestedPropertyValue resolves dotted paths for both routes. The fileName argument is compared
 * with resource strings to turn on report-specific rules for the faults, system information and
 * audit trail exports.
 */
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Its only field is the class name used in log messages, so one instance can convert any
    /// number of grids.
    /// </summary>
    public class DataGridReportDataFormatter
    {
        private string _className = "DataGridReportDataFormatter"; // Added to encapsulate the current class name

        /// <summary>
        /// Converts a DataGrid to a DataTable.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public DataTable ConvertToDataTable(DataGrid grid, string fileName)
        {
            string methodName = "ConvertToDataTable";

            // The entry message and its argument list are built only when Info messages are
            // enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                   new Argument { Name = "fileName", Value = fileName, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName, arguments), LogLevel.Info);
            }

            // Columns are added without a type, which a DataTable creates as string columns, so
            // every cell holds text.
            DataTable dataTable = new DataTable();

            // Add columns to the DataTable
            foreach (var column in grid.Columns)
            {
                // Step 1: Only add columns that are visible
                if (column.Visibility == Visibility.Visible)
                {
                    // Only text and template columns get a DataTable column; other visible column
                    // types get none here and are skipped in the row loop as well.
                    if (column is DataGridTextColumn textColumn)
                    {
                        // A null header makes the DataTable generate a default name such as
                        // Column1, and two visible columns with the same header text make Add
                        // throw a DuplicateNameException.
                        dataTable.Columns.Add(textColumn.Header?.ToString());
                    }
                    else if (column is DataGridTemplateColumn templateColumn)
                    {
                        dataTable.Columns.Add(templateColumn.Header?.ToString());
                    }
                }
            }

            // Populate rows
            for (int i = 0; i < grid.Items.Count; i++)
            {
                var item = grid.Items[i];
                // A null entry in Items produces no row at all.
                if (item != null)
                {
                    DataRow dataRow = dataTable.NewRow();
                    // columnIndex counts only the grid columns that pass the same visibility and
                    // type filter used when the DataTable columns were created, so the nth
                    // matching grid column writes into the nth DataTable column; changing one
                    // filter without the other misaligns cells or fails on an index outside the
                    // table.
                    int columnIndex = 0;
                    foreach (var column in grid.Columns)
                    {
                        // Step 1: Only add cell data for visible columns
                        if (column.Visibility == Visibility.Visible && (column is DataGridTextColumn || column is DataGridTemplateColumn))
                        {
                            string cellValue = string.Empty;
                            // DataGridTextColumn derives from DataGridBoundColumn, so text columns
                            // take this branch and template columns fall to the next one.
                            if (column is DataGridBoundColumn boundColumn)
                            {
                                // Only a plain Binding with a path yields a value; a different
                                // BindingBase, or a binding without a path, leaves the cell as an
                                // empty string.
                                string path = (boundColumn.Binding as Binding)?.Path?.Path;
                                if (!string.IsNullOrEmpty(path))
                                {
                                    // GetProperty takes a single property name, so a dotted path
                                    // such as ReadStatus.Status finds nothing here and is resolved
                                    // segment by segment in the else branch.
                                    PropertyInfo propertyInfo = item.GetType().GetProperty(path);
                                    if (propertyInfo != null)
                                    {
                                        cellValue = propertyInfo.GetValue(item)?.ToString() ?? string.Empty;
                                        // For the faults report a blank value becomes the
                                        // NOT_AVAILABLE_EN resource text, but only for values read
                                        // through a direct property; blank values reached through
                                        // a nested path stay empty.
                                        if (string.IsNullOrEmpty(cellValue) && fileName.Equals(Application.Current.Resources["FAULTSREPORT"].ToString()))
                                        {
                                            cellValue = Application.Current.Resources["NOT_AVAILABLE_EN"].ToString();
                                        }
                                    }
                                    else
                                    {
                                        cellValue = GetNestedPropertyValue(item, path)?.ToString() ?? string.Empty;
                                    }
                                }
                            }
                            else if (column is DataGridTemplateColumn)
                            {
                                string columnHeader = column.Header?.ToString();
                                string valueColumnTitle = Application.Current.Resources["VALUECOLUMNTITLE"]?.ToString();
                                // readStatus is null when the item's ReadStatus is null and an
                                // empty string when the item has no such property; neither matches
                                // ReadFailed.
                                string readStatus = GetNestedPropertyValue(item, "ReadStatus.Status");

                                // For the system information report, a row whose read failed shows
                                // the ERROR_READING_PARAMETER text in the column whose header
                                // equals VALUECOLUMNTITLE, instead of whatever the template would
                                // display. The literal English text is used when that resource is
                                // missing.
                                if (string.Equals(columnHeader, valueColumnTitle, StringComparison.Ordinal) &&
                                string.Equals(readStatus, "ReadFailed", StringComparison.OrdinalIgnoreCase) &&
                                fileName.Equals(Application.Current.Resources["SYSTEM_INFORMATION"].ToString()))
                                {
                                    cellValue = Application.Current.Resources["ERROR_READING_PARAMETER"]?.ToString() ?? "Error reading parameter";
                                }
                                else
                                {
                                    cellValue = GetCellValue(column, item);
                                }
                            }
                            else
                            {
                                // Bound and template columns are handled above; any other column
                                // type reaching here would be written as "N/A".
                                cellValue = "N/A";
                            }
                            dataRow[columnIndex] = cellValue;
                            columnIndex++;
                        }
                    }
                    // The item's own row is added before its audit trail codes, so the code rows
                    // follow it directly in the table.
                    dataTable.Rows.Add(dataRow);

                    // Audit trail codes are expanded into extra rows only when fileName equals the
                    // AUDITTRAILEPORT resource; every other report gets one row per item.
                    if (fileName.Equals(Application.Current.Resources["AUDITTRAILEPORT"].ToString()))
                    {
                        // An item that is not AuditTrailData, or has no Data or no code list, adds
                        // no extra rows.
                        AuditTrailData auditTrailData = item as AuditTrailData;
                        if (auditTrailData?.Data?.AuditTrailCodes != null)
                        {
                            foreach (AuditTrailCode auditTrailCode in auditTrailData.Data.AuditTrailCodes)
                            {
                                DataRow auditTrailDataRow = dataTable.NewRow();
                                // Each code row fills only the columns whose name equals the code
                                // or description header resource and writes an empty string to
                                // every other column. If neither header is among the visible
                                // columns, the code row is entirely empty.
                                for (int j = 0; j < dataTable.Columns.Count; j++)
                                {
                                    if (dataTable.Columns[j].ColumnName == Application.Current.Resources["AUDITTRAILHEADER-CODE"].ToString())
                                    {
                                        auditTrailDataRow[j] = auditTrailCode.Code;
                                    }
                                    else if (dataTable.Columns[j].ColumnName == Application.Current.Resources["AUDITTRAILHEADER-DESCRIPTION"].ToString())
                                    {
                                        auditTrailDataRow[j] = auditTrailCode.Description.Text;
                                    }
                                    else
                                    {
                                        auditTrailDataRow[j] = string.Empty;
                                    }
                                }
                                dataTable.Rows.Add(auditTrailDataRow);
                            }
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName), LogLevel.Info);
            // With no visible text or template column the table has no columns, and with an empty
            // Items collection it has no rows.
            return dataTable;
        }

        /// <summary>
        /// Walks a dotted property path from item, one public property per segment. A segment that
        /// names no property returns an empty string, while a null value along the way stops the
        /// walk and returns null. Example: with path ReadStatus.Status, an item whose ReadStatus is
        /// null gives null, and an item without a ReadStatus property gives an empty string.
        /// </summary>
        private string GetNestedPropertyValue(object item, string path)
        {
            // Indexers or other binding path syntax stay inside a segment and never match a
            // property name, so they end in the empty-string case.
            string[] parts = path.Split('.');
            object obj = item;
            foreach (var part in parts)
            {
                PropertyInfo prop = obj.GetType().GetProperty(part);
                if (prop != null)
                {
                    obj = prop.GetValue(obj, null);
                    if (obj == null)
                    {
                        break;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            return obj?.ToString();
        }

        /// <summary>
        /// Gets the text a cell would show without needing the cell itself. Bound columns read one
        /// direct property and return null when it is absent or null. Template columns load the
        /// cell template and use the first TextBlock whose Text binding path resolves to a non-null
        /// value. Every other case falls back to an empty string.
        /// </summary>
        private string GetCellValue(DataGridColumn column, object item)
        {
            if (column is DataGridBoundColumn boundColumn)
            {
                var binding = boundColumn.Binding as Binding;
                if (binding != null)
                {
                    var path = binding.Path.Path;
                    var propertyInfo = item.GetType().GetProperty(path);
                    return propertyInfo?.GetValue(item)?.ToString();
                }
            }
            else if (column is DataGridTemplateColumn templateColumn)
            {
                // LoadContent builds a new element tree from the template that is not part of the
                // grid; only its binding paths are read, and they are evaluated against item by
                // reflection.
                var frameworkElement = templateColumn.CellTemplate.LoadContent() as FrameworkElement;
                if (frameworkElement != null)
                {
                    // Loop through all TextBlocks or specific element types you're interested in
                    foreach (var textBlock in (frameworkElement is TextBlock rootTextBlock ? (IEnumerable<TextBlock>)new[] { rootTextBlock } : FindVisualChildren<TextBlock>(frameworkElement)))
                    {
                        var binding = BindingOperations.GetBinding(textBlock, TextBlock.TextProperty);
                        if (binding != null)
                        {
                            var path = binding.Path?.Path;
                            if (!string.IsNullOrEmpty(path))
                            {
                                // A path that names a missing property returns an empty string,
                                // which is not null, so the search ends here with an empty result
                                // and later TextBlocks are not tried.
                                var pathValue = GetNestedPropertyValue(item, path);
                                if (pathValue != null)
                                {
                                    return pathValue.ToString();
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        // Utility method to find visual children of a certain type
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // Yields matching descendants depth first in child index order, each child before its
            // own descendants; the parent itself is never yielded.
            if (parent == null) yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // The search still continues below a match, so nested TextBlocks are yielded as
                // well.
                if (child is T typedChild)
                {
                    yield return typedChild;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Returns the first direct child TextBlock of a Grid root whose Grid.Column attached value
        /// equals column. It returns null when the root is not a Grid or no child matches, and
        /// nested elements are not searched.
        /// </summary>
        private TextBlock FindTextBlockInColumn(FrameworkElement cellTemplate, int column)
        {
            var grid = cellTemplate as Grid;
            if (grid != null)
            {
                foreach (var child in grid.Children)
                {
                    if (child is TextBlock textBlock && Grid.GetColumn(textBlock) == column)
                    {
                        return textBlock;
                    }
                }
            }
            return null;
        }

        private IEnumerable<DependencyProperty> GetDependencyProperties(FrameworkElement element)
        {
            // PropertyFilterOptions.All includes properties in every state, whether set or unset,
            // valid or invalid; descriptors that FromProperty cannot map to a dependency property
            // are skipped.
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(element, new Attribute[] { new PropertyFilterAttribute(PropertyFilterOptions.All) }))
            {
                DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(propertyDescriptor);
                if (dependencyPropertyDescriptor != null)
                {
                    yield return dependencyPropertyDescriptor.DependencyProperty;
                }
            }
        }
    }
}
