using BraviMex.Models;
using Xunit;

namespace BraviMex.Tests
{
    public class BP74ESerialNumberDialogTests
    {
        /// <summary>The serial-number dialog's rows: the value a row is given is validated (not the one it held before), and the empty starting value is valid, so untouched rows do not block ChangeSerialNumberCommand.</summary>
        [Fact]
        public void SerialNumberRowValidatesTheProposedValueItIsGiven()
        {
            var row = new BP74ESerialNumberUpdateRow(null);
            Assert.False(row.HasError);
            row.ProposedSerialNumber = "A";
            Assert.False(row.HasError);
            row.ProposedSerialNumber = "A 1";
            Assert.True(row.HasError);
        }
    }
}
