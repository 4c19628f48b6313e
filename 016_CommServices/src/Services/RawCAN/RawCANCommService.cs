/*
 * Sends raw CAN frames through the controller's VCI channel and, once a connection opens or
 * resumes, runs a background thread that keeps reading frames and raises MessageReceived for each
 * one. Every outgoing frame ends in ReadWriteParameter, which wraps the identifier and bytes in a
 * CANMessageEx and sends it; this covers Read, Write, a J1939 request from ReadParameter and a
 * packed parameter frame. Parameter writes first store new values in _parameterCache.
 * WriteCANMessage then takes every parameter name _canMsgFilter lists for that CAN identifier and
 * packs their cached values into one 64-bit payload. The reader thread starts after a successful
 * base open or resume and stops before the base close or suspend, with _readThread and
 * _readMessages shared between those calls and the loop.
 */
using Applications.Core;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common;
using CommServices.Services.VCIs;
using CommServices.Services.Comms;
using Common.Models;
using MetadataServices;

namespace CommServices.Services.RawCAN
{
    /// <summary>
    /// Handles the communications to the VCI/tool using Raw CAN
    /// </summary>
    public class RawCANCommService : CommService, IRawCANCommService
    {
        #region Fields

        /// <summary>
        /// Eight bytes, the length of a classic CAN data field; each constructor allocates a fresh
        /// array.
        /// </summary>
        protected readonly byte[] EmptyPayload;
        /// <summary>
        /// Maps a CAN identifier, written as its decimal string (the form identifier.ToString()
        /// produces), to the names of the parameters packed into that frame. WriteCANMessage sends
        /// nothing for an identifier with no entry or with an empty list.
        /// </summary>
        protected Dictionary<string, List<string>> _canMsgFilter;
        /// <summary>
        /// Null whenever no reader has been started or the last one was stopped; StartAsyncReading
        /// creates a thread only while it is null.
        /// </summary>
        private Thread _readThread;
        /// <summary>
        /// Loop condition for ReadMessages; clearing it ends the loop once the RxMessage call in
        /// progress returns.
        /// </summary>
        private bool _readMessages;
        /// <summary>
        /// Holds the most recent received frame: byte 0 is the data length and the data follows
        /// from byte 1, so each new frame overwrites the last.
        /// </summary>
        private readonly byte[] _messageBuffer;
        /// <summary>
        /// Created unsignalled by both constructors.
        /// </summary>
        protected ManualResetEvent _nodeDetectionResetEvent;

        #endregion Fields

        #region Events

        /// <summary>
        /// Each constructor attaches an empty handler, so the event is never null and the private
        /// OnMessageReceived can raise it without a null check.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        #endregion

        #region Constructors

        /// <summary>
        /// Retrieves an instance of the RawCANCommService
        /// </summary>
        /// <param name="workingDir">Working directory path</param>
        /// <param name="commsConfigurations">Communication setting configurations</param>
        public RawCANCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            EmptyPayload = new byte[8];
            _canMsgFilter = new Dictionary<string, List<string>>();
            _messageBuffer = new byte[4120];
            _nodeDetectionResetEvent = new ManualResetEvent(false);
            // Without this empty handler, raising MessageReceived with no subscriber would throw a
            // NullReferenceException inside the task that raises it.
            MessageReceived += (sender, args) => { };
            // _className names the runtime type, so a subclass's log lines carry its own name.
            _className = GetType().Name;
        }

        /// <summary>
        /// Retrieves an instance of the RawCANCommService
        /// </summary>
        /// <param name="workingDir">Working directory path</param>
        /// <param name="metadataService">A service to query the CCD for metadata</param>
        /// <param name="commsConfigurations">Communication setting configurations</param>
        public RawCANCommService(string workingDir, IMetadataService metadataService, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, metadataService, commsConfigurations)
        {
            // Same setup as the other constructor; only the base call differs, also passing the
            // metadata service.
            EmptyPayload = new byte[8];
            _canMsgFilter = new Dictionary<string, List<string>>();
            _messageBuffer = new byte[4120];
            _nodeDetectionResetEvent = new ManualResetEvent(false);
            MessageReceived += (sender, args) => { };
            _className = GetType().Name;
        }

        #endregion

