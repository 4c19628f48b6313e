using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BraviMex;
using BraviMex.Models;
using BraviMex.Services;
using BraviMex.Services.Comms;
using BraviMex.Services.Feature;
using Common;
using Common.Exceptions;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using Diagnostics.Communications;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The BP74E dashboard one step below its view models: a pack on the adapter stand-in (one CANopen node on DL3 that sends
    // heartbeats and keeps the objects SDO requests write), connected as ControllerDashboardTests connects it, and the calls
    // that BP74ENetworkViewModel.Load's tabs and their buttons make.
    [Collection("App")]
    public class BP74EDashboardTests : IDisposable
    {
        private readonly ConcurrentQueue<CANMessageWrapper> sent = new ConcurrentQueue<CANMessageWrapper>();
        private readonly ConcurrentDictionary<int, byte[]> objects = new ConcurrentDictionary<int, byte[]>();
        private readonly Dialogs dialogs = new Dialogs();
        private string dir;
        private BP74ESystemService system;

        public void Dispose() { system?.CloseService(); RP1210ExplorerWrapper.Instance.Unprompted = null; }

        private void Connect(byte node)
        {
            ApplicationContext.ServiceLocator.Register<IDialogService>(dialogs);
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-bp74e-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            var connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            const string type = "BP 74E";
            RP1210ExplorerWrapper.Instance.Unprompted = () => new[] { new CANMessageWrapper { Id = 0x700u + node, Data = new byte[] { 5 } } };
            RP1210ExplorerWrapper.Instance.Bus = f =>
            {
                sent.Enqueue(f);
                if (f.Id != 0x600u + node) return new CANMessageWrapper[0];
                int index = f.Data[2] << 8 | f.Data[1];
                if (f.Data[0] != 0x40) objects[index] = f.Data.Skip(4).Take(4).ToArray();
                byte[] value = f.Data[0] == 0x40 ? objects.GetOrAdd(index, new byte[4]) : new byte[4];
                return new[] { new CANMessageWrapper { Id = 0x580u + node, Data = new byte[] { (byte)(f.Data[0] == 0x40 ? 0x43 : 0x60) }.Concat(f.Data.Skip(1).Take(3)).Concat(value).ToArray() } };
            };
            var controller = new Controller { SystemType = type, SystemId = type, SystemCategory = type, BaudRate = RP1210Channel.Baud_250K,
                AdditionalArgs = new Dictionary<string, string> { { EvsaNia.ViewModels.BP74EControllerAdditionalsArgs.DLChannel, EvsaNia.ViewModels.BP74ENetwork.DL3.ToString() } } };
            var comm = (RawCANCommService)BP74ECommService.GetCommService(controller, dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            system = new BP74ESystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
        }

        // BP74ENetworkViewModel.Load: the tab's service for a supported feature, as the view model casts it.
        private IBP74EFeatureService Tab(string id) => system.GetFeatureService(system.GetSupportedFeatures().Single(f => f.Id == id).Id) as IBP74EFeatureService;

        private static bool Until(Func<bool> done) { for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50); return done(); }

        // Until BP74EDataService lists the node (the pack's heartbeat adds it to NodesCache, whose nodes the library-info dialogs offer).
        internal static bool Listed(BP74ESystemService system, byte node)
        {
            object data = typeof(SystemService).GetField("_dataService", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
            return Until(() => ((IReadOnlyDictionary<byte, BP74ENode>)data.GetType().GetProperty("NodesCache").GetValue(data)).ContainsKey(node));
        }

        // The library-info tab's serial-number button: the dialog context that ZenvivanDialogService turns into
        // ChangeSerialNumberDialogViewModel, whose OK runs the context's ChangeSerialNumberCommand for the edited rows.
        [Fact]
        public void SerialNumberButtonWritesTheProposedSerialNumberToTheNode()
        {
            Connect(5);
            Assert.True(Listed(system, 5));
            var buttons = Tab("BP74E_DL5INFO_SVC").ReadInitialState().Sections[0].Rows.OfType<BP74EFeatureArrayRow>().Single().Items.OfType<BP74EArrayButtonItem>().ToList();
            buttons[0].PerformActionCommand.Execute(null);
            var context = (BP74ESerialNumbersUpdateContext)dialogs.Contexts.Single();
            var row = context.Rows.Single(r => r.Node.Id == 5);
            foreach (string typed in new[] { "A", "A1" }) row.ProposedSerialNumber = typed; // as a text box sets it, key by key
            Assert.True(context.ChangeSerialNumberCommand.CanExecute(null));
            context.ChangeSerialNumberCommand.Execute(null);
            Assert.True(Until(() => row.WriteStatus != ""));
            Assert.Equal(LanguageResourceKeys.PDUSERIALNUMBERSUCCESSWRITE, row.WriteStatus);
            Assert.Equal(new byte[] { (byte)'A', (byte)'1' }, objects[0x2102].Take(2));
        }

        // BP74ELogGraphViewModel: StartStopLoggingCommand with a rate from the offered list and the tab's network logs the network's
        // parameters (read from the pack) until the second press; OpenLogsCommand shows the log file picked in the dialog.
        [Fact]
        public void LogGraphLogsTheNetworksParametersAndOpensThePickedLog()
        {
            Connect(5);
            var tab = (IBP74ELogGraphService)Tab("BP74E_LOGGRAPH_SVC");
            string rate = tab.GetSampleRateList()[0], network = EvsaNia.ViewModels.BP74ENetwork.DL3.ToString();
            objects[0x2000] = new byte[] { 7, 0, 0, 0 };
            Assert.True(tab.StartStopLogging(rate, network));
            Assert.True(Until(() => sent.Count(f => f.Id == 0x605 && f.Data[0] == 0x40 && f.Data[1] == 0x00 && f.Data[2] == 0x20) > 1));
            // A log picked while logging takes the rows from then on: the time and the network's SOC value.
            string picked = dialogs.FileName = Path.Combine(dir, "picked.log");
            tab.OpenLogFolder();
            Assert.True(Until(() => File.Exists(picked) && new FileInfo(picked).Length > 0));
            Assert.False(tab.StartStopLogging(rate, network));
            Assert.Matches(@"^\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d,7,$", File.ReadAllLines(picked)[0]);
        }

        // BP74EAppUpdateViewModel: the tab's state and the target it switches its steps on (the BMC, node 100, running its application,
        // so the initialization step shows), and that step's RebootIntoBootloaderCommand asking the node to reboot into boot mode.
        [Fact]
        public void ApplicationUpdateTargetsTheBmcAndAsksItToRebootIntoItsBootloader()
        {
            Connect(100);
            var tab = (IDL5FWUpdateService)Tab("BP74E_FWUpdate_SVC");
            Assert.NotEmpty(((BP74EFWUpdateFeature)tab.ReadInitialState()).BMCStatusRow.Columns);
            Assert.Equal((100, NodeSelectionMode.Single), (tab.Target.Id, tab.BMCSelectionMode));
            Assert.True(Until(() => tab.Target.ExecutionMode == NodeExecutionMode.Application));
            tab.RebootIntoBootloaderAsync();
            Assert.True(Until(() => sent.Any(f => f.Id == 0x664 && f.Data.Take(5).SequenceEqual(new byte[] { 0x2F, 0x51, 0x1F, 0x01, 0x00 }))));
        }

        // The library-info tab's apply-pack-data button: the dialog context that BP74EApplyPackDataDialogViewModel wraps; its OK runs
        // ApplyPackDataCommand on the selected node (whose metadata version it reads), and a picked file that is no pack-data file is
        // the error the view model reports as such.
        [Fact]
        public void ApplyPackDataButtonReportsAFileThatIsNoPackData()
        {
            objects[0x2103] = new byte[] { (byte)'8', (byte)'.', (byte)'1', 0 };
            Connect(5);
            Assert.True(Listed(system, 5));
            Tab("BP74E_DL5INFO_SVC").ReadInitialState().Sections[0].Rows.OfType<BP74EFeatureArrayRow>().Single().Items.OfType<BP74EArrayButtonItem>().ElementAt(2).PerformActionCommand.Execute(null);
            var context = (ApplyPackDataDialogContext)dialogs.Contexts.Single();
            context.SelectedRow = context.Rows.Single(r => r.Node.Id == 5);
            Assert.True(context.ApplyPackDataCommand.CanExecute(null));
            var errors = new ConcurrentQueue<DiagnosticErrorCodes>();
            context.ErrorOccurred += (_, e) => errors.Enqueue(e);
            File.WriteAllText(dialogs.FileName = Path.Combine(dir, "pack.txt"), "x");
            context.ApplyPackDataCommand.Execute(null);
            Assert.True(Until(() => errors.Any()));
            Assert.Equal((DiagnosticErrorCodes)ErrorCodes.BP74EInvalidPackDataFile, errors.Single());
        }

        private sealed class Dialogs : IDialogService, IDialog
        {
            public readonly List<IDialogContext> Contexts = new List<IDialogContext>();
            public string FileName;
            public IDialog CreateDialog(IDialogContext context)
            {
                if (context is FileDialogContext file) file.FileName = FileName; else if (context is BP74ESerialNumbersUpdateContext || context is ApplyPackDataDialogContext) Contexts.Add(context);
                return this;
            }
            public event EventHandler<DialogResultEventArgs> ResultSet { add { } remove { } }
            public DialogResult Result => DialogResult.OK;
            public void Show() { }
            public DialogResult ShowDialog() => Result;
            public void Close() { }
            public Type PresenterType => null;
        }
    }
}
