using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BaseServices.Models;
using CCU1Services.Services;
using CCU1Services.Services.Comms;
using CCU1Services.Services.DTSF;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using Xunit;

// The test classes of this assembly drive the one adapter stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CCU1Services.Tests
{
    /// <summary>A CCU1 on the adapter stand-in: it holds the EVCC ID in DID F18C and answers session, security and write requests.</summary>
    public class EvccIdTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ccu1" + Guid.NewGuid().ToString("N"))).FullName;
        private byte[] evccId = Encoding.ASCII.GetBytes("WM24011");
        private readonly List<byte[]> requests = new List<byte[]>();
        private bool refuseWrite, refuseSession, refuseRead, refuseKey;
        private CCU1CommService comm;

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        private byte[] Answer(uint id, byte[] r)
        {
            requests.Add(r);
            switch (r[0])
            {
                case 0x10 when refuseSession && r[1] == 0x03: return new byte[] { 0x7F, 0x10, 0x22 };
                case 0x10: return new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 };
                case 0x27 when refuseKey: return r[1] == 0x01 ? new byte[] { 0x67, 0x01, 0x12, 0x34, 0x56, 0x78 } : new byte[] { 0x7F, 0x27, 0x35 };
                case 0x27: return new byte[] { 0x67, r[1], 0, 0, 0, 0 };
                case 0x22 when refuseRead: return new byte[] { 0x7F, 0x22, 0x31 };
                case 0x22: return r[1] == 0xF1 && r[2] == 0x8C ? new byte[] { 0x62, 0xF1, 0x8C }.Concat(evccId).ToArray() : new byte[] { 0x7F, 0x22, 0x31 };
                case 0x2E when refuseWrite: return new byte[] { 0x7F, 0x2E, 0x33 };
                case 0x2E: evccId = r.Skip(3).ToArray(); return new byte[] { 0x6E, r[1], r[2] };
                default: return new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            }
        }

        /// <summary>As the program joins the family: CommFactory's comm service on the adapter, SystemFactory's system service, its feature factory.</summary>
        private IDTSFService OpenEvccIdFeature()
        {
            RP1210ExplorerWrapper.Instance.Ecu = Answer;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new CCU1CommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "CCU1 (ZENVAZA)", SystemId = "CCU1 (ZENVAZA)", SystemType = "CCU1 (ZENVAZA)" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var system = new CCU1SystemService(comm, dir, UnitGroup.UnitGroupMetric);
            // The factory accepts one feature id, a hidden string: its placeholder is the key's number.
            var container = (IDTSFContainerService)system.GetFeatureService("2162");
            Assert.Throws<ArgumentException>(() => system.GetFeatureService("OTHER"));
            return container.GetService("DTSF_DatalogFileIDServiceImpl");
        }

        private static EVCCIDInput Input(IDTSFService feature) => feature.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.OfType<EVCCIDInput>().Single();

        private static void Send(EVCCIDInput input, string part, string version)
        {
            input.Parameters[0].Text = part;
            input.Parameters[1].Text = version;
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("yes\n\n\n"));
            try { input.SendToControllerCommand.Execute(null); }
            finally { Console.SetIn(oldIn); }
        }

        [Fact]
        public void EvccIdIsReadSplitEditedAndWrittenBack()
        {
            var input = Input(OpenEvccIdFeature());
            Assert.Equal(("WM24011", "WM", "24011"), (input.EVCCIDText, input.Parameters[0].Text, input.Parameters[1].Text));
            Send(input, "HC", "25022");
            Assert.Equal(("HC25022", "HC25022"), (Encoding.ASCII.GetString(evccId), input.EVCCIDText));   // the id shown is the one now held
            Assert.All(input.Parameters, p => Assert.Equal("HC25022", p.ValueParameter.DisplayValue));   // the cached controller value is the one written
            Assert.False(input.SendToControllerCommand.CanExecute(null));   // the fields show what the controller now holds: nothing is left to send
            Assert.Contains(requests, r => r[0] == 0x10 && r[1] == 0x03);
        }

        [Fact]
        public void AWriteOfAnUnknownIdListsItFailed()
        {
            OpenEvccIdFeature();
            Assert.Equal(new[] { "NoSuchParameter" }, new CCU1DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).Write(new Dictionary<string, object> { { "NoSuchParameter", 1 } }, ReadWriteFlags.None));
        }

        [Fact]
        public void EditingAFieldOfTheEvccIdEnablesSendToController()
        {
            var input = Input(OpenEvccIdFeature());
            Assert.False(input.SendToControllerCommand.CanExecute(null));
            input.Parameters[0].Text = "HC";
            Assert.True(input.SendToControllerCommand.CanExecute(null));
        }

        [Fact]
        public void RefusedWriteRebindsTheFieldsToTheControllerValue()
        {
            var input = Input(OpenEvccIdFeature());
            refuseWrite = true;
            Send(input, "HC", "25022");
            Assert.Equal("WM24011", Encoding.ASCII.GetString(evccId));
            Assert.Equal("WM24011", input.EVCCIDText);   // the id shown is the one the controller still holds, not the refused one
            Assert.All(input.Parameters, p => Assert.Equal("WM24011", p.ValueParameter.DisplayValue));
        }

        [Fact]
        public void EvccIdTheControllerRefusesToReadShowsThePlaceholderFields()
        {
            refuseRead = true;
            var input = Input(OpenEvccIdFeature());
            Assert.Equal(("xxxxxxx", "HC", "Serie6"), (input.EVCCIDText, input.Parameters[0].Text, input.Parameters[1].Text));
        }

        [Fact]
        public void RefusedSecurityKeyWritesNothing()
        {
            var input = Input(OpenEvccIdFeature());
            refuseKey = true;   // a seed is given, the key sent for it is refused (7F 27 35)
            Send(input, "HC", "25022");
            Assert.Contains(requests, r => r[0] == 0x27 && r[1] == 0x02);
            Assert.DoesNotContain(requests, r => r[0] == 0x2E);
        }

        private sealed class Dialogs : Applications.Core.IDialogService, Applications.Core.IDialog
        {
            public int Open;
            public Applications.Core.IDialog CreateDialog(Applications.Core.IDialogContext context) => this;
            public event EventHandler<Applications.Core.DialogResultEventArgs> ResultSet { add { } remove { } }
            public Applications.Core.DialogResult Result => Applications.Core.DialogResult.Yes;
            public void Show() => Open++;
            public Applications.Core.DialogResult ShowDialog() => Result;
            public void Close() => Open--;
            public Type PresenterType => null;
        }

        [Fact]
        public void RefusedSessionClosesTheSendProgressDialog()
        {
            var input = Input(OpenEvccIdFeature());
            var dialogs = new Dialogs();
            Applications.Core.ApplicationContext.ServiceLocator.Register<Applications.Core.IDialogService>(dialogs);
            refuseSession = true;
            try { Send(input, "HC", "25022"); }
            finally { Applications.Core.ApplicationContext.ServiceLocator.Register<Applications.Core.IDialogService>(new Applications.Core.ConsoleDialogService()); }
            Assert.Equal(0, dialogs.Open);   // the refused session closes the progress dialog the send opened
        }
    }
}
