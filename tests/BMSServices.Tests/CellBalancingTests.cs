using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using BaseServices.Models;
using BMSServices.Services;
using BMSServices.Services.Comms;
using BMSServices.Services.Features;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Models.Feature.DTSF;
using MetadataServices.Metadata;
using MetadataServices.Services;
using Xunit;

namespace BMSServices.Tests
{
    [CollectionDefinition("bms adapter", DisableParallelization = true)]
    public class BmsAdapterCollection { }

    [Collection("bms adapter")]
    public class CellBalancingTests
    {
        [Fact]
        public void CellBalancingStartSendsTheEnteredVoltageAndCell()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bmsbalance" + Guid.NewGuid().ToString("N"))).FullName;
            new MetadataService(dir, "BMS", "BMS").SystemMetadata.GetAllParameterIds();
            var requests = new List<byte[]>();
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            {
                lock (requests) requests.Add(r);
                return r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : new byte[] { (byte)(r[0] + 0x40) }.Concat(r.Skip(1).Take(3)).ToArray();
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new BMSCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemType = "BMS", SystemId = "BMS", SystemCategory = "ECU" }, false).Result.IsSuccess);
            try
            {
                var test = ((BMSDTSFContainerService)new BMSSystemService(comm, dir, dir, UnitGroup.UnitGroupMetric).GetFeatureService("DIAGNOSTICSTESTS")).GetService("DFT_BALANCE");
                var elements = ((DTSFArrayInput)test.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.Single()).Elements;
                // The id is upper-cased before the patterns are attached.
                Assert.Equal(@"^\d{1,3}$", elements[0].ValidationRegex);
                // The voltage is read from the approximate-value field (the voltage pattern's), the cell from the cell-index field.
                elements[0].Text = "7";
                elements[1].Text = "2.5";
                elements[2].PerformActionCommand.Execute(elements[2]);
                // Cell 7 at 2.5 V: 25000 steps of 0.1 mV = 0x61A8, high byte first.
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r[0] == 0x31); }, 5000), "no routine request");
                lock (requests) Assert.Equal(new byte[] { 0x31, 0x01, 0x04, 0x00, 0x07, 0x61, 0xA8 }, requests.First(r => r[0] == 0x31));
            }
            finally
            {
                comm.CloseConnection();
            }
        }
    }
}
