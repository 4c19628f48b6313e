using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services.Connection;
using BraviMex.Models;
using BraviMex.Services;
using BraviMex.Services.Comms;
using BraviMex.Services.Feature;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.RawCAN;
using CommServices.Services.Comms;
using Common;
using Diagnostics.Communications;
using FendeDex.Services;
using FendeDex.Services.Feature;
using TorveTro.Services;
using TorveTro.Services.Feature;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The controller dashboards one step below their view models: the systems as the connection service
    // lists and connects them, and the calls the dashboards' handlers make, with their ids and casts.
    [Collection("App")]
    public class ControllerDashboardTests
    {
        private readonly ConcurrentQueue<CANMessageWrapper> sent = new ConcurrentQueue<CANMessageWrapper>();

        internal static IConnectionService Start(out string dir)
        {
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-ctrl-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : null;
            return connection;
        }

        // Connects the family's system as the connection service lists it, the adapter's bus answering through bus; args as the
        // dashboard's configurator sets them.
        internal static async Task<IVehicleSystem> ConnectListed(string systemType, Func<CANMessageWrapper, CANMessageWrapper[]> bus, Dictionary<string, string> args)
        {
            IConnectionService connection = Start(out _);
            RP1210ExplorerWrapper.Instance.Bus = bus;
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.CAN).Single(s => s.Controller.SystemType == systemType);
            system.Controller.AdditionalArgs = args;
            var result = await connection.ConnectSystemAsync(system, false);
            Assert.True(result.IsSuccess, "" + result.ErrorCode);
            return system;
        }

        private Task<IVehicleSystem> Connect(string systemType, Dictionary<string, string> args) =>
            ConnectListed(systemType, frame => { sent.Enqueue(frame); return frame.Id == 0x100 ? new[] { new CANMessageWrapper { Id = 0x100, Data = new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 } } } : new CANMessageWrapper[0]; }, args);

        private bool Sent(uint id, params byte[] data)
        {
            for (int i = 0; i < 100 && !sent.Any(f => f.Id == id && f.Data.Take(data.Length).SequenceEqual(data)); i++) Thread.Sleep(50);
            return sent.Any(f => f.Id == id && f.Data.Take(data.Length).SequenceEqual(data));
        }

        // NorledorDashBoardViewModel's commissioning tab: NorledorService's feature list and cast, the tab's
        // initial read, the selected tab's monitoring, and CommissioningTabViewModel's write of an edited value.
        [Fact]
        public async Task NorledorCommissioningTabWritesThroughTheConnectedSystem()
        {
            IVehicleSystem system = await Connect(ControllerViewModelFactoryName("NORLEDOR"), null);
            var feature = system.SystemService.GetSupportedFeatures().Single(f => f.Id == "COMMISSIONING");
            var service = (NorledorFeatureService)(system.SystemService.GetFeatureService(feature.Id) as INorledorFeatureService);
            Assert.Equal("Speed", service.ReadInitialState().Sections.Single().Rows[1].ValueParameter.ID);
            service.StartMonitoring();
            try
            {
                for (int i = 0; i < 50 && !sent.Any(f => f.Id == 0x200); i++, Thread.Sleep(100))
                    (service as CommissioningService).WriteCommissioningData(new Dictionary<string, object> { { "Speed", 42 } });
                Assert.True(Sent(0x200, 42));
            }
            finally { service.StopMonitoring(); }
        }

        // GalrotecDashboardViewModel's tab for the listed feature id, its service through GalrotecService:
        // ServiceTabViewModel's reset of the latched alarms.
        [Fact]
        public async Task GalrotecServiceTabOfTheConnectedDashboardResetsTheLatchedAlarmsAndFault()
        {
            IVehicleSystem system = await Connect(ControllerViewModelFactoryName("GALROTEC"), null);
            var tab = (ServiceTabService)system.SystemService.GetFeatureService(system.SystemService.GetSupportedFeatures().Single(f => f.Id == "SERVICE").Id);
            tab.ReadInitialState();
            tab.ResetLatchedAlarmsAndFault();
            Assert.True(Sent(0xF0, 0x0F, 1, 1));
        }

        private sealed class Dialogs : IDialogService, IDialog
        {
            public readonly List<IDialogContext> Contexts = new List<IDialogContext>();
            public IDialog CreateDialog(IDialogContext context) { Contexts.Add(context); return this; }
            public event EventHandler<DialogResultEventArgs> ResultSet { add { } remove { } }
            public DialogResult Result => DialogResult.OK;
            public void Show() { }
            public DialogResult ShowDialog() => Result;
            public void Close() { }
            public Type PresenterType => null;
        }

        // BP74E, on the adapter stand-in as a CANopen pack (node 5 sends heartbeats and answers SDO requests): the controller as
        // BP74EControllerConnectionConfigurator sets it for the active network, BP74ENetworkViewModel.Load's tab for the
        // library-info feature, and its extract-pack-data button asking the registered dialog service for the dialog that
        // ZenvivanDialogService picks by the context's name.
        [Fact]
        public async Task BP74ELibraryInfoButtonOpensTheExtractPackDataDialog()
        {
            var dialogs = new Dialogs();
            ApplicationContext.ServiceLocator.Register<IDialogService>(dialogs);
            Start(out string dir);
            string type = ControllerViewModelFactoryName("BP74E");
            RP1210ExplorerWrapper.Instance.Unprompted = () => new[] { new CANMessageWrapper { Id = 0x705, Data = new byte[] { 5 } } };
            RP1210ExplorerWrapper.Instance.Bus = f => f.Id != 0x605 ? new CANMessageWrapper[0]
                : new[] { new CANMessageWrapper { Id = 0x585, Data = new byte[] { (byte)(f.Data[0] == 0x40 ? 0x43 : 0x60) }.Concat(f.Data.Skip(1).Take(3)).Concat(new byte[4]).ToArray() } };
            var controller = new Controller { SystemType = type, SystemId = type, SystemCategory = type, BaudRate = RP1210Channel.Baud_250K,
                AdditionalArgs = new Dictionary<string, string> { { EvsaNia.ViewModels.BP74EControllerAdditionalsArgs.DLChannel, EvsaNia.ViewModels.BP74ENetwork.DL3.ToString() } } };
            var comm = (RawCANCommService)BP74ECommService.GetCommService(controller, dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True((await comm.OpenConnection(controller)).IsSuccess);
            var system = new BP74ESystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            try
            {
                var service = system.GetFeatureService(system.GetSupportedFeatures().Single(f => f.Id == "BP74E_DL5INFO_SVC").Id) as IBP74EFeatureService;
                var buttons = service.ReadInitialState().Sections[0].Rows.OfType<BP74EFeatureArrayRow>().Single().Items.OfType<BP74EArrayButtonItem>().ToList();
                Assert.True(BP74EDashboardTests.Listed(system, 5));
                buttons[1].PerformActionCommand.Execute(null);
                // The dialog lists the pack's node (the one sending heartbeats) to extract from.
                Assert.Equal(5, ((ExtractPackDataDialogContext)dialogs.Contexts.Single()).Rows.Single().Node.Id);
            }
            finally { system.CloseService(); RP1210ExplorerWrapper.Instance.Unprompted = null; }
        }

        private static string ControllerViewModelFactoryName(string name) =>
            (string)typeof(StartupServices).Assembly.GetType("EvsaNia.ViewModels.ControllerViewModelFactory").GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue();
    }
}
