using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using Xunit;

namespace CommServices.Tests
{
    [CollectionDefinition("adapter", DisableParallelization = true)]
    public class AdapterCollection { }

    /// <summary>The adapter and the ECU on the bench: the registry and its stand-in adapter are process-wide.</summary>
    internal static class Bench
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static RP1210ExplorerWrapper Wire => RP1210ExplorerWrapper.Instance;

        public static IVehicleCommunicationInterface Adapter()
        {
            VCIServiceRegistry.Instance.Initialize(Dir);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            var vci = VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single();
            VCIServiceRegistry.Instance.SetActiveVCI(vci);
            return vci;
        }

        public static VCIChannelConfiguration<string, object> Channel(string mode = "NATIVE") => new VCIChannelConfiguration<string, object>
        {
            { CommonConstants.VCI_MODE_KEY_NAME, mode },
            { CommonConstants.SEND_ADDR_KEY_NAME, 0x7E0u },
            { CommonConstants.TST_PRSNT_DATA_KEY_NAME, "3E00" },
            { CommonConstants.POS_RESPONSE_DATA_KEY_NAME, "{0}7E" },
        };

        public static Controller Controller(string protocol = "CAN", IVCIChannel channel = null) => new Controller
        {
            RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = protocol,
            PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "ZENVAZA", SystemId = "ZENVAZA", VCIChannel = channel,
        };

        public static List<ICommsConfiguration> Connection() => new List<ICommsConfiguration>
        {
            new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.FR } }),
        };

        /// <summary>A small UDS ECU: DIDs (VIN and the serial number), a seed/key lock that takes the key sent after its seed unless told to refuse it, sessions and the other services it answers positively.</summary>
        public sealed class UdsEcu
        {
            public readonly Dictionary<ushort, byte[]> Dids = new Dictionary<ushort, byte[]> { { 0xF190, new byte[] { 0x56, 0x49, 0x4E } }, { 0xF18C, System.Text.Encoding.ASCII.GetBytes("ECM0001") } };
            public byte[] Seed = { 0x12, 0x34, 0x56, 0x78 };
            public bool RefusesKey;
            private bool _seedGiven;
            public byte Session = 1;
            public bool Unlocked;
            public readonly List<byte[]> Requests = new List<byte[]>();

            public byte[] Answer(uint requestId, byte[] r)
            {
                Requests.Add(r);
                if (requestId != 0x7E0) return null;
                switch (r[0])
                {
                    case 0x10: Session = r[1]; return new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 };
                    case 0x27 when r[1] % 2 == 1: _seedGiven = true; return new byte[] { 0x67, r[1] }.Concat(Unlocked ? new byte[4] : Seed).ToArray();
                    case 0x27:
                        Unlocked = _seedGiven && !RefusesKey;   // a key without a seed given first is out of sequence
                        return Unlocked ? new byte[] { 0x67, r[1] } : Negative(r, _seedGiven ? (byte)0x35 : (byte)0x24);
                    case 0x22:
                        ushort did = (ushort)(r[1] << 8 | r[2]);
                        return Dids.TryGetValue(did, out var data) ? new byte[] { 0x62, r[1], r[2] }.Concat(data).ToArray() : Negative(r, 0x31);
                    case 0x2E:
                        if (!Unlocked) return Negative(r, 0x33);
                        Dids[(ushort)(r[1] << 8 | r[2])] = r.Skip(3).ToArray();
                        return new byte[] { 0x6E, r[1], r[2] };
                    case 0x31: return new byte[] { 0x71, r[1], r[2], r[3], 0x00 };
                    case 0x3E: case 0x11: case 0x28: case 0x85: return new[] { (byte)(r[0] + 0x40), r[1] };
                    default: return Negative(r, 0x11);
                }
            }

            private static byte[] Negative(byte[] r, byte code) => new byte[] { 0x7F, r[0], code };
        }
    }
}
