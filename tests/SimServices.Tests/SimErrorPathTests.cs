using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommServices.Services;
using CommServices.Services.Comms;
using Common.Models;
using SimServices.Services.Comms;
using Xunit;

namespace SimServices.Tests
{
    /// <summary>Demo mode and saved images (Simulated: a plain sim file) where the file or the request falls short.</summary>
    public class SimErrorPathTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "simerr" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        private UDSSimCommService Sim(string xml)
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "img")).FullName, "SimFile.xml");
            File.WriteAllText(file, xml);
            var sim = new UDSSimCommService(_dir, new List<ICommsConfiguration>());
            sim.OverrideSimulatorFile(file);
            return sim;
        }

        private static Controller Zenvaza() => new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.Simulated };

        // A damaged sim file and a cancelled connect each end the open with their own code, not connected.
        [Theory]
        [InlineData("<Image><Parameters>", false, CommsErrorCode.MetadataForControllerNotFound)]
        [InlineData("<Image />", true, CommsErrorCode.ControllerOperationCancelled)]
        public void OpenThatCannotCompleteFails(string xml, bool cancelled, CommsErrorCode expected)
        {
            var sim = Sim(xml);
            Assert.Equal(expected, sim.OpenConnection(Zenvaza(), true, new CancellationToken(cancelled)).Result.ErrorCode);
            Assert.False(sim.IsConnected);
        }

        // The faults screen reads a fault's snapshot and count: a fault the file gives without either has none, count 0.
        [Fact]
        public void FaultWithoutSnapshotOrExtendedDataHasNone()
        {
            var sim = Sim("<Image><Parameters /><DTCs><DTC CODE=\"0A0B\" STATUS=\"8\" SPN=\"1\" FMI=\"2\" /></DTCs></Image>");
            Assert.True(sim.OpenConnection(Zenvaza()).Result.IsSuccess);
            DTCValue dtc = Assert.Single(sim.ReadDTCs(0xFF));
            Assert.Equal((0, 0L), (sim.ReadFreezeFrameData(dtc).Count, sim.ReadDTCCount(dtc)));
        }
    }
}
