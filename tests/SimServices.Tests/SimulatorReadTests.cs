using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using SimServices.Services.Comms;
using Xunit;

namespace SimServices.Tests
{
    public class SimulatorReadTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "simaudit" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        // MSCMDataService.ReadFFData asks the snapshot records one by one (1, then 2); the shipped demo file holds record 1 only.
        [Fact]
        public void FreezeFrameAnswersTheRecordNumberAsked()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml"), Path.Combine(_dir, "Template_SimFile_ZENVAZA_Simulator.xml"));
            var sim = new UDSSimCommService(_dir, new List<ICommsConfiguration>());
            Assert.True(sim.OpenConnection(new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.Simulator }).Result.IsSuccess);
            DTCValue dtc = sim.ReadDTCs(0xFF).Single();
            Assert.Equal("140", sim.ReadFreezeFrameData(dtc, 1)[1].Single().Value);
            Assert.Empty(sim.ReadFreezeFrameData(dtc, 2));
        }

        // A subsystem's sim service is kept by the factory and opened again on each connect of its parent: the faults are reloaded, not added twice.
        [Fact]
        public void ReconnectServesTheFaultsOfItsFileOnce()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml"), Path.Combine(_dir, "Template_SimFile_ZENVAZA_Simulator.xml"));
            var sim = new UDSSimCommService(_dir, new List<ICommsConfiguration>());
            var controller = new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.Simulator };
            Assert.True(sim.OpenConnection(controller).Result.IsSuccess);
            sim.CloseConnection();
            Assert.True(sim.OpenConnection(controller).Result.IsSuccess);
            Assert.Equal(0x1A2BL, sim.ReadDTCs(0xFF).Single().Code);
        }

        // DataService.Read(list) (dataplate, FnP) reads a sim file's byte array (hex text) as bytes, as a single read gives it; an id the file lacks is left out.
        [Fact]
        public void ListReadGivesAByteArrayAsBytes()
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "img")).FullName, "SimFile.xml");
            File.WriteAllText(file, "<Image><Parameters><P ID=\"PART_NO\" T=\"ByteArray\" V=\"0A-FF\" /></Parameters></Image>");
            var sim = new UDSSimCommService(_dir, new List<ICommsConfiguration>());
            sim.OverrideSimulatorFile(file);
            Assert.True(sim.OpenConnection(new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.Simulated }).Result.IsSuccess);
            Assert.Equal(new byte[] { 0x0A, 0xFF }, sim.Read(new List<string> { "PART_NO", "NO_SUCH" }).Single().Value);
        }
    }
}
