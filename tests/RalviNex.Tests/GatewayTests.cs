using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using MetadataServices.Metadata;
using MetadataServices.Services;
using RalviNex.Services.Comms;
using RalviNex.Services.Connection.Gateways;
using Xunit;

namespace RalviNex.Tests
{
    /// <summary>TELMERIOCommService over the adapter stand-in, with a small unit behind it: the CAN repeater gateway, the flash's signing key index.</summary>
    public class GatewayTests
    {
        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void CanRepeaterIsSetOnlyOnAUnitThatHasOne(byte repeaterPresent, bool opens)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvigw" + Guid.NewGuid().ToString("N"))).FullName;
            new MetadataService(dir, "TELMERIO", "TELMERIO").SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "TELMERIO" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in new[] { TelmerioSim.Sql("INSERT INTO Routines (ID, Name, Metadata) VALUES (@p0, @p0, @p1)", "SetCANRepeater", "{\"Id\":\"SetCANRepeater\",\"Name\":\"SetCANRepeater\"}"),
                    TelmerioSim.Sql("INSERT INTO Routines (ID, Name, Metadata) VALUES (@p0, @p0, @p1)", "DisableCommunication", "{\"Id\":\"DisableCommunication\",\"Name\":\"DisableCommunication\"}"),
                    TelmerioSim.Sql("INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", "cnReadValTCR", "{\"Id\":\"cnReadValTCR\",\"DID\":\"F1A0\",\"DataType\":\"UNSIGNED\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0}"),
                    TelmerioSim.Sql("INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", "cnCaptureValTCR", "{\"Id\":\"cnCaptureValTCR\",\"DID\":\"F1A1\",\"DataType\":\"UNSIGNED\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0}") })
                    sql(connection);
            }
            var requests = new List<byte[]>();
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            {
                lock (requests) requests.Add(r);
                return r.Length == 0 ? new byte[] { 0x71 } : r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 }
                    : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], repeaterPresent } : null;
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new TELMERIOCommService(dir, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
            });
            var gateway = new CanRepeaterService();
            var result = gateway.OpenGateway(comm, new Controller
            {
                RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E",
                SystemType = "TELMERIO", SystemId = "TELMERIO", SystemCategory = "TELMERIO",
            }).Result;
            Assert.Equal(opens, result.IsSuccess && gateway.IsOpen);
            byte[][] sent;
            lock (requests) sent = requests.ToArray();   // the open link's tester-present goes on adding
            Assert.Contains(sent, r => r.Length == 2 && r[0] == 0x10 && r[1] == 0x03);
            Assert.Equal(opens, sent.Any(r => r.Length == 0));
            gateway.CloseGateway();
        }

        [Fact]
        public void FlashSetsTheSigningKeyIndexThroughItsRoutine()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvigw" + Guid.NewGuid().ToString("N"))).FullName;
            var metadata = new MetadataService(dir, "TELMERIO", "TELMERIO");
            metadata.SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "TELMERIO" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                TelmerioSim.Sql("INSERT INTO Routines (ID, Name, Metadata) VALUES (@p0, @p0, @p1)", "TELMERIO_SET_DIGITAL_SIGNATURE_KEY_INDEX", "{\"Id\":\"TELMERIO_SET_DIGITAL_SIGNATURE_KEY_INDEX\",\"Name\":\"TELMERIO_SET_DIGITAL_SIGNATURE_KEY_INDEX\"}")(connection);
            }
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r.Length == 0 ? new byte[] { 0x71 } : r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 } : null;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new TELMERIOCommService(dir, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
            });
            Assert.True(comm.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E",
                SystemType = "TELMERIO", SystemId = "TELMERIO", SystemCategory = "TELMERIO" }, false).Result.IsSuccess);
            // The secure logon state sets the index when the unit reports it unchecked.
            var data = new RalviNex.Services.TELMERIODataService(comm, metadata, BaseServices.Models.UnitGroup.UnitGroupMetric, new EltaNia.Services.AcceleraSystemMetadataService(dir, metadata));
            Assert.False(data.CheckDigitalSignatureKeyIndex(800));
            Assert.True(data.SetDigitalSignatureKeyIndex(800));
            comm.CloseConnection();
        }
    }
}
