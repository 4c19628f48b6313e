/*
 * Wraps a CANopen communication service for one node and turns parameter reads, parameter writes,
 * firmware block transfers and a diagnostic-session handshake into SDO frames, then routes
 * received frames back to the request that is waiting for them. Each outgoing request is stored as
 * an SDORequest in a concurrent dictionary under a string key built from
 * LE4PConstants.ModelDescription, and the caller waits on that request's ResetEvent.
 * OnMessageReceived decodes each reply and either sends the next segment or fills in Rsponse,
 * removes the entry and sets the event. Segmented and block transfers keep their progress in
 * shared fields (_currentSdoRequest, _sendData, _segmentIndex, _isSDOWrite, _blockTransfer), which
 * are reset together when a transfer completes or aborts. Once the handshake grants access, a 750
 * ms timer sends a keep-alive frame until ExitDiagnosticSession stops it, and PDO payloads are
 * cached per function code.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Applications.Core;
using Torlalor.Utils;
using Torlalor.Utilities;
using BraviMex.Models;
using Timer = System.Timers.Timer;
using Common;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using CommServices.Helper;

#endregion Using Directives

namespace BraviMex.Services.Comms
{
    /// <summary>
    /// There is one instance per node ID. The MCU type worked out in the constructor decides
    /// whether the write-mode commands are sent and whether the extra pauses between block frames
    /// apply.
    /// </summary>
    internal class CANOpenTransport
    {
        #region - Private Fields -

        /// <summary>
        /// Every outgoing frame goes through this service. The constructor also tests whether it is
        /// a BP74ECANOpenCommService so that it can read its channel.
        /// </summary>
        private readonly IBP74ECANOpenCommService _canService;
        /// <summary>
        /// Holds pending requests by key. AddOrUpdate replaces any pending entry that has the same
        /// key, so a reply then completes only the newer request.
        /// </summary>
        private readonly ConcurrentDictionary<string, SDORequest> _sessions;
        /// <summary>
        /// Holds the four keys returned by DiagnosticSession.GetSessionKey, filled when the
        /// subindex-1 identity frame arrives. processDiagnosticSessionResponse reads elements 1 to
        /// 3, so this array must already be filled before any 0x2510 acknowledgement for subindex 2
        /// or higher comes in.
        /// </summary>
        private uint[] _seedKeys;
        private readonly byte _nodeID;
        /// <summary>
        /// Drives SessionAliveCommandSequence. It is created stopped and is only started when the
        /// handshake reports access granted.
        /// </summary>
        private readonly Timer _timerSessionAlive;
        /// <summary>
        /// Holds the executing assembly's version. Its four parts are cast to byte when the
        /// DiagnosticSession is built, so only the low eight bits of each part are used.
        /// </summary>
        private static readonly Version DDID_Version = Assembly.GetExecutingAssembly().GetName().Version;
        /// <summary>
        /// Passed to DiagnosticSessionsManager.Init on every constructor call.
        /// </summary>
        private static readonly uint[] _SEED_SET = { 0x00000000u, 0x00000000u, 0x00000000u, 0x00000000u };
        /// <summary>
        /// Keeps the last received data per PDO function code. A new frame with the same code
        /// replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<CANOpenFunctionCode, byte[]> _mcuPdoValues;
        /// <summary>
        /// Holds the outgoing bytes of the current segmented or block download, or the bytes
        /// gathered so far during a segmented upload. It is null again after a transfer completes
        /// or aborts.
        /// </summary>
        private List<byte> _sendData;
        /// <summary>
        /// Stays true while a multi-frame transfer (segmented download, block download or segmented
        /// upload) is running. The segment and block handlers ignore replies while it is false, and
        /// an expedited write acknowledgement is treated as completion only while it is false.
        /// </summary>
        private bool _isSDOWrite;
        /// <summary>
        /// Selects block segmentation. sendBlockSegment runs only while this is true, and
        /// sendDownloadSegmentRequest refuses to run while it is true. It is cleared once the CRC
        /// frame has been sent.
        /// </summary>
        private bool _blockTransfer;
        /// <summary>
        /// Offset in _sendData of the next byte to send. Each full segment advances it by 7, and
        /// the last segment sets it to _sendData.Count.
        /// </summary>
        private int _segmentIndex;
        /// <summary>
        /// The single request whose multi-frame replies are being tracked. Each new AddSDORequest
        /// or addSDORequestEx call overwrites it, and the abort paths clear it.
        /// </summary>
        private SDORequest _currentSdoRequest;
        /// <summary>
        /// Derived in the constructor from the channel and node ID. PMU nodes receive the 0x6090
        /// write-mode commands and an extra 2 ms pause between block frames.
        /// </summary>
        private readonly MCUType _mcuType;
        private readonly CANOpenCommandByteHelper _commandByteHelper;
        /// <summary>
        /// The CRC passed to AddReflashFWRequest. It is sent as two bytes in the end-of-block
        /// frame.
        /// </summary>
        private ushort _crcSum;

        #endregion - Private Fields -

        #region - Properties -

        /// <summary>
        /// Set to Unknown at the start of EnterDiagnosticSession and then updated from the outcome
        /// code or abort frame that the node sends back.
        /// </summary>
        public DiagnosticSessionStatus DiagnosticSessionStatus { get; private set; }

        /// <summary>
        /// Reset when a handshake starts and set when the node reports an outcome on subindex 2 of
        /// 0x2210. EnterDiagnosticSession blocks on it for up to 5 s.
        /// </summary>
        public ManualResetEvent SessionHandShakeResetEvent { get; set; }

        #endregion - Properties -

        #region - Class Constructors -

        /// <summary>
        /// This constructor is used to create CAN Transport instance
        /// </summary>
        /// <param name="id"> Node ID</param>
        /// <param name="commService"> Communication Service</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANOpenTransport(byte id, IBP74ECANOpenCommService commService)
        {
            _mcuPdoValues = new Dictionary<CANOpenFunctionCode, byte[]>();
            _nodeID = id;
            _canService = commService;
            _sessions = new ConcurrentDictionary<string, SDORequest>();
            DiagnosticSessionStatus = DiagnosticSessionStatus.Unknown;
            // Starts unsignalled, so the first EnterDiagnosticSession waits until an outcome
            // arrives.
            SessionHandShakeResetEvent = new ManualResetEvent(false);
            // System.Timers.Timer repeats by default, so once started it fires every 750 ms on a
            // thread-pool thread until stopped.
            _timerSessionAlive = new Timer(750);
            _timerSessionAlive.Elapsed += SessionAliveCommandSequence;
            _commandByteHelper = new CANOpenCommandByteHelper();
            // Runs on every construction, so each new transport re-initialises the shared manager
            // with the class-wide seed set.
            DiagnosticSessionsManager.Init(_SEED_SET);

            // When the service is some other implementation, the switch is skipped and _mcuType
            // keeps the enum's default value.
            var bp74ECommService = (_canService as BP74ECANOpenCommService);
            if (bp74ECommService != null)
            {
                switch (bp74ECommService.Channel)
                {
                    // On DL5, node 100 or 111 becomes BMC, and node 1 to 7, 110 or 126 becomes
                    // PMU. A node such as 50 matches neither branch and keeps the default value.
                    case BP74EEnumsAndConstants.DLChannel.DL5:
                        if (id == 100 || id == 111)
                        {
                            _mcuType = MCUType.BMC;
                        }
                        else if ((id > 0 && id < 8) ||
                                 id == 126 || id == 110)
                        {
                            _mcuType = MCUType.PMU;
                        }

                        break;
                    // DL3 and every channel not listed explicitly give Unknown, which makes the
                    // write-mode methods return true without sending anything.
                    case BP74EEnumsAndConstants.DLChannel.DL3:
                    default:
                        _mcuType = MCUType.Unknown;
                        break;
                    // On DL6, node 28 or 110 becomes PMU and node 1 to 15 becomes BMU. For
                    // example, node 12 becomes BMU, while node 28 is caught by the PMU test first.
                    case BP74EEnumsAndConstants.DLChannel.DL6:
                        if (id == 28 || id == 110)
                        {
                            _mcuType = MCUType.PMU;
                        }
                        else if (id > 0 && id < 16)
                        {
                            _mcuType = MCUType.BMU;
                        }

                        break;
                }
            }
        }

        #endregion - Class Constructors -

        #region - Public Methods -

        #region DiagnosticSessions

        /// <summary>
        /// This method is used to request diagnostic session entry
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SDORequest EnterDiagnosticSession()
        {
            // The handshake is only attempted on the DL5 channel. On any other channel the method
            // returns null without sending a frame.
            var commService = (_canService as BP74ECANOpenCommService);
            if (commService != null && (commService.Channel == BP74EEnumsAndConstants.DLChannel.DL5))
            {
                // Clears a block flag that an earlier reflash might have left set, so later
                // segmented writes are not blocked by it.
                _blockTransfer = false;
                SessionHandShakeResetEvent.Reset();
                DiagnosticSessionStatus = DiagnosticSessionStatus.Unknown;

                var message = new CANOpenMessage();
                // Command 0x23 is a CANopen expedited four-byte download. It writes to 0x2510
                // subindex 1 to open the handshake, and the node answers through the 0x2210
                // identity frame.
                message.BuildSDORequest(_nodeID, 0x23, 0x2510,
                    1, new byte[] { 0, 0x22, 0x01, 0 });

                // Uses the unformatted string as the key, which is the same key ProcessSDO and
                // processSessionIdentityResponse look up when the handshake ends.
                var sessionId = (string)LE4PConstants.ModelDescription;
                var session = new SDORequest
                {
                    Message = message,
                    ResetEvent = new ManualResetEvent(false),
                    Type = SDORequestType.Session
                };

                _sessions.AddOrUpdate(sessionId, session, (x, y) => session);
                SendData(session);
                // Blocks the caller for up to 5000 ms and returns the session even on a timeout.
                // The caller must therefore check DiagnosticSessionStatus or Rsponse to learn the
                // outcome.
                SessionHandShakeResetEvent.WaitOne(5000);
                return session;
            }
            return null;
        }

        /// <summary>
        /// This method is used to trigger diagnostic session exit
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExitDiagnosticSession()
        {
            // Only stops the keep-alive timer. No exit frame is sent, and the result is always
            // true.
            _timerSessionAlive.Stop();
            return true;
        }

        #endregion DiagnosticSessions

        #region SDO

        /// <summary>
        /// This method is used to add read SDO request 
        /// </summary>
        /// <param name="properties">Parameter Properties</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SDORequest AddSDORequest(CANOpenParameterProperties properties)
        {
            try
            {
                var message = new CANOpenMessage();
                // Command 0x40 is a CANopen initiate-upload (read) request, and its four data
                // bytes are zero. A null properties argument throws here; the exception is logged
                // and null is returned.
                message.BuildSDORequest(_nodeID, 0x40, properties.ObjectIndex, properties.SubIndex,
                    new byte[] { 0, 0, 0, 0 });
                // Uses the Read type, and since properties is non-null, SendData transmits the
                // frame.
                return AddSDORequest(message, properties);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// This method is used to add a SDO Request
        /// </summary>
        /// <param name="message">CAN Message</param>
        /// <param name="properties">PArameter properties</param>
        /// <param name="requestType"> Type of request</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SDORequest AddSDORequest(CANOpenMessage message, CANOpenParameterProperties properties, SDORequestType requestType = SDORequestType.Read)
        {
            try
            {
                var sessionId = string.Empty;
                // Data requests use the key formatted with index and subindex, matching the
                // lookups in AbortSession and AbortDataTransfer. Any other type, such as Session,
                // uses the plain string.
                switch (requestType)
                {
                    case SDORequestType.Read:
                    case SDORequestType.Write:
                    case SDORequestType.BlockTransfer:
                    case SDORequestType.Custom:
                        sessionId = string.Format((string)LE4PConstants.ModelDescription, message.Index, message.SubIndex);
                        break;
                    default:
                        sessionId = (string)LE4PConstants.ModelDescription;
                        break;
                }

                var session = new SDORequest
                {
                    Message = message,
                    ResetEvent = new ManualResetEvent(false),
                    Type = requestType
                };

                // Registers the request before sending, so a fast reply can already find it in the
                // dictionary.
                _sessions.AddOrUpdate(sessionId, session, (x, y) => session);
                // Makes this the tracked transfer, which replaces any transfer still in progress.
                _currentSdoRequest = session;
                // SendData transmits only when properties is non-null or the type is Session,
                // BlockTransfer or Custom. A Read or Write with null properties is stored and
                // returned but never sent.
                SendData(session, properties);
                return session;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// This method is used to process CAN Rx message
        /// </summary>
        /// <param name="rxMessage">Received Message</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool OnMessageReceived(CANOpenMessage rxMessage)
        {
            // Frames on 0x2210 or 0x2510 always go to the diagnostic handler, whether or not they
            // are flagged as SDO. Other frames are handled only if IsServiceDataObject is set;
            // anything else returns false.
            if (rxMessage.Index == 0x2210 ||
                rxMessage.Index == 0x2510)
            {
                return ProcessSDO(rxMessage);
            }
            else if (rxMessage.IsServiceDataObject)
            {
                return ProcessSDOResponse(rxMessage);
            }
            return false;
        }

        #endregion SDO

        #region PDO

        /// <summary>
        /// This method is used to get the stored PDO
        /// </summary>
        /// <param name="functionCode">Function code of request</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ProcessPDORequest(CANOpenFunctionCode functionCode)
        {
            // Returns the stored array itself rather than a copy. When no PDO with this code has
            // arrived yet, it returns an empty array.
            if (_mcuPdoValues.TryGetValue(functionCode, out byte[] retVal))
            {
                return retVal;
            }
            return new byte[0];
        }

        /// <summary>
        /// This method is used to store the received PDO
        /// </summary>
        /// <param name="message">Received PDO</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessPDOResponse(CANOpenMessage message)
        {
            // The latest frame for a function code overwrites the earlier data.
            if (_mcuPdoValues.ContainsKey(message.FunctionCode))
            {
                _mcuPdoValues[message.FunctionCode] = message.Data;
            }
            else
            {
                _mcuPdoValues.Add(message.FunctionCode, message.Data);
            }
        }

        #endregion PDO

        #region - Public Methods -

        #region - Block transfer -

        /// <summary>
        /// This method is used to initiate reflash
        /// </summary>
        /// <param name="data"></param>
        /// <param name="crcCalculated"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SDORequest AddReflashFWRequest(byte[] data, ushort crcCalculated)
        {
            try
            {
                // Copies the image so that later changes to the caller's array do not affect the
                // bytes being sent.
                _sendData = new List<byte>(data);
                _blockTransfer = true;
                _isSDOWrite = true;
                // Restarts from the first byte. sendBlockSegment reads and advances this offset as
                // each block is acknowledged.
                _segmentIndex = 0;
                _crcSum = crcCalculated;
                // The initiate frame carries the image length as a four-byte int in host byte
                // order, which the size-indicated flag announces.
                var messageData = BitConverter.GetBytes((int)data.Length);
                // Builds a block-download initiate that announces both the size and CRC support.
                // The node's block replies then reach processFDLResponse.
                var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
                {
                    CommandSpecifier = SDOCommandSpecifier.BLO_Zero,
                    CRCSupported = true,
                    SubCommandSpecifier = SDOSubCommandSpecifier.SDOInitiateDomain,
                    IsSizeIndicated = true
                });
                var message = new CANOpenMessage();
                // Targets index 0x1F50, subindex 1.
                message.BuildSDORequest(_nodeID, commandByte, 0x1F50,
                    1, messageData);
                // Passes null properties, but the BlockTransfer type still makes SendData transmit
                // the frame. Its session key is the formatted index 0x1F50 and subindex 1.
                return AddSDORequest(message, null, SDORequestType.BlockTransfer);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }

            return null;
        }

        #endregion - Block transfer -

        #region - Write parameter -

        /// <summary>
        /// This method is used to disable the sdo write mode for a MCU
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool DisableSDOWriteMode()
        {
            // Only PMU nodes need the command. Every other MCU type gets true without a frame
            // being sent.
            if (_mcuType == MCUType.PMU)
            {
                // Writes zero to 0x6090 subindex 2 through addSDORequestEx, which sends directly
                // without SendData's filter.
                var sessionRequest = addSDORequestEx(0x23,
                    0x6090,
                    2,
                    new byte[] { 0x0, 0x0, 0x0, 0x0 },
                    SDORequestType.Write);
                // Waits up to 1 s. On a timeout Rsponse stays null and the result is false. An
                // expedited acknowledgement, arriving while _isSDOWrite is false, completes the
                // request through AbortSession with Success true.
                sessionRequest.ResetEvent.WaitOne(1000);
                if (sessionRequest.Rsponse != null && sessionRequest.Rsponse.Success)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// This method is used to add write sdo parameter request
        /// </summary>
        /// <param name="parameterProperties"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SDORequest AddSDOWriteRequest(CANOpenParameterProperties parameterProperties, byte[] data)
        {
            // A null buffer sends nothing and returns null.
            if (data == null)
            {
                return null;
            }

            // The buffer is stored even for short writes. The completion paths clear it again.
            _sendData = new List<byte>(data);
            byte[] messageData;
            var isSizwSpecified = true;

            // Values longer than four bytes go segmented. For example, 10 bytes send an initiate
            // frame carrying only {10}, followed by segments of 7 and 3 bytes from
            // sendDownloadSegmentRequest.
            if (data.Length > 4)
            {
                // Setting this flag makes processInitiateDownloadResponse send the first segment
                // instead of treating the acknowledgement as completion.
                _isSDOWrite = true;
                _segmentIndex = 0;
                messageData = new byte[] { (byte)data.Length };
                isSizwSpecified = false;
            }
            else
            {
                // Values of up to four bytes fit inside the initiate frame itself.
                messageData = data;
            }

            // BytesCount always carries the full length, and isSizwSpecified is false only in the
            // segmented case.
            var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
            {
                CommandSpecifier = SDOCommandSpecifier.SDOInitiateDownloadRequest,
                IsExpedited = true,
                IsSizeIndicated = isSizwSpecified,
                BytesCount = data.Length,
            });
            var message = new CANOpenMessage();
            message.BuildSDORequest(_nodeID, commandByte, parameterProperties.ObjectIndex,
                parameterProperties.SubIndex, messageData);
            return AddSDORequest(message, parameterProperties, SDORequestType.Write);
        }

        /// <summary>
        ///     This method is used to enable the sdo write mode for a MCU
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool EnableSDOWriteMode()
        {
            // PMU nodes need two writes in order: 0x6090 subindex 4, then subindex 2. Other MCU
            // types get true without a frame being sent.
            if (_mcuType == MCUType.PMU)
            {
                var sessionRequest = addSDORequestEx(0x23, 0x6090,
                    4, new byte[] { 0x00, 0x00, 0x00, 0x00 }, SDORequestType.Write);
                // The second write is sent only if the first one succeeds within 1 s. A timeout or
                // abort on either write gives false.
                sessionRequest.ResetEvent.WaitOne(1000);
                if (sessionRequest.Rsponse != null && sessionRequest.Rsponse.Success)
                {
                    sessionRequest = addSDORequestEx(0x23,
                        0x6090,
                        2,
                        new byte[] { 0x00, 0x00, 0x00, 0x00 },
                        SDORequestType.Write);
                    sessionRequest.ResetEvent.WaitOne(1000);
                    if (sessionRequest.Rsponse != null && sessionRequest.Rsponse.Success)
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        ///     This methos is used to add SDO Request
        /// </summary>
        /// <param name="commandSpecifier"></param>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <param name="message"></param>
        /// <param name="requestType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        SDORequest addSDORequestEx(byte commandSpecifier, ushort index, byte subIndex, byte[] message, SDORequestType requestType)
        {
            // Unlike AddSDORequest, this builds the frame, always uses the formatted key and sends
            // directly. It has no try/catch and no SendData filter.
            var messageEx = new CANOpenMessage();
            messageEx.BuildSDORequest(_nodeID, commandSpecifier, index, subIndex, message);
            var sessionId = string.Format((string)LE4PConstants.ModelDescription, index, subIndex);
            var session = new SDORequest
            {
                Message = messageEx,
                ResetEvent = new ManualResetEvent(false),
                Type = requestType
            };
            _sessions.AddOrUpdate(sessionId, session, (x, y) => session);
            // Becomes the tracked transfer, so the reply is matched through AbortSession like any
            // other write.
            _currentSdoRequest = session;
            _canService.SendRequest(session.Message);
            return session;
        }

        #endregion - Write parameter -

        #endregion - Public Methods -

        #endregion - Public Methods -

        #region - Private methods -

        #region - Response processing -

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool processAbortTransfer(CANOpenMessage message)
        {
            // An abort frame completes the session that matches its index and subindex with
            // Success false and no data.
            return AbortSession(message.Index, message.SubIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool AbortSession(uint index, uint subIndex, bool success = false, byte[] data = null)
        {
            // The key is built from the index and subindex in the received frame. If no transfer
            // is tracked or no entry matches, the result is false and all state is left unchanged.
            var sessionId = string.Format((string)LE4PConstants.ModelDescription, index, subIndex);
            if (_currentSdoRequest != null && _sessions.TryGetValue(sessionId, out var session))
            {
                // Rsponse is assigned before the event is set, so a caller that wakes on
                // ResetEvent reads the final result.
                session.Rsponse = new SDORsponse
                {
                    Success = success,
                    Data = data
                };
                _sessions.TryRemove(sessionId, out _);

                {
                    // Clears every transfer field together so the next request starts from a clean
                    // offset and flag state.
                    _currentSdoRequest = null;
                    _sendData = null;
                    _segmentIndex = 0;
                    _isSDOWrite = false;
                    session.ResetEvent.Set();
                }
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ProcessSDOResponse(CANOpenMessage rxMessage)
        {
            // 0x80 is the CANopen abort command byte. It is routed to the abort path before any
            // decoding.
            if (rxMessage.Command == 0x80)
            {
                return processAbortTransfer(rxMessage);
            }

            // If the helper cannot decode the command byte, the frame is ignored and false is
            // returned.
            CommandByteData decodeMessage = _commandByteHelper.DecodeCommandByte(rxMessage.Command);
            if (decodeMessage != null)
            {
                switch (decodeMessage.CommandSpecifier)
                {
                    case SDOCommandSpecifier.Initiate_UploadResponse:
                        return processInitiateUploadResponse(rxMessage, decodeMessage);
                    case SDOCommandSpecifier.Initiate_DownloadResponse:
                        return processInitiateDownloadResponse(rxMessage, decodeMessage);
                    case SDOCommandSpecifier.UploadSegmentResponse:
                        return processUploadSegmentResponse(rxMessage, decodeMessage);
                    case SDOCommandSpecifier.Download_SegmentResponse:
                        return processDownloadSegmentResponse(decodeMessage);
                    case SDOCommandSpecifier.BlockTransfer:
                        return processFDLResponse(decodeMessage);
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// This method is used to handle BLOCK transfer response
        /// </summary>
        /// <param name="decodeMessage"></param>
        /// <returns></returns>
        bool processFDLResponse(CommandByteData decodeMessage)
        {
            // Block replies count only while a block write is tracked. Otherwise they return
            // false.
            if ((_currentSdoRequest != null) && _isSDOWrite)
            {
                // Either switch-to-block acknowledgement asks for the next block of segments.
                if ((decodeMessage.SubCommandSpecifier == SDOSubCommandSpecifier.BLK_Sub_CommandCode_SwitchToBlkTransfer_1) ||
                    (decodeMessage.SubCommandSpecifier == SDOSubCommandSpecifier.BLK_Sub_CommandCode_SwitchToBlkTransfer_3))
                {
                    return sendBlockSegment();
                }
                else if (decodeMessage.SubCommandSpecifier == SDOSubCommandSpecifier.BLK_Sub_CommandCode_Post_CRC)
                {
                    return AbortSession(_currentSdoRequest.Message.Index,
                        _currentSdoRequest.Message.SubIndex, true);
                }
            }
            return false;
        }

        /// <summary>
        /// his method is used to send block segment
        /// </summary>
        /// <returns></returns>
        bool sendBlockSegment()
        {
            // Refuses to send unless a block write is tracked, data is present and the block flag
            // is still set.
            if ((_currentSdoRequest == null) || (_sendData == null) || !_blockTransfer)
            {
                return false;
            }

            // Each call sends one block of up to 127 segments (sequence 1 to 0x7F) of 7 bytes
            // each. For example, a 20-byte image sends sequence 1 (bytes 0-6), sequence 2 (bytes
            // 7-13), then sequence 0x83 with the last 6 bytes.
            if (_segmentIndex < _sendData.Count)
            {
                // Pauses 2 ms before each block is sent.
                Thread.Sleep(2);
                byte blockNumber = 1;
                while (blockNumber <= 0x7F && _segmentIndex < _sendData.Count)
                {
                    var message = new CANOpenMessage();
                    if ((_sendData.Count - _segmentIndex) >= 7)
                    {
                        message.BuildSDORequestSegmentFrame(_nodeID, blockNumber++, _sendData.ToArray(), _segmentIndex);
                        _segmentIndex += 7;
                        // When the data length is an exact multiple of 7, the last full segment is
                        // marked by setting the high bit of its first byte.
                        if (_segmentIndex == _sendData.Count)
                        {
                            message.Data[0] |= 0x80;
                        }
                    }
                    else
                    {
                        // A short tail sets the last-segment bit directly in the sequence number.
                        blockNumber |= 0x80;
                        message.BuildSDORequestSegmentFrame(_nodeID, blockNumber, _sendData.ToArray(), _segmentIndex);
                        _segmentIndex = _sendData.Count;
                    }
                    _canService.SendRequest(message);
                    // PMU nodes get a 2 ms gap between segment frames.
                    if (_mcuType == MCUType.PMU)
                    {
                        Thread.Sleep(2);
                    }
                }
                // Returns after one block. The next block is sent when the node acknowledges and
                // processFDLResponse calls back into this method.
                return true;
            }
            else if (_segmentIndex == _sendData.Count)
            {
                var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
                {
                    CommandSpecifier = SDOCommandSpecifier.BLO_Zero,
                    SubCommandSpecifier = SDOSubCommandSpecifier.BLK_Sub_CommandCode_Post_CRC,
                    CRCSupported = true,
                    BytesCount = _sendData.Count % 7
                });
                // The 16-bit CRC becomes two bytes in host byte order.
                var data = BitConverter.GetBytes(_crcSum);
                var message = new CANOpenMessage();
                message.BuildSDORequestSegmentFrame(_nodeID, commandByte, data, 0);
                _canService.SendRequest(message);
                // Clearing the block flag makes any further switch-to-block acknowledgement return
                // false. _isSDOWrite stays set so that the Post_CRC reply is still matched.
                _blockTransfer = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method is used to process download segment response
        /// </summary>
        /// <param name="decodeMessage"></param>
        /// <returns></returns>
        bool processDownloadSegmentResponse(CommandByteData decodeMessage)
        {
            // Each segment acknowledgement during a segmented download triggers the next segment,
            // or completion once all bytes have been sent.
            return (_currentSdoRequest != null) && _isSDOWrite &&
                   (sendDownloadSegmentRequest(decodeMessage) && true);
        }

        /// <summary>
        /// This method is used to process SegmentResponse
        /// </summary>
        /// <param name="rxMessage"></param>
        /// <param name="decodeMessage"></param>
        /// <returns></returns>
        bool processUploadSegmentResponse(CANOpenMessage rxMessage, CommandByteData decodeMessage)
        {
            // Segmented uploads reuse the write flag, which processInitiateUploadResponse sets
            // when the reply is not size-indicated.
            if ((_currentSdoRequest != null) && _isSDOWrite)
            {
                int payloadCount;
                // The last segment copies only BytesCount bytes from Data[1] onward. The gathered
                // buffer then completes the session with Success true.
                if (decodeMessage.IsLastSegment)
                {
                    for (payloadCount = 0; payloadCount < decodeMessage.BytesCount; payloadCount++)
                    {
                        _sendData.Add(rxMessage.Data[payloadCount + 1]);
                    }

                    return AbortDataTransfer(true, _sendData.ToArray());
                }
                else
                {
                    // A non-final segment always carries seven data bytes, starting at Data[1].
                    for (var i = 0; i < 7; i++)
                    {
                        _sendData.Add(rxMessage.Data[i + 1]);
                    }

                    // The next upload request inverts the toggle bit of the segment just received,
                    // as CANopen segment alternation requires.
                    var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
                    {
                        CommandSpecifier = SDOCommandSpecifier.UploadSegmentRequest,
                        ToggleBit = !decodeMessage.ToggleBit
                    });
                    var message = new CANOpenMessage();
                    message.BuildSDORequestSegmentFrame(_nodeID, commandByte, new byte[] { 0, 0, 0, 0 }, 0);
                    _canService.SendRequest(message);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method is used to process response from a slave for initiate upload request
        /// </summary>
        /// <param name="rxMessage"></param>
        /// <param name="decodeMessage"></param>
        /// <returns></returns>
        bool processInitiateUploadResponse(CANOpenMessage rxMessage, CommandByteData decodeMessage)
        {
            // Only a reply whose index and subindex match the tracked request is accepted. Any
            // other reply returns false.
            if ((_currentSdoRequest != null) && (rxMessage.Index == _currentSdoRequest.Message.Index) &&
                (rxMessage.SubIndex == _currentSdoRequest.Message.SubIndex))
            {
                // When the size is indicated, the payload is taken as the complete value and the
                // request finishes at once.
                if (decodeMessage.IsSizeIndicated)
                {
                    return AbortDataTransfer(true, rxMessage.Payload);
                }
                else
                {
                    // Otherwise a segmented upload starts, with _sendData reused as an empty
                    // receive buffer and the first request sent with toggle false.
                    _isSDOWrite = true;
                    _sendData = new List<byte>();
                    var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
                    {
                        CommandSpecifier = SDOCommandSpecifier.UploadSegmentRequest,
                        ToggleBit = false
                    });
                    var message = new CANOpenMessage();
                    message.BuildSDORequestSegmentFrame(_nodeID, commandByte, new byte[] { 0, 0, 0, 0 }, 0);
                    _canService.SendRequest(message);
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool AbortDataTransfer(bool success, byte[] data)
        {
            // Expects _currentSdoRequest to be non-null, since it builds the key from that
            // request. Both callers check this before calling.
            var sessionId = string.Format((string)LE4PConstants.ModelDescription, _currentSdoRequest.Message.Index, _currentSdoRequest.Message.SubIndex);
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                session.Rsponse = new SDORsponse
                {
                    Success = success,
                    Data = data
                };
                _sessions.TryRemove(sessionId, out _);

                {
                    _currentSdoRequest = null;
                    _sendData = null;
                    _segmentIndex = 0;
                    _isSDOWrite = false;
                    session.ResetEvent.Set();
                }
                return true;
            }
            else
            {
                // With no matching entry, the transfer state is still cleared, but no event is set
                // and false is returned.
                _currentSdoRequest = null;
                _sendData = null;
                _segmentIndex = 0;
                _isSDOWrite = false;
                return false;
            }
        }

        /// <summary>
        /// This method is used to process uload response
        /// </summary>
        /// <param name="rxMessage"></param>
        /// <param name="decodeMessage"></param>
        /// <returns></returns>
        bool processInitiateDownloadResponse(CANOpenMessage rxMessage, CommandByteData decodeMessage)
        {
            if (_currentSdoRequest != null)
            {
                // For an expedited write (_isSDOWrite false), this acknowledgement completes the
                // session with success. For a segmented write, it triggers the first segment.
                return _isSDOWrite ? sendDownloadSegmentRequest(decodeMessage) : AbortSession(rxMessage.Index, rxMessage.SubIndex, true);
            }
            return false;
        }

        /// <summary>
        /// This method is used to send download segment request
        /// </summary>
        /// <param name="decodeMessage"></param>
        /// <returns></returns>
        bool sendDownloadSegmentRequest(CommandByteData decodeMessage)
        {
            // Block transfers use sendBlockSegment instead, so this method does nothing while
            // _blockTransfer is set.
            if ((_currentSdoRequest != null) && !_blockTransfer)
            {
                if ((_sendData != null) && (_segmentIndex < _sendData.Count))
                {
                    var message = new CANOpenMessage();
                    // More than seven bytes remaining sends a full segment that is not the last.
                    // Exactly seven remaining goes to the last-segment branch.
                    if ((_sendData.Count - _segmentIndex) > 7)
                    {
                        var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
                        {
                            CommandSpecifier = SDOCommandSpecifier.Download_SegmentRequest,
                            ToggleBit = decodeMessage.CommandSpecifier == SDOCommandSpecifier.Initiate_DownloadResponse ||
                                        decodeMessage.ToggleBit ? false : true,
                            IsLastSegment = false
                        });
                        message.BuildSDORequestSegmentFrame(_nodeID, commandByte, _sendData.ToArray(), _segmentIndex);
                        _segmentIndex += 7;
                    }
                    else
                    {
                        var commandByte = _commandByteHelper.EncodeSDOCommandByte(new CommandByteData
                        {
                            CommandSpecifier = SDOCommandSpecifier.Download_SegmentRequest,
                            ToggleBit = (_segmentIndex == 0 ? false : !decodeMessage.ToggleBit),
                            BytesCount = (_sendData.Count - _segmentIndex),
                            IsLastSegment = true
                        });
                        message.BuildSDORequestSegmentFrame(_nodeID, commandByte, _sendData.ToArray(), _segmentIndex);
                        _segmentIndex = _sendData.Count; // End of transmission
                    }
                    _canService.SendRequest(message);
                    return true;
                }
                else if ((_sendData != null) && (_segmentIndex == _sendData.Count))
                {
                    // The acknowledgement of the last segment completes the session with Success
                    // true.
                    return AbortSession(_currentSdoRequest.Message.Index, _currentSdoRequest.Message.SubIndex, true);
                }
            }
            return false;
        }

        #endregion - Response processing -

        #region - Diagnostic session transmit and command sequence -

        /// <summary>
        /// This method is used to process diagnostic session response
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        bool ProcessSDO(CANOpenMessage message)
        {
            // Command 0x23 on 0x2210 is a write from the node, carrying either its identity
            // (subindex 1) or the handshake outcome (subindex 2).
            if ((message.Command == 0x23)
                && (message.Index == 0x2210))
            {
                return processSessionIdentityResponse(message);
            }
            else if ((message.Command == 0x60)
                     && (message.Index == 0x2510))
            {
                return processDiagnosticSessionResponse(message);
            }
            else if ((message.Command == 0x80) &&
                     (message.Index == 0x2510))
            {
                // An abort on 0x2510 marks the status as NotImplemented and completes the
                // Session-keyed request with Success true and the abort payload.
                DiagnosticSessionStatus = DiagnosticSessionStatus.NotImplemented;
                var sessionId = (string)LE4PConstants.ModelDescription;
                if (_sessions.TryGetValue(sessionId, out var session))
                {
                    session.Rsponse = new SDORsponse
                    {
                        Success = true,
                        Data = message.Payload
                    };
                    _sessions.TryRemove(sessionId, out _);
                    session.ResetEvent.Set();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method is used to process response for diagnostic session response
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        bool processDiagnosticSessionResponse(CANOpenMessage message)
        {
            // Each acknowledgement of subindex n sends the next key to subindex n+1. For example,
            // the ack for subindex 2 sends _seedKeys[1] to subindex 3. The ack for subindex 1 only
            // confirms receipt, because the subindex-2 key is sent after the identity frame.
            switch (message.SubIndex)
            {
                case 1:
                    return true;
                case 2:
                    return sendDiagnosticSessionRequest(_seedKeys[1], 3);
                case 3:
                    return sendDiagnosticSessionRequest(_seedKeys[2], 4);
                case 4:
                    return sendDiagnosticSessionRequest(_seedKeys[3], 5);
                default:
                    return false;
            }
        }

        /// <summary>
        /// This method is used to process session identity response
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        bool processSessionIdentityResponse(CANOpenMessage message)
        {
            switch (message.SubIndex)
            {
                case 1:
                    // Bytes 4-7 form a little-endian serial number. For example, 0x78, 0x56, 0x34,
                    // 0x12 give 0x12345678.
                    var serialNumber = Convert.ToUInt32(message.Data[4]
                                                        | message.Data[5] << 8
                                                        | message.Data[6] << 16
                                                        | (uint)message.Data[7] << 24);
                    {
                        var sendMessage = new CANOpenMessage();
                        // Acknowledges the identity write with a 0x60 response on 0x2210 subindex
                        // 1 before the key exchange begins.
                        sendMessage.BuildSDOResponse(0x5E, 0x60,
                            0x2210, 1,
                            new byte[] { 0, 0, 0, 0 });
                        _canService.SendRequest(sendMessage);

                        // Built from the serial number and the four version bytes. The keys it
                        // yields drive subindexes 2 to 5 of 0x2510.
                        var diagnosticSession = new DiagnosticSession(
                            serialNumber,
                            (byte)DDID_Version.Major,
                            (byte)DDID_Version.Minor,
                            (byte)DDID_Version.Revision,
                            (byte)DDID_Version.Build,
                            new byte[] { 0, 0, 0, 0, 0, 0 });
                        _seedKeys = diagnosticSession.GetSessionKey();
                        // Sends the first key to subindex 2. Its acknowledgement then walks
                        // through processDiagnosticSessionResponse.
                        sendDiagnosticSessionRequest(_seedKeys[0], 2);
                    }
                    break;
                case 2:
                    // Data[4] holds the outcome code. The codes handled are 4 (granted), 1, 2 and
                    // 3 (the three denial reasons) and 5 (completed); any other value gives
                    // Unknown.
                    switch (message.Data[4])
                    {
                        case 4:
                            // The acknowledgement is sent on a thread-pool task that is not
                            // awaited. The status and event below can therefore change before that
                            // frame goes out.
                            Task.Factory.StartNew(() =>
                            {
                                var response = new CANOpenMessage();
                                response.BuildSDOResponse(
                                    0x5E,
                                    0x60,
                                    0x2210,
                                    2,
                                    new byte[] { 0, 0, 0, 0 });
                                _canService.SendRequest(response);
                                return true;
                            });

                            DiagnosticSessionStatus = DiagnosticSessionStatus.AccessGranted;
                            // The keep-alive timer starts only when access is granted.
                            // ExitDiagnosticSession is the only place that stops it.
                            _timerSessionAlive.Start();
                            SessionHandShakeResetEvent.Set();
                            break;
                        case 1:
                            Task.Factory.StartNew(() =>
                            {
                                var response = new CANOpenMessage();
                                response.BuildSDOResponse(
                                    0x5E,
                                    0x60,
                                    0x2210,
                                    2,
                                    new byte[] { 0, 0, 0, 0 });
                                _canService.SendRequest(response);

                                return true;
                            });

                            DiagnosticSessionStatus = DiagnosticSessionStatus.AccessDenialWithSeedRequestFailed;
                            SessionHandShakeResetEvent.Set();
                            break;
                        case 2:
                            Task.Factory.StartNew(() =>
                            {
                                var response = new CANOpenMessage();
                                response.BuildSDOResponse(
                                    0x5E,
                                    0x60,
                                    0x2210,
                                    2,
                                    new byte[] { 0, 0, 0, 0 });
                                _canService.SendRequest(response);

                                return true;
                            });
                            DiagnosticSessionStatus = DiagnosticSessionStatus.AccessDenialWithSeedExpired;
                            SessionHandShakeResetEvent.Set();
                            break;
                        case 3:
                            Task.Factory.StartNew(() =>
                            {
                                var response = new CANOpenMessage();
                                response.BuildSDOResponse(
                                    0x5E,
                                    0x60,
                                    0x2210,
                                    2,
                                    new byte[] { 0, 0, 0, 0 });
                                _canService.SendRequest(response);

                                return true;
                            });
                            DiagnosticSessionStatus = DiagnosticSessionStatus.AccessDenialWithInvalidKey;
                            SessionHandShakeResetEvent.Set();
                            break;
                        case 5:
                            Task.Factory.StartNew(() =>
                            {
                                var response = new CANOpenMessage();
                                {
                                    response.BuildSDOResponse(
                                        0x5E,
                                        0x60,
                                        0x2210,
                                        2,
                                        new byte[] { 0, 0, 0, 0 });
                                    _canService.SendRequest(response);
                                }
                                return true;
                            });
                            DiagnosticSessionStatus = DiagnosticSessionStatus.SessionCompleted;
                            SessionHandShakeResetEvent.Set();
                            break;
                        default:
                            DiagnosticSessionStatus = DiagnosticSessionStatus.Unknown;
                            SessionHandShakeResetEvent.Set();
                            break;
                    }

                    // The waiting Session-keyed request completes with Success true whatever the
                    // outcome code was. Callers read DiagnosticSessionStatus to tell the cases
                    // apart.
                    var sessionId = (string)LE4PConstants.ModelDescription;
                    if (_sessions.TryGetValue(sessionId, out var session))
                    {
                        session.Rsponse = new SDORsponse
                        {
                            Success = true,
                            Data = message.Payload
                        };
                        _sessions.TryRemove(sessionId, out _);
                        session.ResetEvent.Set();
                        return true;
                    }
                    // With no pending session entry the status is still updated, but the method
                    // returns false.
                    break;
            }

            return false;
        }

        /// <summary>
        /// This method is used to request diagnostic session
        /// </summary>
        /// <param name="key">Key received from device</param>
        /// <param name="subIndex">index</param>
        /// <returns>return true if request is sent</returns>
        bool sendDiagnosticSessionRequest(uint key, byte subIndex)
        {
            // BitConverter gives the key in host byte order, and those four bytes become the
            // expedited data for the given 0x2510 subindex.
            var data = BitConverter.GetBytes(key);
            var message = new CANOpenMessage();
            byte[] messageData = new byte[] { data[0], data[1], data[2], data[3] };
            message.BuildSDORequest(_nodeID, 0x23,
                0x2510, subIndex, messageData);
            _canService.SendRequest(message);
            return true;
        }

        /// <summary>
        /// This method si used to send request
        /// </summary>
        /// <param name="session"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        bool SendData(SDORequest session, CANOpenParameterProperties properties = null)
        {
            // Requests with properties, and Session, BlockTransfer and Custom requests, are
            // transmitted. Anything else returns false without sending.
            if (properties != null ||
                session.Type == SDORequestType.Session ||
                session.Type == SDORequestType.BlockTransfer ||
                session.Type == SDORequestType.Custom)
            {
                _canService.SendRequest(session.Message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method is used to send the session alive request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void SessionAliveCommandSequence(object sender, ElapsedEventArgs eventArgs)
        {
            // Runs on each timer tick. It writes a fixed four-byte value to 0x2200 subindex 1 and
            // does not register the request in _sessions, so no reply is waited for.
            var message = new CANOpenMessage();
            message.BuildSDORequest(_nodeID, 0x23,
                0x2200, 1,
                new byte[] { 0xAF, 0x10, 0xEF, 0xBE });
            _canService.SendRequest(message);
        }

        #endregion - Diagnostic session transmit and command sequence -

        #endregion - Private methods -
    }
}
