using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Models;
using Xunit;

namespace CommServices.Tests
{
    /// <summary>The base UDS fault jobs on a live link through the adapter stand-in.</summary>
    [Collection("adapter")]
    public class JoinedJobsTests
    {
        private sealed class FaultEcu : UDSCommService
        {
            public FaultEcu() : base(Bench.Dir, Bench.Connection()) { }
            protected override string GetPublicKey() => "";
            protected override byte[] CalculateKey(int accessLevel, string publicKey, byte[] seed) => seed;
            protected override ParameterProperties ReadProperties(string id) => new ParameterProperties { Id = id, DID = id, DataType = ValueDataType.UNSIGNED, BitLength = 16, ScalarMultiplier = 1, ByteOrder = ByteOrder.MSB };
        }

        [Fact]
        public async Task FaultsAreClearedAndAFaultsFreezeFramesReadPerRecord()
        {
            var ecu = new Bench.UdsEcu();
            // Two snapshot records of DTC 0x123456: record 1 holds DID F101 = 300, record 2 holds DID F101 = 5.
            Bench.Wire.Ecu = (id, r) => r[0] == 0x14 ? new byte[] { 0x54 }
                : r[0] == 0x19 && r[1] == 0x04 ? new byte[] { 0x59, 0x04, 0x12, 0x34, 0x56, 0x09, 0x01, 0x01, 0xF1, 0x01, 0x01, 0x2C, 0x02, 0x01, 0xF1, 0x01, 0x00, 0x05 }
                : ecu.Answer(id, r);
            Bench.Adapter();
            var service = new FaultEcu();
            Assert.True((await service.OpenConnection(Bench.Controller())).IsSuccess);

            Assert.True(service.ClearDTCs());
            var frames = service.ReadFreezeFrameData(new DTCValue { Code = 0x123456 });
            service.CloseConnection();

            Assert.Equal(new[] { 300.0, 5.0 }, new[] { 1, 2 }.Select(record => Convert.ToDouble(frames[record].Single().Value)));
        }
    }
}
