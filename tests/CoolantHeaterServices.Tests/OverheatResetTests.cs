using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common;
using CoolantHeaterServices.Services;
using CoolantHeaterServices.Services.Comms;
using Diagnostics.Communications;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using Xunit;

namespace CoolantHeaterServices.Tests
{
    /// <summary>
    /// A PWM coolant heater on the adapter stand-in: UDS on its diagnostic link, and heaters that answer
    /// a J1939 request on the sub-system link with their work-state message (PGN 0x621, state in bits 56-58).
    /// </summary>
    public class OverheatResetTests : IDisposable
    {
        private const string Reset = "MODINEHEATEROVERHEATRESET";
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "heat" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> requests = new List<byte[]>();
        private byte[] heaters = { 0x44 };
        private byte heaterState = 4;
        private bool lockedForGood;
        private bool refuseClear;
        private int workStates;
        private Timer broadcast;
        private CoolantHeaterSystemService system;

        public void Dispose()
        {
            broadcast?.Dispose();
            system?.CloseService();
            RP1210ExplorerWrapper.Instance.Ecu = null;
            RP1210ExplorerWrapper.Instance.Bus = null;
        }

        private byte[] Answer(uint id, byte[] r)
        {
            requests.Add(r);
            if (r[0] == 0x14 && refuseClear) return new byte[] { 0x7F, 0x14, 0x22 };
            if (r[0] == 0x14 && !lockedForGood) heaterState = 4;
            return new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
        }

        private IEnumerable<CANMessageWrapper> Broadcast(CANMessageWrapper sent) =>
            heaters.Select(sa => new CANMessageWrapper { Id = 0x18062100u | sa, Data = new byte[] { 0, 0, 0, 0, 0, 0, 0, heaterState } }).ToList();

        private static Controller Heater(string type) => new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "Coolant Heater (PWM)", SystemId = "Coolant Heater (PWM)", SystemType = type };

        /// <summary>As the program joins the family: comm services of CommFactory, SystemFactory's system service with its J1939 sub-system link, the factory's container.</summary>
        private DTSFService OpenReset()
        {
            RP1210ExplorerWrapper.Instance.Ecu = Answer;
            RP1210ExplorerWrapper.Instance.Bus = Broadcast;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var configs = new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) };
            var comm = new CoolantHeaterCommService(dir, configs);
            var controller = Heater("Coolant Heater (PWM)");
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var j1939 = new CoolantHeaterJ1939CommService(dir, configs);
            var sub = Heater("Coolant Heater (J1939)");
            sub.VCIChannel = controller.VCIChannel;
            Assert.True(j1939.OpenConnection(sub, false).Result.IsSuccess);
            system = new CoolantHeaterSystemService(comm, dir, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService> { { "Key_J1939_CommService", j1939 } }).IsSuccess);
            // Counted after the data service has taken each work-state message (its handler is attached first).
            j1939.MessageReceived += (s, m) => Interlocked.Increment(ref workStates);
            var container = (IDTSFContainerService)system.GetFeatureService("SPECIALFEATURES");
            Assert.Contains(container.GetAvailableDTSFs(), f => f.Id == Reset);
            Assert.Throws<ArgumentException>(() => system.GetFeatureService("OTHER"));
            // The heaters report their work state every 200 ms (here: on a request the stand-in bus answers).
            broadcast = new Timer(_ => j1939.Read(0x18EA4400, 0, new byte[] { 0x21, 0x06, 0x00 }), null, 0, 200);
            return (DTSFService)container.GetService(Reset);
        }

        private static string ResetAndWait(DTSFService reset, DTSFInput button)
        {
            var status = reset.ReadInitialState().Sections.OfType<DTSFStatusSection>().Single();
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("\n\n"));
            try { button.PerformActionCommand.Execute(null); }
            finally { Console.SetIn(oldIn); }
            for (int i = 0; i < 100 && !status.Status.Contains("COOLANT_HEATER_RESET_"); i++) Thread.Sleep(100);
            return status.Status;
        }

        private static DTSFInput Button(DTSFService reset) => reset.ReadInitialState().Sections.OfType<DTSFFooterSection>().Single().Items.Single();

        [Fact]
        public void OverheatResetClearsFaultsAndJudgesTheHeatersNewState()
        {
            heaterState = 3;
            var reset = OpenReset();
            var button = Button(reset);
            for (int i = 0; i < 50 && workStates == 0; i++) Thread.Sleep(100);
            Assert.True(button.PerformActionCommand.CanExecute(null));
            Assert.Contains("COOLANT_HEATER_RESET_SUCCESSFUL", ResetAndWait(reset, button));
            Assert.Contains(requests, r => r[0] == 0x14);
        }

        [Fact]
        public void HeaterStillLockedAfterTheClearFailsTheReset()
        {
            heaterState = 3;
            lockedForGood = true;
            var reset = OpenReset();
            for (int i = 0; i < 50 && workStates == 0; i++) Thread.Sleep(100);
            Assert.Contains("COOLANT_HEATER_RESET_FAILED", ResetAndWait(reset, Button(reset)));
        }

        [Theory]
        [InlineData(true, 1)]   // the heater refuses the fault-code clear
        [InlineData(false, 0)]  // no heater reports its work state
        public void ResetFailsWhenTheClearIsRefusedOrNoHeaterIsSeen(bool refused, int heaterCount)
        {
            refuseClear = refused;
            heaters = heaters.Take(heaterCount).ToArray();
            var reset = OpenReset();
            for (int i = 0; i < 50 && workStates < heaterCount; i++) Thread.Sleep(100);
            Assert.Contains("COOLANT_HEATER_RESET_FAILED", ResetAndWait(reset, Button(reset)));
        }

        [Fact]
        public void SecondHeaterStillBlocksTheResetWhenTheScreenIsOpenedAgain()
        {
            // The first screen stops the heater monitoring when it sees two heaters; the screen opened again starts it anew.
            heaters = new byte[] { 0x44, 0x45 };
            var first = Button(OpenReset());
            for (int i = 0; i < 50 && first.PerformActionCommand.CanExecute(null); i++) Thread.Sleep(100);
            Assert.False(first.PerformActionCommand.CanExecute(null));
            Thread.Sleep(1500);
            var button = Button((DTSFService)((IDTSFContainerService)system.GetFeatureService("SPECIALFEATURES")).GetService(Reset));
            for (int i = 0; i < 50 && button.PerformActionCommand.CanExecute(null); i++) Thread.Sleep(100);
            Assert.False(button.PerformActionCommand.CanExecute(null));
        }
    }
}
