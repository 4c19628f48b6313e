/*
 * Flattens a features-and-parameters tree into a four-column DataTable of strings for export.
 * ConvertTreeListViewToDataTable writes one row per visible top-level element. For the
 * features-and-parameters tab report it also descends into expandable elements through
 * AddChildElementsToDataTableFnp, so rows come out depth first with each parent directly before
 * its children. Both methods fill a row the same way: display name, ECMValue, unit, and the
 * ECMValue entry from CachedPropertyValues.
 */
using EvsaNia.ViewModels;
using EltaNia.Models.Feature;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Like the grid formatter, it keeps only a class name for log messages, so one instance can
    /// convert any number of trees.
    /// </summary>
    public class FnPTreeReportDataFormatter
    {
        private string _className = "FnPTreeReportDataFormatter"; // Added to encapsulate the current class name

        /// <summary>
        /// Converts a Feature And Parameter to a DataTable.
        /// </summary>
        /// <param name="FeaturesAndParameters"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public DataTable ConvertTreeListViewToDataTable(IFnPTree FeaturesAndParameters, string fileName)
        {
            string methodName = "ConvertTreeListViewToDataTable";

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
            // The four columns are fixed and named from resources. Their order defines the indices
            // 0 to 3 used by the switch below, and each resource must exist because ToString is
            // called on it directly.
            DataTable dataTable = new DataTable();

            // Add columns to the DataTable
            dataTable.Columns.Add(Application.Current.Resources["FEATURESANDPARAMETERS"].ToString());
            dataTable.Columns.Add(Application.Current.Resources["SCMVALUE"].ToString());
            dataTable.Columns.Add(Application.Current.Resources["UNITS"].ToString());
            dataTable.Columns.Add(Application.Current.Resources["ORIGINALVALUE"].ToString());

            // Enumerating the tree gives the elements the export starts from. A hidden element is
            // skipped together with all of its children, and an element that is not an FnPElement
            // adds no row.
            foreach (IFnPElement IFnPElement in FeaturesAndParameters)
            {
                if (IFnPElement.IsVisible)
                {
                    FnPElement element = IFnPElement as FnPElement;
                    string cellValue = string.Empty;
                    if (element != null)
                    {
                        DataRow dataRow = dataTable.NewRow();
                        int columnIndex = 0;
                        foreach (var column in dataTable.Columns)
                        {
                            // Only four columns exist, so the cases 0 to 3 cover every column of
                            // the row.
                            switch (columnIndex)
                            {
                                case 0:
                                    // Feature names are wrapped in literal <b> and </b> tags;
                                    // parameter names are written as they are.
                                    cellValue = element.IsFeature == true ? "<b>" + element.Parameter.DisplayName + "</b>" : element.Parameter.DisplayName;
                                    break;
                                case 1:
                                    string? unknownValue = Application.Current.Resources["UNDEFINED"]?.ToString();
                                    // A blank value, or one equal to the UNDEFINED resource
                                    // ignoring case, is written as an empty cell. For example,
                                    // with UNDEFINED set to Undefined, an ECMValue of UNDEFINED
                                    // exports as empty.
                                    cellValue = string.IsNullOrWhiteSpace(element.ECMValue) || (unknownValue != null && element.ECMValue.Equals(unknownValue, System.StringComparison.OrdinalIgnoreCase)) ? "" : element.ECMValue ?? string.Empty;
                                    break;
                                case 2:
                                    cellValue = element.Parameter.DisplayUnit;
                                    break;
                                case 3:
                                    // A null or non-string cached entry becomes an empty cell.
                                    cellValue = element.CachedPropertyValues["ECMValue"] as string ?? string.Empty;
                                    break;
                                default:
                                    cellValue = "N/A";
                                    break;
                            }
                            dataRow[columnIndex] = cellValue;
                            columnIndex++;
                        }

                        // The parent row is added before its children are processed, which keeps
                        // the table in tree order.
                        dataTable.Rows.Add(dataRow);

                        // Child rows are added only for the features-and-parameters tab report and
                        // only when the top-level element CanExpand. Deeper levels check
                        // ChildElements but not CanExpand.
                        if (fileName.Equals(Application.Current.Resources["TAB-FEATURESANDPARAMETERS"].ToString()))
                        {
                            if (element is FnPElement fnpElement && fnpElement.ChildElements != null && fnpElement.CanExpand)
                            {
                                AddChildElementsToDataTableFnp(dataTable, fnpElement.ChildElements, FeaturesAndParameters);
                            }
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName), LogLevel.Info);

            return dataTable;
        }

        /// <summary>
        /// Recursively adds child elements to the DataTable, ensuring it adheres to the FnPTreeColumnNames.
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="childElements"></param>
        /// <param name="FeaturesAndParameters"></param>
        private void AddChildElementsToDataTableFnp(DataTable dataTable, List<IFnPElement> childElements, IFnPTree FeaturesAndParameters)
        {
            // For each visible child, adds its row and then, right after it, the rows of its own
            // children, giving depth-first output. A hidden child drops its whole subtree, and
            // recursion depth follows the depth of the tree.
            foreach (IFnPElement childElement in childElements)
            {
                if (childElement.IsVisible)
                {
                    // Cast IFnPElement to FnPElement to access specific properties and methods
                    FnPElement element = childElement as FnPElement;
                    DataRow dataRow = dataTable.NewRow();
                    string cellValue = string.Empty;
                    int columnIndex = 0;

                    foreach (var column in dataTable.Columns)
                    {
                        switch (columnIndex)
                        {
                            case 0:
                                cellValue = element.IsFeature == true ? "<b>" + element.Parameter.DisplayName + "</b>" : element.Parameter.DisplayName;
                                break;
                            case 1:
                                string? unknownValue = Application.Current.Resources["UNDEFINED"]?.ToString();
                                cellValue = string.IsNullOrWhiteSpace(element.ECMValue) || (unknownValue != null && element.ECMValue.Equals(unknownValue, System.StringComparison.OrdinalIgnoreCase)) ? "" : element.ECMValue ?? string.Empty;
                                break;
                            case 2:
                                cellValue = element.Parameter.DisplayUnit ?? string.Empty;
                                break;
                            case 3:
                                // The null-conditional lookup turns a null CachedPropertyValues
                                // into an empty cell.
                                cellValue = element.CachedPropertyValues?["ECMValue"] as string ?? string.Empty;
                                break;
                            default:
                                cellValue = "N/A";
                                break;
                        }
                        dataRow[columnIndex] = cellValue;
                        columnIndex++;
                    }

                    dataTable.Rows.Add(dataRow);

                    // Recursively handle any child elements of the current child
                    if (element.ChildElements != null)
                    {
                        // The same table is passed down, so descendants append their rows after
                        // the current child's row and before its next sibling.
                        AddChildElementsToDataTableFnp(dataTable, element.ChildElements, FeaturesAndParameters);
                    }
                }
            }
        }

    }
}
