using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using SimServices.Services.Comms;
using Xunit;

namespace SimServices.Tests
{
    public class SimServicesTests : IDisposable
    {
        // The shipped packed sim file in a fresh working directory, as demo mode reads it.
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sim" + Guid.NewGuid().ToString("N"))).FullName;

        public SimServicesTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml"), Path.Combine(_dir, "Template_SimFile_ZENVAZA_Simulator.xml"));
        }

        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        private static Controller Zenvaza() => new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.Simulator, ResponseCANID = 0x18DAF100 };

        [Fact]
        public void UdsSimulatorServesParametersAndFaultsOfItsSimFile()
        {
            var sim = new UDSSimCommService(_dir, new List<ICommsConfiguration>());
            Assert.True(sim.OpenConnection(Zenvaza()).Result.IsSuccess);
            Assert.True(sim.IsConnected);

            Assert.Equal("SN-0001", sim.Read("ECMSN").Value);
            Assert.Equal(ValueDataType.STRING, sim.Read("ECMSN").Type);
            Assert.Equal("1.2.3", sim.Read("F189").Value);   // a parameter with a DID is served under it
            Assert.Null(sim.Write("MAX_SPEED", new ParameterValue((byte[])null) { Id = "MAX_SPEED", Value = "80" }));
            Assert.Equal("80", sim.Read("MAX_SPEED").Value);
            Assert.Equal(new[] { "NO_SUCH" }, sim.Write(new Dictionary<string, ParameterValue> { { "NO_SUCH", null } }));

            DTCValue dtc = sim.ReadDTCs(0xFF).Single();
            Assert.Equal((0x1A2BL, 110u, (byte)0), (dtc.Code, dtc.SPN, dtc.FMI));
            Assert.Equal(new[] { dtc }, sim.ReadDTCsFunctional(0xFF)[0x18DAF100]);
            Assert.Equal("140", sim.ReadFreezeFrameData(dtc)[1].Single().Value);
            DTCExtendedDataRecord record = sim.ReadDTCExtendedDataRecordByDTCNumber(dtc);
            Assert.Equal((LampColor.Amber, 1L, 3L), (record.LampColor, record.LampStatus, record.DTCCount));
            Assert.Equal(3, sim.ReadDTCCount(dtc));
            Assert.True(sim.ClearDTCs());
            Assert.Empty(sim.ReadDTCs(0xFF));   // the cleared fault is not read again

            sim.CloseConnection();
            Assert.False(sim.IsConnected);
            Assert.Null(sim.Read("ECMSN"));
        }

        // A J2534 controller reads its plain template from the working directory: the directory and the template stay for the next open.
        [Fact]
        public void J2534TemplateOpensAgainAndLeavesTheWorkingDirectory()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_J2534.xml"), Path.Combine(_dir, "Template_SimFile_ZENVAZA_J2534.xml"));
            var sim = new UDSSimCommService(_dir, new List<ICommsConfiguration>());
            var controller = Zenvaza();
            controller.CommType = CommType.J2534;
            Assert.True(sim.OpenConnection(controller).Result.IsSuccess);
            sim.CloseConnection();
            Assert.True(sim.OpenConnection(controller).Result.IsSuccess);
            Assert.True(File.Exists(Path.Combine(_dir, "Template_SimFile_ZENVAZA_Simulator.xml")));
        }

        [Fact]
        public void SystemWithoutSimFileDoesNotConnect()
        {
            var sim = new SimCommService(_dir, new List<ICommsConfiguration>());
            var controller = Zenvaza();
            controller.SystemType = "NOSUCH";
            Assert.Equal(CommsErrorCode.MetadataForControllerNotFound, sim.OpenConnection(controller).Result.ErrorCode);
            Assert.False(sim.IsConnected);
            Assert.Equal(CommsErrorCode.BusNotOperational, sim.OpenConnection(null).Result.ErrorCode);
        }
    }
}
