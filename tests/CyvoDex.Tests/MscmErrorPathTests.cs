using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using CyvoDex.Services;
using CyvoDex.Services.Comms;
using Diagnostics.Communications;
using MetadataServices.Services;
using Xunit;

namespace CyvoDex.Tests
{
    /// <summary>What the MSCM's jobs give when the unit refuses or the metadata lacks what they ask for.</summary>
    public class MscmErrorPathTests
    {
        [Fact]
        public void MscmSpecificValuesThatCannotBeWorkedOutAreListedFailed()
        {
            // One not in the metadata, one whose read expression needs a value the unit does not have.
            using (var mscm = new MscmSystem(MscmSystem.Parameter("NSS_LIMIT", "DOUBLE", ",\"ReadExp\":{\"Exp\":\"{A}+1\",\"ExpParameters\":{\"A\":\"NOT_ON_ECU\"}}"), MscmSystem.Parameter("NOT_ON_ECU", "UINT8")))
            {
                var failed = new List<string>();
                var read = mscm.Data.Read(new List<string> { "NSS_UNKNOWN", "NSS_LIMIT" }, ref failed, ReadWriteFlags.None);
                Assert.Empty(read);
                Assert.Equal(new[] { "NSS_UNKNOWN", "NSS_LIMIT" }, failed);
            }
        }

        [Fact]
        public void TheImmobilizerCanBeWrittenEnabledButNotDisabled()
        {
            using (var mscm = new MscmSystem())
            {
                mscm.Data.Read("Immobilizer", ReadWriteFlags.None);
                var options = mscm.Data.Parameters.Find("Immobilizer").PossibleEnumerations;
                Assert.True(mscm.Data.CanWrite("Immobilizer", options[0]).IsBlocking);
                Assert.False(mscm.Data.CanWrite("Immobilizer", options[1]).IsBlocking);
            }
        }
    }

    /// <summary>The live MSCM on the adapter stand-in, with a controller that refuses some requests.</summary>
    [Collection("Adapter")] // the adapter stand-in is one for the process
    public class MscmRefusalTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mscmrefuse" + Guid.NewGuid().ToString("N"))).FullName;
        private MSCMCommService comm;

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        /// <summary>Opens the MSCM system over a controller that answers every DID read (value 7), writes, routines and sessions, and refuses what <paramref name="refuse"/> picks.</summary>
        private MSCMSystemService Open(Func<byte[], bool> refuse, params Action<System.Data.SQLite.SQLiteConnection>[] metadataSql)
        {
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(dir, "MSCM_Metadata.db")))
            {
                db.Open();
                foreach (var sql in metadataSql) sql(db);
            }
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => refuse(r) ? new byte[] { 0x7F, r[0], 0x31 } : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new MSCMCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "MSCM", SystemId = "MSCM", SystemType = "MSCM" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var system = new MSCMSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            system.OpenService(controller, new Dictionary<string, ICommService>());
            return system;
        }

        /// <summary>The MSCM data service over the opened link, as MSCMSystemService makes it.</summary>
        private MSCMDataService Data(Func<byte[], bool> refuse, params Action<System.Data.SQLite.SQLiteConnection>[] metadataSql)
        {
            Open(refuse, metadataSql);
            var data = new MSCMDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            data.Initialize();
            return data;
        }

        private static Action<System.Data.SQLite.SQLiteConnection> Did(string id) => MscmSystem.Parameter(id, "UNSIGNED", ",\"DID\":\"" + id + "\",\"BitLength\":8,\"ScalarMultiplier\":1,\"Max\":255");

        [Fact]
        public void AWriteTheUnitRefusesForOneParameterOfTwoListsOnlyThatOne()
        {
            // The shipped WriteDataValue routine runs after the writes.
            var data = Data(r => r[0] == 0x2E && r[2] == 0x11, Did("4910"), Did("4911"));
            var failed = data.Write(new Dictionary<string, object> { { "4910", new ParameterValue("4910", ValueDataType.ULong, 5.0, null) }, { "4911", new ParameterValue("4911", ValueDataType.ULong, 6.0, null) } }, ReadWriteFlags.None);
            Assert.Equal(new[] { "4911" }, failed);
        }

        [Fact]
        public void OverrideWritesTheUnitDoesNotAnswerAreListedFailed()
        {
            var data = Data(r => false);
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => new byte[0];
            Assert.Equal(new[] { "4910", "4911" }, data.WriteStatusValueParameter(new Dictionary<string, byte[]> { { "4910", new byte[] { 7, 1 } }, { "4911", new byte[] { 7, 1 } } }));
        }

        [Fact]
        public void AReadTheUnitRefusesComesBackFailed()
        {
            var data = Data(r => r[0] == 0x22);
            Assert.NotEqual(Status.Success, data.Read("S4910-01", ReadWriteFlags.None).ReadStatus.Status);
        }

        [Fact]
        public void AFaultReadTheUnitRefusesGivesNoFaultList()
        {
            var faults = (MSCMDTCService)Open(r => r[0] == 0x19).GetFeatureService("FAULTS");
            Assert.Null(faults.ReadDTCs());
        }
    }
}
