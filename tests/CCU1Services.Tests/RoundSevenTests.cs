using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using BaseServices.Models;
using CCU1Services.Services;
using CCU1Services.Services.Comms;
using CCU1Services.Services.DTSF;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using Xunit;

// Both test classes drive the one adapter stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CCU1Services.Tests
{
    public class RoundSevenTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ccu1r7" + Guid.NewGuid().ToString("N"))).FullName;
        private CCU1CommService comm;

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        [Fact]
        public void EditingAFieldOfTheEvccIdEnablesSendToController()
        {
            new MetadataService(dir, "CCU1", "CCU1").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "CCU1_Metadata.db")))
            {
                db.Open();
                foreach (var (sql, id, json) in new[] { ("INSERT OR REPLACE INTO Parameters VALUES (@id, @json, 0, 0, NULL)", "MCPBaseECUPartNumber", "{\"Id\":\"MCPBaseECUPartNumber\",\"DID\":\"F18C\",\"DataType\":\"STRING\",\"BitLength\":56}"),
                    ("INSERT OR REPLACE INTO Features VALUES (@id, @json)", "DTSF_DatalogFileIDServiceImpl", "{\"Id\":\"DTSF_DatalogFileIDServiceImpl\",\"Mnemonic\":\"EVCC\",\"SectionInfo\":[{\"Type\":\"Inputs\",\"Inputs\":[{\"Id\":\"EVCCID\",\"Type\":\"EVCCID\"}]}]}") })
                    using (var command = new SQLiteCommand(sql, db))
                    {
                        command.Parameters.AddWithValue("@id", id);
                        command.Parameters.AddWithValue("@json", json);
                        command.ExecuteNonQuery();
                    }
            }
            RP1210ExplorerWrapper.Instance.Ecu = (canId, r) => r[0] == 0x22 ? new byte[] { 0x62, 0xF1, 0x8C }.Concat(Encoding.ASCII.GetBytes("WM24011")).ToArray() : new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new CCU1CommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "CCU1", SystemId = "CCU1", SystemType = "CCU1 (ZENVAZA)" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var feature = ((IDTSFContainerService)new CCU1SystemService(comm, dir, UnitGroup.UnitGroupMetric).GetFeatureService("2162")).GetService("DTSF_DatalogFileIDServiceImpl");
            var input = feature.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.OfType<EVCCIDInput>().Single();

            Assert.False(input.SendToControllerCommand.CanExecute(null));
            input.Parameters[0].Text = "HC";
            Assert.True(input.SendToControllerCommand.CanExecute(null));
        }
    }
}
