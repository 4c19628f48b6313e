using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using CanY2Services.Services;
using CanY2Services.Services.Comms;
using CanY2Services.Services.Feature;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using MetadataServices.Services;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Newtonsoft.Json;
using Xunit;

namespace CanY2Services.Tests
{
    /// <summary>A CAN 2.0B controller on the adapter stand-in: each requested frame id is answered by the frames queued for it.</summary>
    [Collection("adapter")]
    public class CanY2Tests : IDisposable
    {
        // Computed ids start with the comm service's hidden prefix; its placeholder is the key, "2138".
        private const string Kmh = "2138_KMH", Hot = "2138_HOT", Version = "2138_VER", NoEvaluator = "2138_ODD", Broken = "2138_BAD", Container = "CanY2DTSF.CanY2DTSF_Container";
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cany2" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly Dictionary<uint, Queue<byte[]>> replies = new Dictionary<uint, Queue<byte[]>>();
        private CanY2CommService comm;
        private int received;

        private static string[] Parameter(string id, uint canId, int startBit, object readExp = null, int mux = -1) => new[] { id, JsonConvert.SerializeObject(new
        {
            Id = id, NameMnemonic = id, CANId = canId, StartBit = startBit, BitLength = 8, ScalarMultiplier = 0.5, Offset = -40, ByteOrder = "MSB", DataType = "DOUBLE",
            ReadExp = readExp, Mux = mux < 0 ? new object[0] : new object[] { new { Index = 0, Value = mux } }
        }) };

