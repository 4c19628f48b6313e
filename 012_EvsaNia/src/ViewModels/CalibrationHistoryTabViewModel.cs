/*
 * Defines the shared base for the calibration history tabs. Each tab keeps the SCM code passed to
 * its constructor, a Header, and a DataTable that the view displays. Subclasses load their data in
 * LoadAsync and turn a dynamically typed result into that table through BuildDataTable.
 * BuildDataTable falls back to a single error row when the result has no rows.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Tabs held by CalibrationHistoryDialogViewModel derive from this class.
    /// </summary>
    public abstract class CalibrationHistoryTabViewModel : SystemFeatureViewModel
    {
        private string _className = "CalibrationHistoryTabViewModel";
        /// <summary>
        /// Set once in the constructor and read by subclasses when they load history.
        /// </summary>
        protected readonly string _scmCode;
        private string _header;
        public string Header
        {
            get => _header;
            set => SetPropertyValue(ref _header, value);
        }
        private DataTable _data;
        /// <summary>
        /// Raises change notification through SetPropertyValue, so assigning a new table refreshes
        /// the bound view.
        /// </summary>
        public DataTable Data
        {
            get => _data;
            set => SetPropertyValue(ref _data, value);
        }

        protected CalibrationHistoryTabViewModel(string scmCode)
        {
            const string methodName = "CalibrationHistoryTabViewModel";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_VERBOSE))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_VERBOSE,
                        "Entered ", _className, methodName,
                        new System.Collections.Generic.List<Argument>
                        {
                            new Argument { Name = "scmCode", Value = scmCode, Type = "string" }
                        }));
            }

            _scmCode = scmCode;

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// Each concrete tab supplies its own loading logic.
        /// </summary>
        public abstract Task LoadAsync();

        /// <summary>
        /// Expects the result to expose TableHeaders, plus TableRows whose items each have
        /// TableRowCells. Members are resolved at run time because the parameter is dynamic.
        /// </summary>
        protected DataTable BuildDataTable(dynamic result)
        {
            const string methodName = "CalibrationHistoryTabViewModel";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_VERBOSE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_VERBOSE,
                    "Entered ", _className, methodName,
                    new System.Collections.Generic.List<Argument>
                    {
                       new Argument{Name="result", Value=result, Type="result"}
                    }));
            }

            DataTable dataTable = new DataTable();

            // Headers become columns only when at least one row exists, so a result with headers
            // but zero rows also gets the error table.
            if (result?.TableRows?.Count > 0)
            {
                foreach (var header in result.TableHeaders)
                {
                    // DataColumnCollection.Add throws if two headers have the same name.
                    dataTable.Columns.Add(header);
                }

                foreach (var row in result.TableRows)
                {
                    var dataRow = dataTable.NewRow();
                    // Cells are placed by position. With 3 headers, a 2-cell row leaves the third
                    // column DBNull, and a 4-cell row throws because column index 3 does not
                    // exist.
                    for (int i = 0; i < row.TableRowCells.Count; i++)
                    {
                        dataRow[i] = row.TableRowCells[i];
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }
            else
            {
                // Fallback table: one column named by the ERROR resource and one row holding the
                // CAL_HISTORY_LOCAL_ERROR text.
                dataTable.Columns.Add(Application.Current.Resources["ERROR"] as string);
                dataTable.Rows.Add(Application.Current.Resources["CAL_HISTORY_LOCAL_ERROR"] as string);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Exiting ", _className, methodName, null,
                    new ReturnValue
                    {
                        Type = "DataTable",
                        Value = dataTable
                    }));

            return dataTable;
        }
    }
}
