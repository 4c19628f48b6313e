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
            new MetadataService(dir, "CCU2", "CCU2").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "CCU2_Metadata.db")))
            {
                db.Open();
                foreach (var s in sql) s(db);
            }
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => { requests.Add(r); return r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : ecu(r); };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new ZenvivanUDSCommsService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "CCU2", SystemId = "CCU2", SystemType = "CCU2" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var system = new AccessoryInvertorSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        [Fact]
        public void SystemServesEachFeatureByItsId()
        {
            // DATAPLATE, FAULTS and SPECIALFEATURES are reached by their job tests; FNP and DML by none here.
            var system = Open(r => null);
            Assert.IsType<FnPService>(system.GetFeatureService("FNP"));
            Assert.IsType<DMLService>(system.GetFeatureService("DML"));
            Assert.ThrowsAny<Exception>(() => system.GetFeatureService("FC_DTC"));
        }

        [Fact]
        public void DataplateReadsTheControllerIdentity()
        {
            var system = Open(r => r[0] == 0x22 ? new byte[] { 0x62, 0xF1, 0x8C }.Concat(System.Text.Encoding.ASCII.GetBytes("SN-0042")).ToArray() : null);
            Assert.Equal("SN-0042", ((DataplateService)system.GetFeatureService("DATAPLATE")).ReadDataplate().Single().DisplayValue);
            Assert.Contains(requests, r => r.SequenceEqual(new byte[] { 0x22, 0xF1, 0x8C }));
        }

        [Fact]
        public void FaultsAreMatchedByCodeAndMaskedStatus()
        {
            // 6699 with status 0x09 (masked by 0xFF to 9: ACTIVE), then a code the metadata lacks.
            var system = Open(r => r[0] == 0x19 ? new byte[] { 0x59, 0x02, 0xFF, 0x00, 0x1A, 0x2B, 0x09, 0x00, 0x00, 0x07, 0x01 } : null);
            var faults = ((AccessoryInvertorDTCService)system.GetFeatureService("FAULTS")).ReadDTCs();
            Assert.Equal(2, faults.Count);
            Assert.Equal(("P1A2B", "110", "0"), (faults[0].Id, faults[0].SPN, faults[0].FMI));
            Assert.NotNull(faults[0].Status);
            Assert.Null(faults[1].Status);
            Assert.Equal(new byte[] { 0x19, 0x02, 0xFF }, requests.Last());
        }

        [Fact]
        public void RefusedReadGivesNoList()
        {
            var system = Open(r => new byte[] { 0x7F, r[0], 0x31 });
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
