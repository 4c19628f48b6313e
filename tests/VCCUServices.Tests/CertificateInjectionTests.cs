using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using TorlalorCommonComponents.CertificationInjectionCommon;
using VCCUServices.Services;
using VCCUServices.Services.Comms;
using VCCUServices.Services.Features.DTSF;
using Xunit;

namespace VCCUServices.Tests
{
    /// <summary>A VCCU on the adapter stand-in, reached as the program joins it: comm service, system service, DTSF container, certificate feature.</summary>
    [Collection("settings")]
    public class CertificateInjectionTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vccu" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> requests = new List<byte[]>();
        private bool refuseReset;
        private Func<byte[], byte[]> refuse = r => null;
        private VCCUCommService comm;

        // The setting that points the certificate web service at this machine (its address in the program is a hidden string).
        public CertificateInjectionTests() => Environment.SetEnvironmentVariable("DIGITAL_SERVICES_URL", "http://127.0.0.1:9");

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        private byte[] Answer(uint id, byte[] r)
        {
            requests.Add(r);
            if (refuse(r) is byte[] refusal) return refusal;
            if (r[0] == 0x11 && refuseReset) return new byte[] { 0x7F, 0x11, 0x22 };
            if (r[0] == 0x22) return r[1] == 0xF1 && r[2] == 0xA0 ? new byte[] { 0x62, r[1], r[2], 0, 0, 0, 7 } : new byte[] { 0x62, r[1], r[2], 7 };
            return r[0] == 0x10 ? new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 } : new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
        }

        private IxdalinCCU OpenCertificateInput()
        {
            RP1210ExplorerWrapper.Instance.Ecu = Answer;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new VCCUCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "VCCU", SystemId = "VCCU", SystemType = "VCCU" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            // The id and cast of the special features screen (SpecialFeaturesViewModel), the only screen a VCCU enables.
            var container = (IDTSFContainerService)new VCCUSystemService(comm, dir, UnitGroup.UnitGroupMetric).GetFeatureService("SPECIALFEATURES");
            return container.GetService(Assert.Single(container.GetAvailableDTSFs()).Id).ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs.OfType<IxdalinCCU>().Single();
        }

        private static Notification RunUntilDone(Action command)
        {
            var done = new TaskCompletionSource<Notification>();
            EventHandler<Notification> handler = (s, n) => { if (n.Index == 1) done.TrySetResult(n); };
            NotificationsManager.Instance.NotificationRaised += handler;
            try
            {
                command();
                Assert.True(done.Task.Wait(20000));
                return done.Task.Result;
            }
            finally { NotificationsManager.Instance.NotificationRaised -= handler; }
        }

        [Fact]
        public void FactoryResetResetsTheUnitAndReportsTheOutcome()
        {
            var input = OpenCertificateInput();
            Assert.EndsWith("PASS", RunUntilDone(() => input.FactoryResetCommand.Execute(null)).Value);
            Assert.Contains(requests, r => r[0] == 0x11 && r[1] == 0x01);
            refuseReset = true;
            comm.OpenConnection(comm.Controller).Wait();
            Assert.EndsWith("FAIL", RunUntilDone(() => input.FactoryResetCommand.Execute(null)).Value);
        }

        /// <summary>The VCCU data service over the live link.</summary>
        private VCCUDataService Data()
        {
            OpenCertificateInput();
            var data = new VCCUDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            data.Initialize();
            return data;
        }

        [Fact]
        public void FieldReadAgainIsTakenFromTheReplyKeptForItsDid()
        {
            OpenCertificateInput();
            comm.Read("R_Cert_UnixTime", false);
            // A field named apart from its DID, read again from the reply kept for that DID.
            Assert.Equal((7L, 7), (Convert.ToInt64(comm.Read("R_Cert_UnixTime", true)?.Value), comm.ReadRawValue("R_Cert_UnixTime").Length));
        }

        [Fact]
        public void AWriteWhereAllSucceededKeepsTheWrittenValue()
        {
            var data = Data();
            Assert.Equal("7", data.Read("R_Cert_UnixTime", ReadWriteFlags.None).DisplayValue);
            Assert.Empty(data.Write(new Dictionary<string, object> { { "R_Cert_UnixTime", 9 } }, ReadWriteFlags.None));
            // The cache holds the value written.
            Assert.Equal("9", data.Read("R_Cert_UnixTime", ReadWriteFlags.UseCached).DisplayValue);
        }

        [Fact]
        public void AWriteTheUnitRefusesIsListedAndTheCacheKeepsTheValueRead()
        {
            var data = Data();
            data.Read("R_Cert_UnixTime", ReadWriteFlags.None);
            refuse = r => r[0] == 0x2E ? new byte[] { 0x7F, 0x2E, 0x31 } : null;
            Assert.Equal(new[] { "R_Cert_UnixTime" }, data.Write(new Dictionary<string, object> { { "R_Cert_UnixTime", 9 } }, ReadWriteFlags.None));
            Assert.Equal("7", data.Read("R_Cert_UnixTime", ReadWriteFlags.UseCached).DisplayValue);
        }

        [Fact]
        public void AWriteOfAnIdWithoutPropertiesListsItFailed()
        {
            Assert.Equal(new[] { "R_Cert_NoSuchField" }, Data().Write(new Dictionary<string, object> { { "R_Cert_NoSuchField", 9 } }, ReadWriteFlags.None));
        }

        [Fact]
        public void SecurityAccessWhoseKeyTheUnitRefusesIsNotGranted()
        {
            var data = Data();
            refuse = r => r[0] == 0x27 && r[1] == 0x04 ? new byte[] { 0x7F, 0x27, 0x35 } : null;
            // The certificate injection stops at "Security not Unlocked" on false.
            Assert.False(data.EnableSecurity(SecurityAccessLevel.STANDARD_LEVEL));
            Assert.Equal(new byte[] { 0x27, 0x04 }, requests.Last().Take(2));
        }

        [Theory]
        [InlineData(new byte[] { 0x7F, 0x31, 0x22 }, 0x22)]   // refused: the reply's code
        [InlineData(new byte[0], -1)]                          // no answer: no code
        public void RoutineTheUnitRefusesOrLeavesUnansweredFailsWithItsCode(byte[] reply, int code)
        {
            OpenCertificateInput();
            refuse = r => r[0] == 0x31 ? reply : null;
            var result = new VCCUDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).Execute("CommsCmd_ECCID_From_EOLRegionInfo");
            Assert.Equal((false, code), (result.IsSuccesful, result.ReturnCode));
            Assert.Equal(new byte[] { 0x31, 0x01, 0x12, 0x34 }, requests.Last());
        }

        [Fact]
        public void ParameterNamedApartFromItsDidIsReadByItsDid()
        {
            var data = Data();
            // The request names the field's DID, and the reply is kept under that DID.
            Assert.Equal("7", data.Read("R_Cert_UnixTime", ReadWriteFlags.None).DisplayValue);
            Assert.Equal(new byte[] { 0x22, 0xF1, 0xA0 }, requests.Last());
        }

        [Fact]
        public void CertificateIsNotGeneratedWithoutInternet()
        {
            Environment.SetEnvironmentVariable("INTERNET_CHECK_URIS", "http://127.0.0.1:9/");
            try
            {
                var input = OpenCertificateInput();
                input.SSN = "12345678";
                input.VSSN = "12345679";
                Assert.False(input.SendCertificateCommand.CanExecute(null));
                input.VSSN = "12345678";
                Assert.True(input.SendCertificateCommand.CanExecute(null));
                Assert.EndsWith("FAIL", RunUntilDone(() => input.SendCertificateCommand.Execute(null)).Value);
                Assert.DoesNotContain(requests, r => r[0] == 0x2E || r[0] == 0x27);
            }
            finally { Environment.SetEnvironmentVariable("INTERNET_CHECK_URIS", null); }
        }
    }
}
