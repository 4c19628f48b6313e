using System.Collections.Generic;
using BaseServices.Models;
using Common;
using Common.Models;
using Xunit;

namespace BaseServices.Tests
{
    /// <summary>A batch write (the FnP adjustments sent together) through the data service over its comm service.</summary>
    public class JoinedJobsTests
    {
        private sealed class BatchEcuComm : DataTests.SimulatedEcuComm
        {
            public override List<string> Write(Dictionary<string, ParameterValue> values)
            {
                foreach (var pair in values) Values[pair.Key] = pair.Value.Value;
                return new List<string>();
            }
        }

        [Fact]
        public void BatchWriteThatSucceedsReachesTheEcuAndTheShownValue()
        {
            var comm = new BatchEcuComm();
            comm.Values["Speed"] = 42;
            var data = new DataTests.EcuDataService(comm);
            IParameter speed = data.Read("Speed", ReadWriteFlags.None);

            Assert.Empty(data.Write(new Dictionary<string, object> { ["Speed"] = new ParameterValue { Id = "Speed", Type = ValueDataType.UINT16, Value = 60 } }, ReadWriteFlags.None));

            Assert.Equal("60", comm.Values["Speed"].ToString());
            Assert.Equal("60", speed.DisplayValue);
        }
    }
}
