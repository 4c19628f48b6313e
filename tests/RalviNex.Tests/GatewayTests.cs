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

        /// <summary>A TELMERIOCommService connected over the adapter stand-in to the given unit (which answers tester present and sessions unless it answers itself), after the metadata statements.</summary>
        private static TELMERIOCommService Connect(string dir, Func<uint, byte[], byte[]> unit, params Action<SQLiteConnection>[] metadata)
        {
            new MetadataService(dir, "TELMERIO", "TELMERIO").SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "TELMERIO" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in metadata)
                    sql(connection);
            }
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => unit(id, r) ?? (r.Length > 0 && r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r.Length > 0 && r[0] == 0x10 ? new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 } : null);
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new TELMERIOCommService(dir, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
            });
            Assert.True(comm.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E",
                SystemType = "TELMERIO", SystemId = "TELMERIO", SystemCategory = "TELMERIO" }, false).Result.IsSuccess);
            return comm;
        }

        [Fact]
        public void ConnectingToAUnitThatRefusesSecurityAccessReportsAccessDenied()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvigw" + Guid.NewGuid().ToString("N"))).FullName;
            var comm = Connect(dir, (id, r) => r.Length > 0 && r[0] == 0x27 ? new byte[] { 0x7F, 0x27, 0x33 } : null);
            var system = new RalviNex.Services.TELMERIOSystemService(comm, dir, dir, BaseServices.Models.UnitGroup.UnitGroupMetric);
            Assert.Equal((int)RalviNex.DiagAppErrorCodes.SECURITY_ACCESS_DENIED, system.OpenService(comm.Controller, null).ClientSpecificErrorCode);
            comm.CloseConnection();
        }

        [Theory]
        [InlineData(new byte[] { 0x71, 0x01 }, true)]
        [InlineData(new byte[] { 0x7F, 0x31, 0x35 }, false)]
        public void APasswordIsAcceptedOnlyWhenTheUnitsCheckRoutineAccepts(byte[] answer, bool valid)
        {
            // The check routine's id is the placeholder of its hidden name.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvigw" + Guid.NewGuid().ToString("N"))).FullName;
            var comm = Connect(dir, (id, r) => r.Length == 0 ? answer : null, TelmerioSim.Sql("INSERT INTO Routines (ID, Name, Metadata) VALUES (@p0, @p0, @p1)", "qVrQtVbSU", "{\"Id\":\"qVrQtVbSU\",\"Name\":\"qVrQtVbSU\",\"InputArgs\":[]}"));
            var metadata = new MetadataService(dir, "TELMERIO", "TELMERIO");
            var data = new RalviNex.Services.TELMERIODataService(comm, metadata, BaseServices.Models.UnitGroup.UnitGroupMetric, new EltaNia.Services.AcceleraSystemMetadataService(dir, metadata));
            data.Initialize();
            Assert.Equal(valid, new CyveVo.Services.OTISMLSService(data, metadata).ValidatePassword((int)SecurityDomain.Vehicle, "1234"));
            comm.CloseConnection();
        }

        [Theory]
        [InlineData(0x10, BaseServices.Services.ECUFlashing.ECUFlashServices.FlashServiceErrorCodes.UdsResetToCPUBootloaderFailure)]
        [InlineData(0x27, BaseServices.Services.ECUFlashing.ECUFlashServices.FlashServiceErrorCodes.UdsSecurityAccessProgrammingFailure)]
        [InlineData(0x31, BaseServices.Services.ECUFlashing.ECUFlashServices.FlashServiceErrorCodes.MEMORY_ERASE_FAILED)]
        public void AReflashStepTheUnitRefusesEndsTheRunWithItsCode(byte refusedService, BaseServices.Services.ECUFlashing.ECUFlashServices.FlashServiceErrorCodes code)
        {
            // A unit in boot state (reads 0) that answers the programming session, the security access or the erase with a negative response.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvigw" + Guid.NewGuid().ToString("N"))).FullName;
            var comm = Connect(dir, (id, r) => r.Length > 1 && r[0] == refusedService && (r[0] != 0x10 || r[1] == 0x02) ? new byte[] { 0x7F, r[0], 0x22 } : r.Length > 2 && r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 0x00 } : r.Length > 1 && r[0] == 0x27 ? new byte[] { 0x67, r[1], 0, 0, 0, 0 } : null,
                TelmerioSim.Parameter("@0473.0473", "UNSIGNED", ",\"DID\":\"0473\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0"),
                TelmerioSim.Parameter("BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH", "UNSIGNED", ",\"DID\":\"2BA0\",\"StartBit\":0,\"BitLength\":8,\"ScalarMultiplier\":1,\"Offset\":0"));
            var flash = new RalviNex.Services.ECUFlashing.ECUFlashServices.OTISECUFlashService(new BaseServices.Services.ECUFlashing.ECUFlashServices.ECUFlashServiceContext(FlashTests.TelmerioVehicle(dir, CommType.CAN), comm, dir, null), BaseServices.Models.UnitGroup.UnitGroupMetric);
            Assert.True(flash.PrepareForFlashing(new RalviNex.Services.ECUFlashing.ECUFlashServices.OTISECUFlashConnectionConfig("") { CurrentRunLocation = RunLocation.Vehicle }).Result.Success);
            File.WriteAllText(Path.Combine(dir, "cal.hex"), "<ProductID>S01</ProductID>\n");
            Assert.Equal(code, ((BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates.ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "cal.hex")).Result).Status);
        }
    }
}
