using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Models;
using CommServices.Helper;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.J1939;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using MetadataServices.Models;
using Xunit;

namespace CommServices.Tests
{
    [Collection("adapter")]
    public class AdapterTests
    {
        [Fact]
        public void ListsTheAdaptersAndMakesOneActive()
        {
            var vci = Bench.Adapter();
            // Its default channel is typed as the active one, which the connection service's channel search looks for.
            Assert.Equal(VCIChannelType.ACTIVE_DEFAULT_CHANNEL, Assert.Single(VCIServiceRegistry.Instance.MasterVCIs.Values).DefaultChannel.ChannelProperties.VciChannelType);
            Assert.DoesNotContain(vci.SimulationChannel, vci.Channels);
            Assert.False(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.UNKNOW));
        }

        [Fact]
        public async Task ChannelExchangesRequestsWithTheEcu()
        {
            var ecu = new Bench.UdsEcu();
            Bench.Wire.Ecu = ecu.Answer;
            var channel = Bench.Adapter().DefaultChannel;
            var result = await channel.Connect(Bench.Channel());
            Assert.True(result.IsSuccess);
            Assert.Equal(new byte[] { 0x62, 0xF1, 0x90, 0x56, 0x49, 0x4E }, channel.ExecuteRawRequest(result.ConnectionID, new byte[] { 0x22, 0xF1, 0x90 }, 100));
            Assert.True(channel.Ping(result.ConnectionID));
            Bench.Wire.Ecu = (id, request) => new byte[] { 0x7F, request[0], 0x22 };
            Assert.False(channel.Ping(result.ConnectionID));
            Assert.True(channel.Disconnect(result.ConnectionID));
            Assert.False(channel.IsConnectionActive(result.ConnectionID));
            Assert.Empty(channel.ExecuteRawRequest(result.ConnectionID, new byte[] { 0x22, 0xF1, 0x90 }));
        }

        [Fact]
        public async Task FunctionalRequestReachesEachMappedEcuThroughDPDU()
        {
            Bench.Wire.Ecu = (id, request) => id == 0x7E1 ? null : new byte[] { 0x62, (byte)id };
            var channel = Bench.Adapter().DefaultChannel;
            var configuration = Bench.Channel(VCIModeValue.KPIT_DPDU.ToString());
            configuration[CommonConstants.UDS_REGEN_MAPPING_KEY_NAME] = new List<SubsystemAddressMapping>
            {
                new SubsystemAddressMapping { MappingId = 1, RequestCanId = 0x7E0 },
                new SubsystemAddressMapping { MappingId = 2, RequestCanId = 0x7E1 },
                new SubsystemAddressMapping { MappingId = 3, RequestCanId = 0x7E2 },
            };
            var result = await channel.Connect(configuration);
            var answers = channel.ExecuteFunctionalRawRequest(result.ConnectionID, new byte[] { 0x22, 0xF1, 0x90 }, 100);
            Assert.Equal(new uint[] { 1, 3 }, answers.Keys.OrderBy(k => k));
            Assert.Equal(0xE2, answers[3][1]);
            channel.Disconnect(result.ConnectionID);
        }

