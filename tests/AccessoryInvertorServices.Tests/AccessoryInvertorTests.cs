using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AccessoryInvertorServices.Services.Feature;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Services;
using EltaNia.Services.Comms;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using Xunit;

namespace AccessoryInvertorServices.Tests
{
    /// <summary>An accessory inverter on the adapter stand-in, joined as SystemFactory joins it ("CMU Invertor").</summary>
    public partial class AccessoryInvertorTests : IDisposable
    {
        private const string Faults = "{\"Id\":\"DTCs\",\"StatusMask\":9,\"DTC\":[{\"Id\":\"P0117\",\"Code\":6699,\"DescMnemonic\":\"COOLANT_HIGH\",\"SPN\":110,\"FMI\":0}],\"DTCStatus\":[{\"Index\":9,\"Mnemonic\":\"ACTIVE\"}]}";
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "acc" + Guid.NewGuid().ToString("N"))).FullName;
        private ZenvivanUDSCommsService comm;
        private readonly List<byte[]> requests = new List<byte[]>();

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        private static Action<SQLiteConnection> Sql(string sql, params object[] values) => db =>
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        };

        private AccessoryInvertorSystemService Open(Func<byte[], byte[]> ecu, params Action<SQLiteConnection>[] sql)
        {
            new MetadataService(dir, "CMU", "CMU").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "CMU_Metadata.db")))
            {
                db.Open();
                foreach (var s in sql) s(db);
            }
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => { requests.Add(r); return r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : ecu(r); };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new ZenvivanUDSCommsService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "CMU", SystemId = "CMU", SystemType = "CMU Invertor" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var system = new AccessoryInvertorSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        [Fact]
        public void SystemServesEachFeatureByItsId()
        {
            var system = Open(r => null);
            Assert.IsType<DataplateService>(system.GetFeatureService("DATAPLATE"));
            Assert.IsType<AccessoryInvertorDTCService>(system.GetFeatureService("FAULTS"));
            Assert.IsType<FnPService>(system.GetFeatureService("FNP"));
            Assert.IsType<DMLService>(system.GetFeatureService("DML"));
            Assert.Same(system.GetFeatureService("FAULTS"), system.GetFeatureService("FAULTS"));
            Assert.IsType<DTSFContainerService>(system.GetFeatureService("SPECIALFEATURES"));
            Assert.ThrowsAny<Exception>(() => system.GetFeatureService("FC_DTC"));
        }

        [Fact]
        public void DataplateReadsTheControllerIdentity()
        {
            var system = Open(r => r[0] == 0x22 ? new byte[] { 0x62, 0xF1, 0x8C, (byte)'S', (byte)'N', (byte)'4', (byte)'2' } : null,
                Sql("INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", "ECM_SN", "{\"Id\":\"ECM_SN\",\"DID\":\"F18C\",\"DataType\":\"STRING\",\"BitLength\":32}"),
                Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", "DATAPLATE", "{\"Id\":\"DATAPLATE\",\"Parameters\":[\"ECM_SN\"]}"));
            Assert.Equal("SN42", ((DataplateService)system.GetFeatureService("DATAPLATE")).ReadDataplate().Single().DisplayValue);
            Assert.Contains(requests, r => r.SequenceEqual(new byte[] { 0x22, 0xF1, 0x8C }));
        }

        [Fact]
        public void FaultsAreMatchedByCodeAndMaskedStatus()
        {
            // 6699 with status 0x2F (masked by 9 to 9: ACTIVE), then a code the metadata lacks.
            var system = Open(r => r[0] == 0x19 ? new byte[] { 0x59, 0x02, 0xFF, 0x00, 0x1A, 0x2B, 0x2F, 0x00, 0x00, 0x07, 0x01 } : null, Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", "DTCs", Faults));
            var faults = ((AccessoryInvertorDTCService)system.GetFeatureService("FAULTS")).ReadDTCs();
            Assert.Equal(2, faults.Count);
            Assert.Equal(("P0117", "110", "0"), (faults[0].Id, faults[0].SPN, faults[0].FMI));
            Assert.NotNull(faults[0].Status);
            Assert.Null(faults[1].Status);
            Assert.Equal(new byte[] { 0x19, 0x02, 0x09 }, requests.Last());
        }

        [Fact]
        public void RefusedReadGivesNoList()
        {
            var system = Open(r => new byte[] { 0x7F, r[0], 0x31 }, Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", "DTCs", Faults));
            Assert.Null(((AccessoryInvertorDTCService)system.GetFeatureService("FAULTS")).ReadDTCs());
        }

        [Fact]
        public void FaultReadWithoutFaultMetadataFailsBeforeAsking()
        {
            var system = Open(r => new byte[] { 0x59, 0x02, 0xFF }, Sql("DELETE FROM Features WHERE ID = @p0", "DTCs"));
            Assert.Equal(0, Assert.Throws<Common.Exceptions.DiagnosticException>(() => ((AccessoryInvertorDTCService)system.GetFeatureService("FAULTS")).ReadDTCs()).ErrorCode);
            Assert.DoesNotContain(requests, r => r[0] == 0x19);
        }
    }
}