        private static void Run(SQLiteConnection db, string sql, params object[] values)
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        public CanY2Tests()
        {
            if (!MsgLogger.Instance.IsInitialized) MsgLogger.Instance.Initialize(new StreamWriter(Path.Combine(Path.GetTempPath(), "cany2.log")) { AutoFlush = true }, Applications.Core.LogLevel.Warning);
            var rows = new List<string[]>
            {
                Parameter("SPEED", 0x100, 8, mux: 1),
                Parameter(Kmh, 0, 0, new { Exp = "s*2", ExpParameters = new { s = "SPEED" } }),
                Parameter(Hot, 0, 0, new { Exp = "s==60, 7", ExpParameters = new { s = "SPEED" } }),
                Parameter("MAJ", 0x200, 0), Parameter("MIN", 0x200, 8),
                Parameter(Version, 0, 0, new { CustomEvaluator = "348", ExpParameters = new { a = "MAJ", b = "MIN" } }),
                Parameter(NoEvaluator, 0, 0, new { CustomEvaluator = "999", ExpParameters = new { a = "MAJ" } }),
                Parameter(Broken, 0, 0, new { Exp = "s*2", ExpParameters = new { s = "UNKNOWN" } }),
            };
            // The parameters whose ids the comm service computes behind its hidden prefix (and the values they are computed from)
            // are not shipped: they are added to the family's metadata, created from the shipped scripts.
            new MetadataService(dir, "CANY2", "CANY2").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "CANY2_Metadata.db")))
            {
                db.Open();
                foreach (var row in rows) Run(db, "INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", row);
            }
            RP1210ExplorerWrapper.Instance.Bus = frame =>
            {
                lock (replies)
                    return replies.TryGetValue(frame.Id, out var queue) && queue.Count > 0 ? new[] { new CANMessageWrapper { Id = frame.Id, Data = queue.Dequeue() } } : new CANMessageWrapper[0];
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
        }

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Bus = null;
        }

        private void Reply(uint id, params byte[][] frames)
        {
            lock (replies) replies[id] = new Queue<byte[]>(frames);
        }

        /// <summary>As the program joins the family: CommFactory's comm service for "CANY2", connected, then SystemFactory's "Can2.0B" system service.</summary>
        private async Task<CanY2SystemService> Connect()
        {
            comm = new CanY2CommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            comm.MessageReceived += (s, e) => Interlocked.Increment(ref received);
            var controller = new Controller { BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", SystemCategory = "CANY2", SystemId = "CANY2", SystemType = "CANY2" };
            Assert.True((await comm.OpenConnection(controller)).IsSuccess);
            var system = new CanY2SystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task FramesAreDecodedIntoTheCacheOnlyWhenTheirMuxMatchesAndComputedValuesFollow()
        {
            await Connect();
            Reply(0x100, new byte[] { 2, 100, 0, 0, 0, 0, 0, 0 });
            comm.Read(new List<string> { "SPEED", Kmh, Hot });
            Until(() => received >= 1);
            Assert.Equal(0.0, comm.Read("SPEED").Value);

            Reply(0x100, new byte[] { 1, 200, 0, 0, 0, 0, 0, 0 });
            comm.Read(new List<string> { "SPEED" });
            Until(() => Equals(comm.Read("SPEED").Value, 60.0));
            Until(() => Equals(comm.Read(Kmh).Value, 120.0));
            Until(() => Equals(comm.Read(Hot).Value, 7.0));
            Assert.Throws<Common.Exceptions.DiagnosticException>(() => comm.Read("UNKNOWN"));
        }

        [Fact]
        public async Task AComputedParameterThatCannotBeReadLeavesTheOthersRequested()
        {
            await Connect();
            Reply(0x100, new byte[] { 1, 200, 0, 0, 0, 0, 0, 0 });
            comm.Read(new List<string> { Broken, "SPEED" });
            Until(() => Equals(comm.Read("SPEED").Value, 60.0));
        }

        [Fact]
        public async Task VersionEvaluatorJoinsItsSourceValuesWithDots()
        {
            await Connect();
            Reply(0x200, new byte[] { 84, 90, 0, 0, 0, 0, 0, 0 });
            comm.Read(new List<string> { "MAJ", "MIN" });
            Until(() => Equals(comm.Read("MIN").Value, 5.0));
            Assert.Equal("2.5", comm.Read(Version).Value.ToString());
        }

        [Fact]
        public async Task FeatureIdsGetTheLiveFeatureOrTheDTSFContainer()
        {
            // The container under the special features screen's id lists the shipped grid (its rows are read by the grid's test);
            // other ids get the general feature service, which no job test reaches.
            var system = await Connect();
            Assert.IsType<CanY2FeatureService>(system.GetFeatureService("LIVEDATA"));
            Assert.Equal("PE_MA20G_F", Assert.Single(((IDTSFContainerService)system.GetFeatureService("SPECIALFEATURES")).GetAvailableDTSFs()).Id);
        }

        [Fact]
        public async Task SpecialFeatureGridRowsShowMonitoredLiveParameters()
        {
            var container = (IDTSFContainerService)(await Connect()).GetFeatureService(Container);
            Reply(0x200, Enumerable.Repeat(new byte[] { 84, 90, 0, 0, 0, 0, 0, 0 }, 20).ToArray());
            var grid = container.GetService("PE_MA20G_F").ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.OfType<DTSFGRidInput>().Single();
            Assert.Equal(new[] { "VarValueObject", "UnitStrObject" }, grid.Columns.Select(c => c.BindingPropertyName));
            Assert.Equal(3, grid.Items.Count);
            Assert.True(grid.Items[2].TryGetAttachedPropertyValue("UnitStrObject", out string unit));
            Assert.Equal("PE_parameterCustomGrid_GP_param3_VAR", unit);
            Assert.True(grid.Items[2].TryGetAttachedPropertyValue("VarValueObject", out IParameter value));
            Until(() => Equals(((Parameter)value).RawValue?.Value, 2.0));
        }

        [Fact]
        public async Task ShortFrameLeavesTheLastDecodedValue()
        {
            await Connect();
            Reply(0x100, new byte[] { 1, 200, 0, 0, 0, 0, 0, 0 });
            comm.Read(new List<string> { "SPEED" });
            Until(() => Equals(comm.Read("SPEED").Value, 60.0));
            int before = received;
            Reply(0x100, new byte[] { 1 });
            comm.Read(new List<string> { "SPEED" });
            Until(() => received > before);
            Assert.Equal(60.0, comm.Read("SPEED").Value);
        }

        [Fact]
        public async Task UnknownOrUnevaluableParametersAreRefused()
        {
            await Connect();
            Assert.Equal((int)Common.Exceptions.DiagnosticErrorCodes.Unknown, Assert.Throws<Common.Exceptions.DiagnosticException>(() => comm.Read("2138_MISSING")).ErrorCode);
            Assert.Null(comm.Read(NoEvaluator));
            Assert.Empty(comm.Read(new List<string> { "UNKNOWN" }));
        }
    }

    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }
}