        /// <summary>
        /// Sends the given frame unchanged, exactly as Write(int, byte, byte[]) does. It does not
        /// wait for a reply; any reply is seen through the background reader and MessageReceived.
        /// </summary>
        public void Read(int canIdentifier, byte messageType, byte[] payload)
        {
            string ModuleName = "Read";

            // The argument list is built only when debug logging is enabled; the matching Exit
            // line is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "canIdentifier", Value = canIdentifier, Type = "System.Int32" },
                        new Argument() { Name = "messageType", Value = messageType, Type = "System.Byte" },
                        new Argument() { Name = "payload", Value = payload, Type = "System.Byte[]" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            ReadWriteParameter(canIdentifier, messageType, payload);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        /// <summary>
        /// Reads a parameter
        /// </summary>
        /// <param name="canIdentifier">The name of the parameter to read.</param>
        /// <param name="messageType">The CAN message type.</param>
        /// <param name="payload">The raw bytes for the message to send.</param>
        protected void ReadWriteParameter(int canIdentifier, byte messageType, byte[] payload)
        {
            string ModuleName = "ReadWriteParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "canIdentifier", Value = canIdentifier, Type = "System.Int32" },
                        new Argument() { Name = "messageType", Value = messageType, Type = "System.Byte" },
                        new Argument() { Name = "payload", Value = payload, Type = "System.Byte[]" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            // The identifier is cast to uint, so a negative int becomes a large unsigned value.
            // Any nonzero messageType gives true as the third CANMessageEx argument, and
            // ReadParameter and WriteCANMessage both pass 1.
            CANMessageEx message = new CANMessageEx((uint)canIdentifier, payload, messageType != 0);
            // _controller and its VCIChannel are used here without a null check, unlike in
            // RxMessage, so both must already be set before any send.
            _controller.VCIChannel.Send(_connectionID, message);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        /// <summary>
        /// Based on a specified parameter name and value, builds
        /// and send a request to the connected module.
        /// </summary>
        /// <param name="pgn"></param>
        /// <param name="sourceAddress"></param>
        /// <param name="toolAddress"></param>
        protected void ReadParameter(int pgn, int sourceAddress, int toolAddress)
        {
            // Sends a J1939 request for pgn. The identifier comes from GetCANIdentifier with the
            // node as destination and the tool as sender, the payload is the three PGN bytes from
            // GetPayload, and the message type is 1.
            string ModuleName = "ReadParameter";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "pgn", Value = pgn, Type = "System.Int32" },
                        new Argument() { Name = "sourceAddress", Value = sourceAddress, Type = "System.Int32"},
                        new Argument() { Name = "toolAddress", Value = toolAddress, Type = "System.Int32"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            // build message to address from the tool to the specified node
            ReadWriteParameter(GetCANIdentifier(sourceAddress, toolAddress), 1, GetPayload(pgn));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        /// <summary>
        /// Only the low byte of each address is kept, so 0x117 would be used as 0x17. The priority
        /// field sits in bits 26 to 28, and the data page bit stays zero.
        /// </summary>
        private int GetCANIdentifier(int sourceAddress, int toolAddress)
        {
            string ModuleName = "GetCANIdentifier";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "sourceAddress", Value = sourceAddress, Type = "System.Int32"},
                        new Argument() { Name = "toolAddress", Value = toolAddress, Type = "System.Int32"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            // A J1939 request (PF 0xEA) at priority 6, to the node (PS) from the tool (SA). For
            // example, sourceAddress 0x17 and toolAddress 0xF1 give 0x18EA17F1.
            int returnValue = (6 << 26) | (0xEA << 16) | ((byte)sourceAddress << 8) | (byte)toolAddress;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName, null, new ReturnValue() { Value = returnValue, Type = "System.Int32" }));
            return returnValue;
        }

        /// <summary>
        /// Gets the payload using the pgn
        /// </summary>
        /// <param name="pgn">The PGN.</param>
        /// <returns></returns>
        protected byte[] GetPayload(int pgn)
        {
            // A J1939 request carries the PGN in three bytes, low byte first. For example, 0xFEEE
            // becomes EE FE 00.
            return new byte[] { (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16) };
        }

        /// <summary>
        /// Handles the MessageReceived event of the _module control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="MessageReceivedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
        }

        /// <summary>
        /// Reads a message from the specified channel.
        /// </summary>
        /// <returns></returns>
        public CANMessageEx ExecuteRxService(IVCIChannel channel)
        {
            // RxMessage treats a null result, or one with null Data, as nothing received.
            return channel.Read(_connectionID, true);
        }

        /// <summary>
        /// Starts the asynchronous reading.
        /// </summary>
        protected void StartAsyncReading()
        {
            // The null check keeps a second call from starting another reader while one exists.
            // The flag is set before Start so the new thread finds it true on its first loop test,
            // and IsBackground lets the process exit while the thread is still reading.
            if (_readThread == null)
            {
                _readThread = new Thread(ReadMessages) { IsBackground = true };
                _readMessages = true;
                _readThread.Start();
            }
        }

        /// <summary>
        /// Stops the asynchronous reading.
        /// </summary>
        protected void StopAsyncReading()
        {
            // The thread is not joined: clearing the flag and sleeping one second is the only wait
            // before the reference is dropped, after which StartAsyncReading may create a new
            // thread. CloseConnection and SuspendConnection therefore each block their caller for
            // at least a second.
            _readMessages = false;
            System.Threading.Thread.Sleep(1000);
            _readThread = null;
        }

        /// <summary>
        /// Runs on the reader thread. RxMessage's result is ignored, so a failed read is followed
        /// at once by the next attempt.
        /// </summary>
        protected void ReadMessages()
        {
            string ModuleName = "ReadMessages";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName));

            while (_readMessages)
            {
                RxMessage();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        public virtual bool RxMessage()
        {
            string ModuleName = "RxMessage";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName));

            // A missing controller or channel is logged as an error and false is returned instead
            // of throwing.
            if (_controller != null && _controller.VCIChannel != null)
            {
                var returnValue = ExecuteRxService(_controller.VCIChannel);
                if (returnValue != null && returnValue.Data != null)
                {
                    // Subscribers are notified on a separate task, so handlers get the
                    // CANMessageEx itself and may run before or after the buffer below is updated.
                    OnMessageReceived(returnValue);

                    // The length is stored as one byte, so it wraps above 255, and no more than
                    // 4119 data bytes fit after it. For an 8-byte frame 01..08, byte 0 becomes 8
                    // and bytes 1 to 8 hold the data.
                    _messageBuffer[0] = (byte)returnValue.Data.Length;
                    for (int i = 0; i < returnValue.Data.Length; i++)
                    {
                        _messageBuffer[i + 1] = returnValue.Data[i];
                    }

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName, null, new ReturnValue() { Type = "System.Boolean", Value = true }));
                    return true;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "No Data received.", _className, ModuleName));
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "_controller is null.", _className, ModuleName));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName, null, new ReturnValue() { Type = "System.Boolean", Value = false }));

            return false;
        }

        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            var ModuleName = "OpenConnection";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "_controller", Value = _controller, Type = "CommServices.Services.Comms.Controller" },
                        new Argument() { Name = "startTesterPresent", Value = startTesterPresent, Type = "System.Boolean"},
                        new Argument() { Name = "cancellationToken", Value = cancellationToken, Type = "System.Threading.CancellationToken"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            // Starts as a failure result, so if the base open throws, the exception is logged and
            // the caller still receives OpenConnectionFailed rather than the exception.
            ICommsResult result = new CommsResult(CommsErrorCode.OpenConnectionFailed);
            try
            {
                result = await base.OpenConnection(controller, startTesterPresent, cancellationToken);
                // The reader is started only when the base open reports success.
                if (result.IsSuccess)
                {
                    StartAsyncReading();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "OpenConnection failed.", _className, ModuleName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName, null, new ReturnValue() { Value = result, Type = "CommunicationServices.Comms.CommsResult" }));

            return result;
        }

        /// <summary>
        /// RxMessage calls this with one argument, which selects this overload over the protected
        /// virtual one that takes sender and args.
        /// </summary>
        private void OnMessageReceived(CANMessageEx message)
        {
            // Each message gets its own task, so handlers run off the reader thread and do not
            // hold up the next read. Tasks for successive messages may run in any order, and a
            // handler's exception stays in its task rather than ending the reader loop.
            Task.Factory.StartNew(() =>
            {
                var messageReceivedDelegate = new MessageReceivedEventArgs { Message = message };
                // The virtual hook runs before the event's subscribers, and both receive the same
                // args object.
                OnMessageReceived(this, messageReceivedDelegate);
                MessageReceived(this, messageReceivedDelegate);
                return true;
            });
        }

        public override void CloseConnection()
        {
            string ModuleName = "CloseConnection";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName));

            // The reader is told to stop, with its one-second wait, before the base closes the
            // connection it reads from.
            StopAsyncReading();
            base.CloseConnection();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        public override void SuspendConnection()
        {
            string ModuleName = "SuspendConnection";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName));

            // Stopped before suspending, as in CloseConnection; ResumeConnection starts it again.
            StopAsyncReading();
            base.SuspendConnection();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        public async override Task<ICommsResult> ResumeConnection()
        {
            string ModuleName = "ResumeConnection";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName));

            // Stays null if the base resume throws, so in that case this method returns null,
            // whereas OpenConnection returns a failure result.
            ICommsResult result = null;

            try
            {
                result = await base.ResumeConnection();
                // As in OpenConnection, reading restarts only on success.
                if (result.IsSuccess)
                {
                    StartAsyncReading();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "ResumeConnection failed.", _className, ModuleName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName, null, new ReturnValue() { Value = result, Type = "CommunicationServices.Comms.CommsResult" }));

            return result;
        }

        #region Utility methods

        /// <summary>
        /// Reads a bitlength-bit field starting at startIndex from payload. For BigEndian, position
        /// p is bit p % 8 (0 = least significant) of byte p / 8, and the field runs upward through
        /// later bytes: bytes 34 12, start 0 and length 16 give 0x1234. For LittleEndian,
        /// startIndex numbers bits the same way, but the field runs from that bit toward the byte's
        /// low end and on into the next byte's top bit: bytes 12 34, start 7 and length 16 give
        /// 0x1234.
        /// </summary>
        public int ExtractBitsAsInt32(byte[] payload, int startIndex, int bitlength, ByteOrder dataByteOrder)
        {
            StringBuilder sb = new StringBuilder();

            //Calculate startIndex Byte, returns the correct startIndex to start from for Little Endian & Big Endian
            if (dataByteOrder == ByteOrder.LittleEndian)
            {
                // Maps the bit number to its place in a most-significant-first byte string: 7
                // becomes 0, 0 becomes 7 and 12 becomes 11.
                startIndex = (startIndex / 8) * 8 + (7 - (startIndex % 8));
            }

            //First convert all the given bytes to binary value & build a string
            foreach (byte b in payload)
            {
                // Convert.ToString gives the most significant bit first and drops leading zeros,
                // so PadLeft restores all eight digits; 5 becomes 00000101.
                string byteString = Convert.ToString(b, 2).PadLeft(8, '0');

                //BigEndian Reverse the string to count the bits right to left. 
                //If LittleEndian it's already reversed
                if (dataByteOrder == ByteOrder.BigEndian)
                {
                    byteString = ReverseString(byteString);
                }

                sb.Append(byteString);
            }

            //extract the substring of required length from the startIndex
            var interestedString = sb.ToString().Substring(startIndex, bitlength);

            //LittleEndian reverse the string again because we started reading from right to left
            //BigEndian - ToInt32 expects left to right, therefore reverse it again
            if (dataByteOrder == ByteOrder.LittleEndian)
            {
                // The field was read most significant bit first, so it parses as it stands. Up to
                // 32 bits fit, and a 32-bit field with its top bit set comes back negative. A
                // start plus length past the payload's last bit makes Substring throw.
                return Convert.ToInt32(interestedString, 2);
            }
            else
            {
                // Here the field was read least significant bit first, so it is reversed before
                // parsing.
                return Convert.ToInt32(ReverseString(interestedString), 2);
            }
        }

        /// <summary>
        /// Reverses UTF-16 code units, which is enough for the strings of 0 and 1 built here.
        /// </summary>
        public static string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Writes one parameter's raw value into the 64-character bit string that WriteCANMessage
        /// builds. Character 0 is bit 63 of the final 64-bit value and character 63 is bit 0. A
        /// parameter with no properties leaves the string unchanged.
        /// </summary>
        protected virtual void WriteBitsToPayloadString(ref string payload, ParameterValue parameterValue)
        {
            ParameterProperties properties = GetProperties(parameterValue.Id);
            if (properties != null)
            {
                // The raw value is (value - Offset) / ScalarMultiplier, rounded to the nearest
                // integer (halves go to even). For example, value 50, offset -40 and multiplier
                // 0.5 give 180, which is "10110100"; leading zeros fill it to BitLength, so 1 in
                // an 8-bit field is "00000001".
                var valueInBinary = Convert.ToString(Convert.ToInt32((Convert.ToDouble(parameterValue.Value) - properties.Offset) / properties.ScalarMultiplier), 2).PadLeft(properties.BitLength, '0');
                // The field's low bit, StartBit, is character 63 - StartBit, so its first
                // character is 64 - StartBit - BitLength. For StartBit 8 and BitLength 4, the
                // field fills characters 52 to 55, which are bits 11 down to 8. A StartBit +
                // BitLength above 64 makes the index negative, and Substring throws.
                var index = 63 - properties.StartBit - properties.BitLength + 1;

                // A raw value wider than BitLength is written whole and carries on into lower
                // bits; this happens when the value is too large for the field or negative, which
                // gives 32 digits. If it reaches past character 63, the Substring below throws.
                var result = payload.Substring(0, index) + valueInBinary;

                // Only as many characters as valueInBinary holds are replaced, so the payload
                // keeps its length.
                payload = result + payload.Substring(result.Length);
            }
        }
        #endregion

        #region IRawCANCommService

        /// <summary>
        /// Writes a raw CAN message
        /// </summary>
        /// <param name="canIdentifier">The CAN identifier of the message.</param>
        /// <param name="messageType">The CAN message type.</param>
        /// <param name="payload">The raw bytes for the message to send.</param>
        public void Write(int canIdentifier, byte messageType, byte[] payload)
        {
            // Same send path as Read: the frame goes out unchanged through ReadWriteParameter.
            var ModuleName = "Write";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "canIdentifier", Value = canIdentifier, Type = "System.Int32" },
                        new Argument() { Name = "messageType", Value = messageType, Type = "System.Byte" },
                        new Argument() { Name = "payload", Value = payload, Type = "System.Byte[]" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            ReadWriteParameter(canIdentifier, messageType, payload);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }

        /// <summary>
        /// Keys with no properties are skipped and left out of the returned list. That list names
        /// each parameter written, in the dictionary's enumeration order.
        /// </summary>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            var ModuleName = "Write";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "values", Value = values, Type = "System.Collections.Generic.Dictionary<string, ParameterValue>" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            var result = new List<string>();
            foreach (var parameter in values)
            {
                var properties = GetProperties(parameter.Key);
                if (properties != null)
                {
                    // The cache must be updated first, because WriteCANMessage reads every field's
                    // value from _parameterCache.
                    _parameterCache[parameter.Key].Value = parameter.Value.Value;
                    // One frame is sent per accepted parameter. Two parameters on the same CAN
                    // identifier therefore produce two frames, and the first carries only the
                    // first new value.
                    WriteCANMessage((int)properties.CANId);
                    result.Add(parameter.Key);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName, null, new ReturnValue() { Type = "System.Collections.Generic.List<string>", Value = result}));

            return result;
        }

        /// <summary>
        /// Rebuilds and sends the whole frame for one identifier from the cached values of every
        /// parameter mapped to it, so fields the caller did not change are resent with their cached
        /// values.
        /// </summary>
        protected virtual void WriteCANMessage(int identifier)
        {
            var ModuleName = "WriteCANMessage";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>()
                    {
                        new Argument() { Name = "identifier", Value = identifier, Type = "System.Int32" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Enter", _className, ModuleName, arguments));
            }

            // The key is the identifier's decimal string, matching how _canMsgFilter is keyed;
            // with no entry, nothing is sent.
            if (_canMsgFilter.TryGetValue(identifier.ToString(), out List<string> parameterNames))
            {
                // Enumerating a copy lets the list held in the filter change without invalidating
                // this loop.
                List<string> parameterCopy = new List<string>(parameterNames);
                if (parameterCopy.Count > 0)
                {
                    // This builds a 64-character bit string (digits only, as base 2 parsing
                    // takes them) in which every field is written at positions worked out from the
                    // parameter properties.
                    var payload = "".PadRight(64, '0');
                    foreach (var parameter in parameterCopy)
                    {
                        // A null cache entry is skipped, leaving its bits zero.
                        var parameterValue = _parameterCache[parameter];
                        if (parameterValue != null)
                        {
                            WriteBitsToPayloadString(ref payload, parameterValue);
                        }
                    }
                    // Convert.ToInt64 reads the 64 digits as a two's complement value, so a set
                    // bit 63 gives a negative number without error. BitConverter uses the
                    // machine's byte order; on a little-endian machine byte 0 holds bits 0 to 7.
                    // An 8-bit field at StartBit 0 with raw value 180 therefore sends B4 00 00 00
                    // 00 00 00 00.
                    var bytes = BitConverter.GetBytes(Convert.ToInt64(payload, 2));
                    // Write can message
                    ReadWriteParameter(identifier, 1, bytes);

                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", _className, ModuleName));
        }
        #endregion
    }
}
