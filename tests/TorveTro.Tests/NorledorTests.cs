using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using TorveTro.Services;
using TorveTro.Services.Comms;
using TorveTro.Services.Feature;
using Xunit;

namespace TorveTro.Tests
{
    /// <summary>A Norledor controller on the adapter stand-in, read through the shipped metadata: it answers the field-write switch request and records every frame.</summary>
    [Collection("adapter")]
    public class NorledorTests : IDisposable
    {
        private const uint Switch = 0x100, Speed = 0x200, Heartbeat = 0x1CFF69EF;
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norledor" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ConcurrentQueue<CANMessageWrapper> sent = new ConcurrentQueue<CANMessageWrapper>();
        private byte fieldWrite;
        private NorledorCommService comm;

        public NorledorTests()
        {
            RP1210ExplorerWrapper.Instance.Bus = frame =>
            {
                sent.Enqueue(frame);
                return frame.Id == Switch ? new[] { new CANMessageWrapper { Id = Switch, Data = new byte[] { fieldWrite, 0, 0, 0, 0, 0, 0, 0 } } } : new CANMessageWrapper[0];
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
        }

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Bus = null;
            Directory.Delete(dir, true);
        }

        /// <summary>As the program joins the family: the comm service of CommFactory, connected, then the system service of SystemFactory.</summary>
        private async Task<NorledorSystemService> Connect(string network = null, string systemType = "Norledor")
        {
            comm = new NorledorCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", SystemCategory = "Norledor", SystemId = "Norledor", SystemType = systemType, CANNetwork = network };
            Assert.True((await comm.OpenConnection(controller)).IsSuccess);
            var system = new NorledorSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private byte[] LastSpeedFrame() => sent.LastOrDefault(f => f.Id == Speed)?.Data;

        [Fact]
        public async Task CommissioningWritesOnlyWhileTheFieldWriteSwitchIsOnAndTheValueInRange()
        {
            var system = await Connect();
            Assert.Contains(system.GetSupportedFeatures(), f => f.Id == "COMMISSIONING");
            var commissioning = Assert.IsType<CommissioningService>(system.GetFeatureService("COMMISSIONING"));
            commissioning.ReadInitialState();
            Until(() => sent.Any(f => f.Id == Switch));

            commissioning.WriteCommissioningData(new Dictionary<string, object> { { "Speed", 42 } });
            Assert.Null(LastSpeedFrame());

            fieldWrite = 1;
            // Replies are handled on the thread pool: the switch is read again until its 1 is the one kept, not the first read's late 0.
            Until(() => { comm.Read(new List<string> { "FieldWriteEnable_Read" }); return Convert.ToDouble(comm.Read("FieldWriteEnable_Read").Value) == 1; });
            commissioning.WriteCommissioningData(new Dictionary<string, object> { { "Speed", 150 } });
            Assert.Null(LastSpeedFrame());
            commissioning.WriteCommissioningData(new Dictionary<string, object> { { "Speed", 42 } });
            Assert.Equal(42, LastSpeedFrame()[0]);
        }

        [Fact]
        public async Task FeaturePanelIsBuiltFromMetadataAndMonitoringRereadsItsParameters()
        {
            var feature = (INorledorFeatureService)(await Connect()).GetFeatureService("COMMISSIONING");
            var panel = feature.ReadInitialState();
            var rows = panel.Sections.Single().Rows;
            Assert.Equal(("COMMISSIONING", "FieldWriteEnable_Read", "Speed"), (panel.FeatureId, rows[0].Parameter.ID, rows[1].ValueParameter.ID));

            int requests = sent.Count(f => f.Id == Switch);
            feature.StartMonitoring();
            Until(() => sent.Count(f => f.Id == Switch) >= requests + 2);
            feature.StopMonitoring();
        }

        [Fact]
        public async Task HeartbeatCarriesTheSessionFlagInItsEnableFields()
        {
            await Connect("CCN", "MX_5TRANS");
            Until(() => sent.Any(f => f.Id == Heartbeat));
            Assert.Equal(0b11, sent.First(f => f.Id == Heartbeat).Data[0]);

            comm.SendHeartbeat(false);
            Assert.Contains(sent, f => f.Id == Heartbeat && f.Data[0] == 0);
        }

        [Fact]
        public async Task DisconnectSendsTheClearedHeartbeatAfterTheThreadsLastEnabledOne()
        {
            await Connect("CCN", "MX_5TRANS");
            Until(() => sent.Count(f => f.Id == Heartbeat) >= 2);
            // The heartbeat thread's next enabled frame is held on the bus while the connection closes.
            var bus = RP1210ExplorerWrapper.Instance.Bus;
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            RP1210ExplorerWrapper.Instance.Bus = f => { if (f.Id == Heartbeat && f.Data[0] != 0 && !release.IsSet) { held.Set(); release.Wait(); } return bus(f); };
            Assert.True(held.Wait(3000));

            var close = Task.Run(() => comm.CloseConnection());
            Thread.Sleep(300);
            release.Set();
            await close;
            comm = null;
            Assert.Equal(0, sent.Last(f => f.Id == Heartbeat).Data[0]);
        }

        [Fact]
        public async Task CommissioningDropsTheValueThatIsNoNumberAndWritesTheOthers()
        {
            var commissioning = (CommissioningService)(await Connect()).GetFeatureService("COMMISSIONING");
            fieldWrite = 1;
            commissioning.ReadInitialState();
            comm.Read(new List<string> { "FieldWriteEnable_Read", "Soh" });
            Until(() => Convert.ToDouble(comm.Read("FieldWriteEnable_Read").Value) == 1);

            commissioning.WriteCommissioningData(new Dictionary<string, object> { { "Speed", "fast" }, { "Soh", 7 } });
            Assert.Contains(sent, f => f.Id == 0x300 && f.Data[0] == 7);
            Assert.DoesNotContain(sent, f => f.Id == Speed);
        }

        [Fact]
        public async Task NoHeartbeatForAnotherSystemTypeOnTheCCNNetwork()
        {
            await Connect("CCN");
            Assert.DoesNotContain(sent, f => f.Id == Heartbeat);
        }
    }

    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }
}
