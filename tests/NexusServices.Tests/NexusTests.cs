using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BaseServices.Models;
using Common;
using Common.Exceptions;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Services;
using MetadataServices.Metadata;
using MetadataServices.Models;
using MetadataServices.Services;
using NexusServices.Services;
using NexusServices.Services.Comms;
using Xunit;

namespace NexusServices.Tests
{
    /// <summary>
    /// A Nexus battery system of two packs (mapping ids 1 and 2) behind the adapter stand-in, joined
    /// as VelriVex's factories join it: NexusCommService (functional requests over D-PDU) and NexusSystemService.
    /// </summary>
    public sealed class NexusTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nexus" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly NexusSystemService _system;

        public NexusTests()
        {
            // Pack 1 answers on 0x7E8 (request 0x7E0), pack 2 on 0x7E9 (request 0x7E1).
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
                r[0] == 0x3E ? new byte[] { 0x7E, r[1] }
                : r[0] == 0x19 ? (id == 0x7E0 ? new byte[] { 0x59, 0x02, 0xFF, 0x01, 0x02, 0x03, 0x09, 0x04, 0x05, 0x06, 0x08 } : new byte[] { 0x7F, 0x19, 0x31 })
                : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], (byte)(id == 0x7E0 ? 80 : 55) } : null;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new NexusCommService(_dir, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English }, { "VCI_MODE", "KPIT_DPDU" } }),
            });
            var opened = comm.OpenConnection(new Controller
            {
                RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E",
                SystemType = "Nexus", SystemId = "Nexus", SystemCategory = "Nexus",
                SubsystemAddressMappings = new List<SubsystemAddressMapping>
                {
                    new SubsystemAddressMapping { SubsystemId = "PACK1", MappingId = 1, RequestCanId = 0x7E0, ResponseCanId = 0x7E8 },
                    new SubsystemAddressMapping { SubsystemId = "PACK2", MappingId = 2, RequestCanId = 0x7E1, ResponseCanId = 0x7E9 },
                },
            }, false).Result;
            Assert.True(opened.IsSuccess, opened.ErrorCode.ToString());
            _system = new NexusSystemService(comm, _dir, _dir, UnitGroup.UnitGroupMetric);
        }

        [Fact]
        public void ActiveFaultsAreCountedPerPack()
        {
            var dtcs = Assert.IsType<NexusDTCService>(_system.GetFeatureService("FAULTS"));
            // Pack 1 holds one active (status 9) and one stored fault; pack 2 refuses the request.
            Assert.Equal(new Dictionary<uint, int?> { { 1, 1 }, { 2, null } }, dtcs.ReadActiveFaultCountFunctional());
        }

        [Fact]
        public void DashboardShowsEachPacksValue()
        {
            var dashboard = Assert.IsType<BatteryDashboardService>(_system.GetFeatureService("BATTERYDASHBOARD"));
            var cards = dashboard.ReadBatteryDashboard(new Dictionary<int, string> { { 1, "PACK1" }, { 2, "PACK2" } }).Cards;
            Assert.Equal(new[] { "80", "55" }, cards.Select(c => c.Values["SOC"].DisplayValue));
            Assert.Throws<ArgumentException>(() => _system.GetFeatureService("DATAPLATE"));
        }

        [Fact]
        public void PackThatRefusesTheReadGetsNoValueOnItsCard()
        {
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : id == 0x7E0 ? new byte[] { 0x62, r[1], r[2], 80 } : new byte[] { 0x7F, 0x22, 0x31 };
            var cards = ((BatteryDashboardService)_system.GetFeatureService("BATTERYDASHBOARD")).ReadBatteryDashboard(new Dictionary<int, string> { { 1, "PACK1" }, { 2, "PACK2" } }).Cards;
            Assert.Equal("80", cards[0].Values["SOC"].DisplayValue);
            Assert.Null(cards[1].Values["SOC"].RawValue);
        }

        [Fact]
        public void ReadAgainFromTheCacheGivesTheValueKept()
        {
            var comm = _system.CommService;
            Assert.Equal(80L, Convert.ToInt64(comm.ReadBroadcast("F101_SOC", false)[1].Value));
            // The read from the cache sends no identifier, which the packs refuse.
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r.Length < 3 ? new byte[] { 0x7F, 0x22, 0x13 } : null;
            Assert.NotNull(comm.ReadBroadcast("F101_SOC", true)[1]);
        }

        [Fact]
        public void FaultCountWithoutFaultMetadataFails()
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_dir, "Nexus" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                new SQLiteCommand("DELETE FROM Features WHERE Id = 'DTCs'", connection).ExecuteNonQuery();
            }
            var dtcs = (NexusDTCService)_system.GetFeatureService("FAULTS");
            Assert.Equal(0, Assert.Throws<DiagnosticException>(() => dtcs.ReadActiveFaultCountFunctional()).ErrorCode);
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
