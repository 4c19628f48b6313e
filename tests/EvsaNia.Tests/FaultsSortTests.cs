using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using EltaNia.Models.Feature;
using EvsaNia.Behaviors;
using Xunit;

namespace EvsaNia.Tests
{
    public class FaultsSortTests
    {
        // The faults grid's column sort (FaultsDashBoardViewModel.ApplySort sets this comparer on FaultDataView):
        // a fault with no SPN stays below the others when the column is sorted descending too.
        [Fact]
        public void FaultsWithoutSpnStayLastWhenSortedDescending()
        {
            var faults = new ArrayList { new DTCElement { SPN = "3" }, new DTCElement(), new DTCElement { SPN = "10" } };

            faults.Sort(new StringComparing(nameof(DTCElement.SPN), ListSortDirection.Descending));

            Assert.Equal(new[] { "10", "3", null }, faults.Cast<DTCElement>().Select(f => f.SPN));
        }

        // A data row whose cell holds a database null sorts last too, not among the texts.
        [Fact]
        public void RowsWithADatabaseNullStayLast()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Rows.Add("b");
            table.Rows.Add(DBNull.Value);
            table.Rows.Add("a");
            var rows = new ArrayList(table.DefaultView.Cast<DataRowView>().ToList());

            rows.Sort(new StringComparing("Name", ListSortDirection.Ascending));

            Assert.Equal(new object[] { "a", "b", DBNull.Value }, rows.Cast<DataRowView>().Select(r => r["Name"]));
        }
    }
}
