using System.Collections;
using System.ComponentModel;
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
    }
}
