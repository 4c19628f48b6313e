using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using GTIS5Services.Services.Comms;
using Xunit;

namespace GTIS5Services.Tests
{
    /// <summary>
    /// GTIS5CommService over the adapter stand-in, with a small ECU behind it.
    /// </summary>
    public class AdapterTests
    {
        internal static GTIS5CommService Open(Func<byte[], byte[]> ecu, List<byte[]> requests, string dir = null)
        {
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => { requests.Add(r); return r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : ecu(r); };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new GTIS5CommService(dir ?? AppDomain.CurrentDomain.BaseDirectory, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
            });
            var opened = comm.OpenConnection(new Controller
            {
                RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN",
                PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "GTIS5", SystemId = "GTIS5_LORNETIA",
            }, false).Result;
            Assert.True(opened.IsSuccess, opened.ErrorCode.ToString());
            return comm;
        }

        [Fact]
        public void DtcsAreDecodedAsJ1939SpnAndFmi()
        {
            var requests = new List<byte[]>();
            // SPN 0x5A5A5 (low, middle, top three bits) with FMI 3, then a partial record.
            var comm = Open(r => r[0] == 0x19 ? new byte[] { 0x59, 0x02, 0xFF, 0xA5, 0xA5, 0xA3, 0x09, 0x01 } : null, requests);
            var dtc = comm.ReadDTCs(0xFF).Single();
            Assert.Equal((0x5A5A5u, (byte)3), (dtc.SPN, dtc.FMI));
            Assert.Equal(new byte[] { 0x19, 0x02, 0xFF }, requests.Last());
            comm.CloseConnection();
            Assert.Null(Open(r => new byte[] { 0x7F, r[0], 0x31 }, requests).ReadDTCs(0xFF));
        }

        [Fact]
        public void WriteCalibrationAsksForItsOwnSeed()
        {
            var requests = new List<byte[]>();
            // The controller answers a zero seed: it is unlocked already, so no key is sent.
            var comm = Open(r => r[0] == 0x27 ? new byte[] { 0x67, r[1], 0, 0, 0, 0 } : null, requests);
            Assert.True(comm.EnableSecurity(SecurityAccessLevel.WriteCalibration));
            Assert.Equal(new byte[] { 0x27, 0x07 }, requests.Last());
            Assert.True(comm.EnableSecurity(SecurityAccessLevel.Programming));
            Assert.Equal(new byte[] { 0x27, 0x61 }, requests.Last());
        }
    }
}
