/*
 * Builds a DataTable for a grid of parameter cells from header lists, on top of the display name,
 * order and control type kept by ParameterViewModel. One constructor takes row labels as strings
 * and prepends a "-" column to hold them; the other takes Group rows, writing each name into the
 * first of the given columns and its IsGroup flag into a column of that name. Both log their
 * arguments on entry only when FullDebug logging is enabled, then log their exit without that
 * check.
 */
using EvsaNia.Models;
using Common;
using Common.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;


namespace EvsaNia.ViewModels
{
    public class UCBP74ETableViewModel : ParameterViewModel
    {
        private ObservableCollection<string> columnHeaders;
        public ObservableCollection<string> ColumnHeaders
        {
            set
            {
                SetPropertyValue(ref columnHeaders, value, "ColumnHeaders");
            }
            get
            {
                return columnHeaders;
            }
        }
        private ObservableCollection<string> rowHeaders;
        public ObservableCollection<string> RowHeaders
        {
            set
            {
                SetPropertyValue(ref rowHeaders, value, "RowHeaders");
            }
            get
            {
                return rowHeaders;
            }
        }

        /// <summary>
        /// Get-only, so it is assigned once in a constructor; cells change through the DataTable
        /// itself, not by replacing it.
        /// </summary>
        public DataTable TableData
        {
            get;
        }
        public DataSet dataSet { get; set; }

        private string _className = "UCBP74ETableViewModel";
        public UCBP74ETableViewModel(string DisplayName, int DisplayOrder, UserControlType controlType, ObservableCollection<string> ColumnHeaders, ObservableCollection<string> RowHeaders)
        {
            string mName = "UCBP74ETableViewModel";
            // The argument list is built only when FullDebug is enabled, so nothing is allocated
            // for logging otherwise.
            if (global::Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FullDebug))
            {
                List<Argument> argList = new List<Argument>()
                {
                    new Argument(){Name="DisplayName", Value=DisplayName, Type="string"},
                    new Argument(){Name="DisplayOrder", Value=DisplayOrder, Type="int"},
                    new Argument(){Name="ColumnHeaders", Value=ColumnHeaders, Type="ObservableCollection<string>"},
                    new Argument(){Name="RowHeaders", Value=RowHeaders, Type="ObservableCollection<string>"},
                };
                global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName, argList), Applications.Core.LogLevel.FullDebug);
            }
            this.DisplayName = DisplayName;
            this.DisplayOrder = DisplayOrder;
            this.ControlType = controlType;
            this.ColumnHeaders = ColumnHeaders;
            this.RowHeaders = RowHeaders;
            TableData = new DataTable();
            DataColumn column = new DataColumn();
            column.ColumnName = "-";
            TableData.Columns.Add(column);
            // Both header lists must be non-null for these loops. Column names must be unique in a
            // DataTable, so a repeated header, or one named "-", makes Columns.Add throw.
            foreach (string header in ColumnHeaders)
            {
                TableData.Columns.Add(header);
            }
            foreach (string header in RowHeaders)
            {
                DataRow dr1 = TableData.NewRow();
                dr1[0] = header;
                TableData.Rows.Add(dr1);
            }

            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }
        public UCBP74ETableViewModel(string DisplayName, int DisplayOrder, UserControlType controlType, ObservableCollection<string> ColumnHeaders, ObservableCollection<Group> RowHeaders)
        {
            string mName = "UCBP74ETableViewModel";
            if (global::Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FullDebug))
            {
                List<Argument> argList = new List<Argument>()
                {
                    new Argument(){Name="DisplayName", Value=DisplayName, Type="string"},
                    new Argument(){Name="DisplayOrder", Value=DisplayOrder, Type="int"},
                    new Argument(){Name="ColumnHeaders", Value=ColumnHeaders, Type="ObservableCollection<string>"},
                    new Argument(){Name="RowHeaders", Value=RowHeaders, Type="ObservableCollection<Group>"},
                };
                global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName, argList), Applications.Core.LogLevel.FullDebug);
            }
            this.DisplayName = DisplayName;
            this.DisplayOrder = DisplayOrder;
            this.ControlType = controlType;
            this.ColumnHeaders = ColumnHeaders;
            // No "-" column here: row names go into column 0, which is the first entry of
            // ColumnHeaders, so ColumnHeaders must be non-empty.
            TableData = new DataTable();
            foreach (string header in ColumnHeaders)
            {
                TableData.Columns.Add(header);
            }
            foreach (Group row in RowHeaders)
            {
                DataRow dr1 = TableData.NewRow();
                dr1[0] = row.Name;
                // Assigning by name needs a column called "IsGroup" among ColumnHeaders; without
                // it the row indexer throws ArgumentException.
                dr1["IsGroup"] = row.IsGroup;
                TableData.Rows.Add(dr1);
            }
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }        
    }
}