        [Fact]
        public async Task ConnectWithoutModeGoesNativeAndFailsOnAnUnknownProtocol()
        {
            var channel = Bench.Adapter().DefaultChannel;
            var noMode = await channel.Connect(new VCIChannelConfiguration<string, object>());
            Assert.True(noMode.IsSuccess && channel.Disconnect(noMode.ConnectionID));
            var badProtocol = Bench.Channel();
            badProtocol[CommonConstants.PROTOCOL_KEY_NAME] = "K-LINE";
            Assert.Equal(CommsErrorCode.OpenConnectionFailed, (await channel.Connect(badProtocol)).ErrorCode);
            Assert.False(channel.IsConnected);
        }
    }

    [Collection("adapter")]
    public class UdsTests
    {
        /// <summary>The program's UDS comm service (ZENVAZA's) on the shipped ZENVAZA metadata; Drive joins an I/O control as a family does.</summary>
        private sealed class EcuService : EltaNia.Services.Comms.ZenvivanUDSCommsService
        {
            public EcuService() : base(Bench.Dir, Bench.Connection()) { }
            // As a family's I/O control (e.g. the BMS contactor drive) joins it: one numeric input byte.
            public string Drive(object state) => ExecuteInputOutputControlById(new RoutineProperties
            {
                Id = "D001",
                InputArgs = new List<RoutineArg> { new RoutineArg { Name = "state", Type = RoutineArgType.BYTE_INPUT, Properties = new RoutineArgProperties { DataType = ValueDataType.ULong, BitLength = 8 } } },
            }, new Dictionary<string, ParameterValue> { { "state", new ParameterValue("state", ValueDataType.ULong, state) } });
        }

        private static async Task<EcuService> Open(Bench.UdsEcu ecu, IVCIChannel channel = null)
        {
            Bench.Wire.Ecu = ecu.Answer;
            Bench.Adapter();
            var service = new EcuService();
            Assert.True((await service.OpenConnection(Bench.Controller(channel: channel))).IsSuccess);
            return service;
        }

        [Fact]
        public async Task SwitchesSessionUnlocksKeepsAliveAndResets()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Assert.True(uds.SetSession(SessionType.Extended));
            Assert.Equal(0x03, ecu.Session);
            Assert.True(uds.EnableSecurity(SecurityAccessLevel.SolmezaDiagnostic));
            Assert.True(ecu.Unlocked);
            Assert.True(uds.EnableSecurity(SecurityAccessLevel.SolmezaDiagnostic));
            Assert.Equal(new byte[] { 0x27, 0x01 }, ecu.Requests.Last());
            Assert.True(uds.SendTesterPresent(false) && uds.PingController());
            Assert.True(uds.ExecuteCommunicationControl(0x00, 0x01) && uds.ExecuteControlDTCSettings(0x02) && uds.ECUReset(0x01));
            Assert.Equal(LanguageCode.FR, uds.LanguageCode);
            uds.CloseConnection();
            Assert.False(uds.IsConnected);
        }

        [Fact]
        public async Task WrongKeyKeepsTheEcuLocked()
        {
            var ecu = new Bench.UdsEcu();
            ecu.RefusesKey = true;
            var uds = await Open(ecu);
            Assert.False(uds.EnableSecurity(SecurityAccessLevel.Programming));
            Assert.False(ecu.Unlocked);
            Assert.Equal(new byte[] { 0x27, 0x06 }, ecu.Requests.Last().Take(2));
        }

        [Fact]
        public async Task ReadsAndWritesByIdentifier()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Assert.Equal("ECM0001", uds.Read("ECMSN").Value);
            Assert.Equal("ECM0001", uds.Read(new List<string> { "ECMSN" }).Single().Value);
            Assert.Equal("ECMSN", uds.Write("ECMSN", new ParameterValue("ECMSN", ValueDataType.String, "ECM0002")));
            Assert.Equal(0x33, uds.WriteEx(new Dictionary<string, ParameterValue> { { "ECMSN", new ParameterValue("ECMSN", ValueDataType.String, "ECM0002") } }).Single().ErrorCode);
            uds.EnableSecurity(SecurityAccessLevel.SolmezaDiagnostic);
            Assert.Equal("ECMSN", uds.Write("ECMSN", new ParameterValue("ECMSN", ValueDataType.ULong, "abc")));
            Assert.Null(uds.Write("ECMSN", new ParameterValue("ECMSN", ValueDataType.String, "ECM0002")));
            Assert.Equal("ECM0002", uds.ReadEx("ECMSN").Value.Value);
            // An unsigned value goes out as its raw count, in the byte order its read takes it.
            Assert.Null(uds.Write("APPVerInfo", new ParameterValue("APPVerInfo", ValueDataType.UNSIGNED, 300)));
            Assert.Equal(300.0, System.Convert.ToDouble(uds.Read("APPVerInfo", false).Value));
            var missing = uds.ReadEx("ENGINE_HOURS");
            Assert.Equal(Status.FAILED, missing.OperationStatus);
            Assert.Equal(0x31, missing.ErrorCode);
        }

        // The FnP screen saves its changed parameters in one write; a parameter named without '_' goes out under its DID.
        [Fact]
        public async Task GroupWriteSendsANamedParameterUnderItsDid()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            uds.EnableSecurity(SecurityAccessLevel.SolmezaDiagnostic);
            Assert.Empty(uds.Write(new Dictionary<string, ParameterValue> { { "ECMSN", new ParameterValue("ECMSN", ValueDataType.String, "ECM0002") } }));
            Assert.Equal("ECM0002", System.Text.Encoding.ASCII.GetString(ecu.Dids[0xF18C]));
        }

        // The faults screen shows a DTC's occurrence count from its extended data record (59 06 DTC status record count-hi count-lo ...).
        [Fact]
        public async Task ReadsTheOccurrenceCountOfADtc()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Bench.Wire.Ecu = (id, r) => r[0] == 0x19 ? new byte[] { 0x59, 0x06, 0x12, 0x34, 0x56, 0x08, 0x01, 0x00, 0x02, 0x00, 0x04, 0x00, 0x04 } : ecu.Answer(id, r);
            Assert.Equal(2, uds.ReadDTCExtendedDataRecordByDTCNumber(new DTCValue { Code = 0x123456 }).DTCCount);
        }

        // The shipped routine (31 01 02 03) as its id names it in the metadata.
        [Fact]
        public async Task RunsRoutinesAndReportsTheirRefusal()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Assert.True(uds.Execute("StartRoutine", new Dictionary<string, ParameterValue>()).IsSuccesful);
            Assert.Equal(new byte[] { 0x31, 0x01, 0x02, 0x03 }, ecu.Requests.Last());
            Bench.Wire.Ecu = (id, r) => new byte[] { 0x7F, 0x31, 0x22 };
            var refused = uds.Execute("StartRoutine", new Dictionary<string, ParameterValue>());
            Assert.False(refused.IsSuccesful);
            Assert.Equal(0x22, refused.ReturnCode);
            Bench.Wire.Ecu = (id, r) => new byte[0];
            Assert.False(uds.Execute("StartRoutine", new Dictionary<string, ParameterValue>()).IsSuccesful);
        }

        // A contactor drive whose value cannot be encoded sends nothing: its id comes back as failed, as for a refusal.
        [Fact]
        public async Task IoControlThatCannotBeBuiltReportsItsId()
        {
            var uds = await Open(new Bench.UdsEcu());
            Assert.Equal("D001", uds.Drive("abc"));
        }

        // The run-location check and the reflash logon rest on a refused session or seed failing (an empty seed is not "already unlocked").
        [Fact]
        public async Task RefusedSessionOrSeedFails()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Bench.Wire.Ecu = (id, r) => r[0] == 0x10 || (r[0] == 0x27 && r[1] % 2 == 1) ? new byte[] { 0x7F, r[0], 0x22 } : ecu.Answer(id, r);
            Assert.False(uds.SetSession(SessionType.Programming));
            Assert.False(uds.EnableSecurity(SecurityAccessLevel.SolmezaDiagnostic) || ecu.Unlocked);
        }

        // The faults screen tells a refused read (null) from a unit without faults (an empty list).
        [Fact]
        public async Task RefusedFaultReadsGiveNoList()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Bench.Wire.Ecu = (id, r) => r[0] == 0x19 ? new byte[] { 0x7F, 0x19, 0x31 } : ecu.Answer(id, r);
            Assert.Null(uds.ReadDTCs(0xFF));
            Assert.Null(uds.ReadFreezeFrameData(new DTCValue { Code = 0x123456 }));
        }

        // A named parameter the metadata lacks reads as nothing and sends no request.
        [Fact]
        public async Task ReadOfAParameterTheMetadataLacksSendsNothing()
        {
            var ecu = new Bench.UdsEcu();
            var uds = await Open(ecu);
            Assert.Null(uds.Read("NO_SUCH"));
            Assert.DoesNotContain(ecu.Requests, r => r[0] == 0x22);
        }

        // A contactor drive that goes out and is refused (7F 2F) comes back as failed by its id.
        [Fact]
        public async Task RefusedIoControlReportsItsId()
        {
            var uds = await Open(new Bench.UdsEcu());
            byte[] sent = null;
            Bench.Wire.Ecu = (id, r) => { sent = r; return new byte[] { 0x7F, 0x2F, 0x22 }; };
            Assert.Equal("D001", uds.Drive(1));
            Assert.Equal(new byte[] { 0x01 }, sent);
        }

        // A reflash stops on a refused download request (no block length) or a refused block.
        [Fact]
        public async Task RefusedDownloadStepsReportFailure()
        {
            var uds = await Open(new Bench.UdsEcu());
            Assert.Equal(0UL, uds.RequestDownload(0x00, 0x44, 0x8000, 0x100));
            Assert.False(uds.TransferData(1, new byte[] { 0x01, 0x02 }));
        }

        [Theory]
        [InlineData("K-LINE", false, CommsErrorCode.OpenConnectionFailed)]
        [InlineData("CAN", true, CommsErrorCode.ConnectionRequestAborted)]
        public async Task AConnectThatFailsOrIsCancelledLeavesNoLink(string protocol, bool cancelled, CommsErrorCode code)
        {
            Bench.Adapter();
            var uds = new EcuService();
            Assert.Equal(code, (await uds.OpenConnection(Bench.Controller(protocol), true, new CancellationToken(cancelled))).ErrorCode);
            Assert.False(uds.IsConnected);
        }

        // A resume that cannot reconnect (no stored settings after a close) tells the screens ResumeFail.
        [Fact]
        public async Task AResumeThatCannotReconnectReportsResumeFail()
        {
            var uds = await Open(new Bench.UdsEcu());
            uds.CloseConnection();
            var statuses = new List<ECUConnectionStatus>();
            uds.CommServiceConnectionStatusChanged += (s, e) => statuses.Add(e);
            Assert.False((await uds.ResumeConnection()).IsSuccess || uds.IsConnected);
            Assert.Equal(ECUConnectionStatus.ResumeFail, Assert.Single(statuses));
        }

        // A flash step reconnects the unit; a reconnect that fails (adapter gone) leaves the link reported down.
        [Fact]
        public async Task ARefreshThatCannotReconnectReportsTheLinkDown()
        {
            var uds = await Open(new Bench.UdsEcu());
            var statuses = new List<ECUConnectionStatus>();
            uds.CommServiceConnectionStatusChanged += (s, e) => statuses.Add(e);
            Bench.Wire.Teardown();
            try
            {
                Assert.False((await uds.RefreshConnection(true)).IsSuccess);
            }
            finally
            {
                Bench.Wire.Initialize(null);   // the adapter back for the next test
            }
            Assert.False(uds.IsConnected);
            Assert.Equal(ECUConnectionStatus.BadConnection, Assert.Single(statuses));
        }

        [Fact]
        public async Task OpensAndClosesThroughTheSimulatorChannel()
        {
            var uds = await Open(new Bench.UdsEcu(), VCIServiceRegistry.Instance.ActiveVCI?.SimulationChannel ?? Bench.Adapter().SimulationChannel);
            Assert.True(uds.IsConnected && uds.PingController());
            uds.CloseConnection();
            Assert.False(uds.Controller.VCIChannel.IsConnected);
            var aborted = await uds.Controller.VCIChannel.Connect(new VCIChannelConfiguration<string, object>(), new CancellationToken(true));
            Assert.Equal(CommsErrorCode.ConnectionRequestAborted, aborted.ErrorCode);
        }
    }

    [Collection("adapter")]
    public class FrameTests
    {
        [Fact]
        public async Task J1939RequestGetsTheTransportedAnswer()
        {
            Bench.Wire.Bus = frame => frame.Data[0] == 0xEB && frame.Data[1] == 0xFE
                ? new[] { new CANMessageWrapper { Id = 0x18FEEB00, IsExtended = true, Data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray(), Protocol = CANProtocol.J1939 } }
                : new CANMessageWrapper[0];
            Bench.Adapter();
            var j1939 = new J1939CommService(Bench.Dir, Bench.Connection());
            var received = new TaskCompletionSource<CANMessageEx>();
            j1939.MessageReceived += (s, e) => received.TrySetResult(e.Message);
            Assert.True((await j1939.OpenConnection(Bench.Controller(RP1210Channel.Protocol_J1939))).IsSuccess);
            j1939.Read(0x18EA00F9, 1, new byte[] { 0xEB, 0xFE, 0x00 });
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            var answer = new J1939Message(received.Task.Result);
            Assert.Equal(0xFEEBu, answer.PGN);
            Assert.True(received.Task.Result.IsMultiFrameData);
            j1939.CloseConnection();
        }

        private sealed class J1939PgnReader : J1939CommService
        {
            public J1939PgnReader() : base(Bench.Dir, Bench.Connection()) { }
            public void RequestPgn(int pgn, int node, int tool) => ReadParameter(pgn, node, tool);
        }

        // The J1939 service asks a PGN the same way: PF 0xEA at priority 6, to the node from the tool.
        [Fact]
        public async Task J1939PgnRequestGoesFromTheToolToTheNode()
        {
            var sent = new List<CANMessageWrapper>();
            Bench.Wire.Bus = frame => { lock (sent) sent.Add(frame); return new CANMessageWrapper[0]; };
            Bench.Adapter();
            var j1939 = new J1939PgnReader();
            Assert.True((await j1939.OpenConnection(Bench.Controller(RP1210Channel.Protocol_J1939))).IsSuccess);
            j1939.RequestPgn(0xFEEB, 0x17, 0xF9);
            j1939.CloseConnection();
            lock (sent) Assert.Equal(0x18EA17F9u, sent.Single().Id);
            Assert.Equal(new byte[] { 0xEB, 0xFE, 0x00 }, sent.Single().Data);
        }

        private sealed class PgnReader : RawCANCommService
        {
            public PgnReader() : base(Bench.Dir, Bench.Connection()) { }
            public void RequestPgn(int pgn, int node, int tool) => ReadParameter(pgn, node, tool);
        }

        // Norledor asks its PGN parameters this way (node's address, tool 0xF1): a J1939 request, PF 0xEA to the node from the tool, carrying the 3-byte PGN.
        [Fact]
        public async Task PgnRequestGoesFromTheToolToTheNode()
        {
            var sent = new List<CANMessageWrapper>();
            Bench.Wire.Bus = frame => { lock (sent) sent.Add(frame); return new CANMessageWrapper[0]; };
            Bench.Adapter();
            var can = new PgnReader();
            Assert.True((await can.OpenConnection(Bench.Controller())).IsSuccess);
            can.RequestPgn(0xFEEE, 0x00, 0xF1);
            can.CloseConnection();
            lock (sent) Assert.Equal(0x18EA00F1u, sent.Single().Id);
            Assert.Equal(new byte[] { 0xEE, 0xFE, 0x00 }, sent.Single().Data);
        }

        private sealed class FieldWriter : RawCANCommService
        {
            public FieldWriter() : base(Bench.Dir, Bench.Connection())
            {
                _canMsgFilter["256"] = new List<string> { "SPEED" };
                _parameterCache["SPEED"] = new ParameterValue { Id = "SPEED" };
            }
            protected override ParameterProperties ReadProperties(string id) => new ParameterProperties { Id = id, CANId = 0x100, StartBit = 8, BitLength = 8, ScalarMultiplier = 1 };
        }

        // A raw-CAN unit's parameter write (through DataService.Write) packs its frame's cached fields into the 8 data bytes.
        [Fact]
        public async Task AWrittenFieldGoesOutInItsFrame()
        {
            var sent = new List<CANMessageWrapper>();
            Bench.Wire.Bus = frame => { lock (sent) sent.Add(frame); return new CANMessageWrapper[0]; };
            Bench.Adapter();
            var can = new FieldWriter();
            Assert.True((await can.OpenConnection(Bench.Controller())).IsSuccess);
            can.Write(new Dictionary<string, ParameterValue> { { "SPEED", new ParameterValue { Id = "SPEED", Value = 0x12 } } });
            can.CloseConnection();
            lock (sent) Assert.Equal(new byte[] { 0, 0x12, 0, 0, 0, 0, 0, 0 }, sent.Single().Data);
        }

        [Fact]
        public async Task RawCanFramesGoOutAndComeBack()
        {
            Bench.Wire.Bus = frame => new[] { new CANMessageWrapper { Id = frame.Id + 1, Data = frame.Data.Reverse().ToArray() } };
            Bench.Adapter();
            var can = new RawCANCommService(Bench.Dir, Bench.Connection());
            var received = new TaskCompletionSource<CANMessageEx>();
            can.MessageReceived += (s, e) => received.TrySetResult(e.Message);
            Assert.True((await can.OpenConnection(Bench.Controller())).IsSuccess);
            can.Write(0x123, 0, new byte[] { 1, 2, 3 });
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            Assert.Equal(0x124u, received.Task.Result.Id);
            Assert.Equal(new byte[] { 3, 2, 1 }, received.Task.Result.Data);
            can.CloseConnection();
        }
    }

    public class PartialWriteTests
    {
        // The families write a value inside a DID by patching the cached reply (2E DID data) at StartBit + 24, as BMS and CYLADOR call it.
        [Fact]
        public void AValueInsideAByteLandsAtItsBitPosition()
        {
            Assert.Equal(0x91, ByteArrayHelper.WriteBytes(new byte[] { 0x2E, 0x01, 0x02, 0x81 }, 4 + 24, 1, new byte[] { 0x01 })[3]);
            Assert.Equal(0x85, ByteArrayHelper.WriteBytes(new byte[] { 0x2E, 0x01, 0x02, 0x81 }, 1 + 24, 2, new byte[] { 0x02 })[3]);
        }

        // A value off the byte boundary that runs into the next byte lands whole, and the bits around it stay.
        [Fact]
        public void AValueAcrossTwoBytesLandsWhole()
        {
            Assert.Equal(new byte[] { 0x2E, 0x01, 0x02, 0xBF, 0xFA }, ByteArrayHelper.WriteBytes(new byte[] { 0x2E, 0x01, 0x02, 0x0F, 0xFF }, 4 + 24, 8, new byte[] { 0xAB }));
            Assert.Equal(new byte[] { 0x2E, 0x01, 0x02, 0x3F, 0x12, 0xFF }, ByteArrayHelper.WriteBytes(new byte[] { 0x2E, 0x01, 0x02, 0x0F, 0x00, 0xFF }, 4 + 24, 12, new byte[] { 0x23, 0x01 }));
        }

        // A field off the byte boundary that runs into the next byte comes out whole: 0xAB1234 >> 4 gives 0x123 for 12 bits, 0x23 for 8.
        [Fact]
        public void AFieldAcrossTwoBytesIsReadWhole()
        {
            Assert.Equal(new byte[] { 0x23, 0x01 }, ByteArrayHelper.ExtractBytes(new byte[] { 0x34, 0x12, 0xAB }, 4, 12, ByteOrder.LittleEndian, ByteOrder.LittleEndian));
            Assert.Equal(new byte[] { 0x23 }, ByteArrayHelper.ExtractBytes(new byte[] { 0x34, 0x12, 0xAB }, 4, 8, ByteOrder.LittleEndian, ByteOrder.LittleEndian));
        }
    }

    public class ParameterValueHelperTests
    {
        // BP74E decodes an array parameter read from a node: a 2-byte element count, then the elements.
        [Fact]
        public void ArrayElementsFollowTheirCount()
        {
            var array = new ParameterProperties { Id = "A", DataType = ValueDataType.Array, Elements = new List<ParameterProperties> { new ParameterProperties { Id = "E", DataType = ValueDataType.UInt8, BitLength = 8, ScalarMultiplier = 1 } } };
            int bitIndex = 0;
            var value = new ParameterValueHelper().BuildParameterValue(new byte[] { 0x02, 0x00, 0x11, 0x22 }, array, ref bitIndex);
            Assert.Equal(new double[] { 0x11, 0x22 }, value.Elements.Select(e => System.Convert.ToDouble(e.Value)));
        }
    }

    public class SdoTests
    {
        private readonly CANOpenCommandByteHelper helper = new CANOpenCommandByteHelper();

        [Fact]
        public void EncodesRequestsAndDecodesResponses()
        {
            Assert.Equal(0x2B, helper.EncodeSDOCommandByte(new CommandByteData { CommandSpecifier = SDOCommandSpecifier.DownloadRequest, IsExpedited = true, IsSizeIndicated = true, BytesCount = 2 }));
            Assert.Equal(0x15, helper.EncodeSDOCommandByte(new CommandByteData { CommandSpecifier = SDOCommandSpecifier.DownloadSegmentRequest, ToggleBit = true, IsLastSegment = true, BytesCount = 5 }));
            var upload = helper.DecodeCommandByte(0x4F);
            Assert.True(upload.CommandSpecifier == SDOCommandSpecifier.UploadResponse && upload.IsExpedited && upload.BytesCount == 1);
            var segment = helper.DecodeCommandByte(0x0B);
            Assert.True(segment.CommandSpecifier == SDOCommandSpecifier.UploadSegmentResponse && segment.IsLastSegment && segment.BytesCount == 2);
        }

        [Fact]
        public void ReceivedFramesDecodeAsSdoAndHeartbeat()
        {
            var sdo = new CANOpenMessage(new CANMessageEx(0x585, new byte[] { 0x43, 0x18, 0x10, 0x01, 0x78, 0x56, 0x34, 0x12 }));
            Assert.True(sdo.NodeId == 5 && sdo.IsServiceDataObject && sdo.Index == 0x1018 && sdo.SubIndex == 1);
            Assert.Equal(CANOpenCommandSpecifier.SDOExpeditedUpload, sdo.CommandSpecifier);
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, sdo.Payload);
            Assert.Equal(CANOpenDeviceState.Operational, new CANOpenMessage(new CANMessageEx(0x705, new byte[] { 0x05 })).DeviceState);
        }

        [Fact]
        public void AbortAndUnknownBlockStepsDecodeToNothing()
        {
            Assert.Null(helper.DecodeCommandByte(0x80));
            Assert.Null(helper.DecodeCommandByte(0xA3));
        }
    }
}
