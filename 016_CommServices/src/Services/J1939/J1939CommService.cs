/*
 * Sends J1939 requests and frames over a VCI channel and runs a background loop that reads
 * incoming CAN messages and passes them to subscribers. Outgoing requests go from ReadParameter or
 * Read into ReadWriteParameter, which wraps the identifier and payload in a CANMessageEx and sends
 * it on the controller's channel under the base class's connection id. A successful OpenConnection
 * or ResumeConnection starts one background thread. That thread calls RxMessage repeatedly until
 * CloseConnection or SuspendConnection clears the shared flag. ExtractBitsAsInt32 is a separate
 * helper that decodes a bit field from a received payload.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using CommServices.Services.RawCAN;
using System.Threading.Tasks;
using System.Reflection;

namespace CommServices.Services.J1939
{
    public class J1939CommService : CommService, IJ1939CommService
    {
        /// <summary>
        /// The background reader; it is null whenever no loop has been started, and
        /// StartAsyncReading uses that null to avoid starting a second thread.
        /// </summary>
        private Thread _readMsgThread;
        /// <summary>
        /// Loop condition for ReadMessages, written from the caller's thread and read on the reader
        /// thread.
        /// </summary>
        private bool _readAsynchronously;
        /// <summary>
        /// Last received frame, stored as a length byte at index 0 followed by the data bytes from
        /// index 1; each RxMessage call overwrites it.
        /// </summary>
        private readonly byte[] _received = new byte[4120];

        /// <summary>
        /// Starts with an empty handler so RxMessage can raise the event without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived = (sender, e) => { };

        public J1939CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            // The declaring type of this constructor is J1939CommService, so log lines carry that
            // name even for a derived instance, unless the derived constructor overwrites
            // _className afterwards.
            _className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        public J1939CommService(string workingDir, IMetadataService metadataService, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, metadataService, commsConfigurations)
        {
            _className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        /// <summary>
        /// Only transmits the frame as given; any reply comes back through the receive loop and the
        /// MessageReceived event, not through this call.
        /// </summary>
        public void Read(int canIdentifier, byte messageType, byte[] payload)
        {
            string methodName = "Read";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.J1939Core))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "canIdentifier", Value = canIdentifier, Type = "System.Int32" });
                args.Add(new Argument { Name = "messageType", Value = messageType, Type = "System.Byte" });
                args.Add(new Argument { Name = "payload", Value = payload, Type = "System.Byte[]" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, args, null), LogLevel.J1939Core);
            }

            ReadWriteParameter(canIdentifier, messageType, payload);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, null), LogLevel.J1939Core);
        }

        /// <summary>
        /// Sends a message on the CAN network.
        /// </summary>
        /// <param name="canIdentifier">CAN identifier.</param>
        /// <param name="messageType">Specifies a 0 for CAN type message and any other value for CANFD type message.</param>
        /// <param name="payload">Typically specifies PGN.</param>
        protected void ReadWriteParameter(int canIdentifier, byte messageType, byte[] payload)
        {
            string methodName = "ReadWriteParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.J1939Core))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "canIdentifier", Value = canIdentifier, Type = "System.Int32" },
                    new Argument { Name = "messageType", Value = messageType, Type = "System.Byte" },
                    new Argument { Name = "payload", Value = payload, Type = "System.Byte[]" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, args, null), LogLevel.J1939Core);
            }

            // A messageType of 0 gives a false flag, and any other value gives true.
            CANMessageEx canMessage = new CANMessageEx((uint)canIdentifier, payload, (messageType == 0 ? false : true));
            // Requires an open connection, because it uses _controller and _connectionID set up
            // through the base class's OpenConnection.
            _controller.VCIChannel.Send(_connectionID, canMessage);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, null), LogLevel.J1939Core);
        }

        /// <summary>
        /// Builds a J1939 request for the given PGN, addressed to sourceAddress and sent from
        /// toolAddress.
        /// </summary>
        protected void ReadParameter(int pgn, int sourceAddress, int toolAddress)
        {
            string methodName = "ReadParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.J1939Core))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "pgn", Value = pgn, Type = "System.Int32" });
                args.Add(new Argument { Name = "sourceAddress", Value = sourceAddress, Type = "System.Int32" });
                args.Add(new Argument { Name = "toolAddress", Value = toolAddress, Type = "System.Int32" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, args, null), LogLevel.J1939Core);
            }

            // Passes messageType 1, so the frame is built with the CANMessageEx flag set to true.
            ReadWriteParameter(GetCANIdentifier(sourceAddress, toolAddress), 1, GetPayload(pgn));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, null), LogLevel.J1939Core);
        }

        /// <summary>
        /// Only the low 8 bits of each address are used because of the byte casts; for example,
        /// sourceAddress 0x117 ends up as 0x17 in the PS field. The priority term 6 &lt;&lt; 26 is
        /// 0x18000000, and the bits between it and the 0xEA field stay zero.
        /// </summary>
        private int GetCANIdentifier(int sourceAddress, int toolAddress)
        {
            string methodName = "GetCANIdentifier";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.J1939Core))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "sourceAddress", Value = sourceAddress, Type = "System.Int32" },
                    new Argument { Name = "toolAddress", Value = toolAddress, Type = "System.Int32" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, args, null), LogLevel.J1939Core);
            }

            // A J1939 request (PF 0xEA) at priority 6, to the node (PS) from the tool (SA). For
            // example, sourceAddress 0x17 and toolAddress 0xF9 give 0x18EA17F9.
            int returnValue = (6 << 26) | (0xEA << 16) | ((byte)sourceAddress << 8) | (byte)toolAddress;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null,
                new ReturnValue { Value = returnValue, Type = "System.Int32" }), LogLevel.J1939Core);

            return returnValue;
        }

        /// <summary>
        /// Bits of pgn above bit 23 are dropped, so 0x1FECA gives CA EC 01 and anything higher is
        /// cut to three bytes.
        /// </summary>
        protected byte[] GetPayload(int pgn)
        {
            // A J1939 request carries the PGN in three bytes, low byte first. For example, 0xFECA
            // becomes CA FE 00.
            return new byte[] { (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16) };
        }

        /// <summary>
        /// Hook for derived classes. RxMessage calls it on the same task and before the
        /// MessageReceived subscribers, so an override runs first for each message.
        /// </summary>
        protected virtual void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
        }

        /// <summary>
        /// Reads the next message for this service's connection id from the given channel;
        /// RxMessage treats a null result, or one with null Data, as a failed read.
        /// </summary>
        public CANMessageEx ExecuteRxService(IVCIChannel channel)
        {
            return channel.Read(_connectionID, true);
        }

        /// <summary>
        /// Does nothing if a reader thread already exists, so repeated successful opens or resumes
        /// start at most one loop.
        /// </summary>
        public void StartAsyncReading()
        {
            // IsBackground keeps this thread from holding the process open at exit.
            if (_readMsgThread == null)
            {
                // Spawn a thread that will read messages continously from the CAN network
                _readMsgThread = new Thread(new ThreadStart(ReadMessages))
                {
                    IsBackground = true
                };

                // The flag is set before Start so the loop's first check sees true and does not
                // exit at once.
                _readAsynchronously = true;
                _readMsgThread.Start();
            }
        }

        /// <summary>
        /// Does not join the thread. It clears the flag and waits a fixed second so that the loop
        /// can finish its current RxMessage and see the flag.
        /// </summary>
        public void StopAsyncReading()
        {
            _readAsynchronously = false;
            Thread.Sleep(1000);
            // Clearing the reference lets a later StartAsyncReading create a new thread.
            _readMsgThread = null;
        }

        /// <summary>
        /// Thread body. Each pass makes one RxMessage call, and the loop checks the flag only
        /// between calls.
        /// </summary>
        protected void ReadMessages()
        {
            string methodName = "ReadMessages";
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName,
                                                                 null, null), LogLevel.J1939Core);
            // A failed read returns false but does not end the loop; only StopAsyncReading ends
            // it.
            while (_readAsynchronously)
            {
                RxMessage();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName,
                                                                 null, null), LogLevel.J1939Core);
        }


        /// <summary>
        /// Reads a message received from the ECUs, raises the 'MessageReceived' event for it
        /// and stores its data in the receive buffer.
        /// </summary>
        public virtual bool RxMessage()
        {
            string methodName = "RxMessage";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName,
                                                                 null, null), LogLevel.J1939Core);

            // Without an open controller and channel there is nothing to read, so the method logs
            // an error and returns false.
            if ((_controller != null) && (_controller.VCIChannel != null))
            {
                CANMessageEx msg = ExecuteRxService(_controller.VCIChannel);


                if ((msg != null) && (msg.Data != null))
                {
                    // Handlers run on a thread-pool task and are not awaited. They receive the
                    // CANMessageEx itself, so they are not affected when the copy into _received
                    // below overwrites the buffer on the next read.
                    Task.Factory.StartNew(() =>
                    {
                        MessageReceivedEventArgs args = new MessageReceivedEventArgs { Message = msg };
                        OnMessageReceived(this, args);

                        MessageReceived(this, args);
                        return true;
                    });

                    // For an 8-byte frame, index 0 gets 8 and indexes 1 to 8 get the data bytes.
                    this._received[0] = (byte)msg.Data.Length;
                    for (int index = 0; index < msg.Data.Length; index++)
                    {
                        this._received[index + 1] = msg.Data[index];
                    }

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName,
                                                                         null,
                                                                         new ReturnValue { Type = "System.Boolean", Value = true }), LogLevel.J1939Core);
                    return true;
                }
                else
                {
                    // Reached when the channel returned no message or a message without data.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Channel failed to read message.", _className, methodName,
                                                                         null, null), LogLevel.Error);
                }

            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Controller is NULL or Channel is not initialised.",
                                                                     _className, methodName, null, null), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null,
                                                                 new ReturnValue { Type = "System.Boolean", Value = false }), LogLevel.J1939Core);
            return false;
        }

        /// <summary>
        /// The base class opens the connection first, and the reader starts only if that reports
        /// success, because the loop needs the channel and connection id it sets up.
        /// </summary>
        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true,
                                                                CancellationToken cancellationToken = default(CancellationToken))
        {
            string methodName = "OpenConnection";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.J1939Core))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "controller", Value = _controller, Type = "Services.Controller" },
                    new Argument { Name = "startTesterPresent", Value = startTesterPresent, Type = "System.Boolean" },
                    new Argument { Name = "cancellationToken", Value = cancellationToken, Type = "System.Threading.CancellationToken" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, args, null), LogLevel.J1939Core);
            }

            // Defaults to a failure result, so if the base call throws, the caller still gets
            // OpenConnectionFailed instead of an exception.
            ICommsResult response = new CommsResult(CommsErrorCode.OpenConnectionFailed);
            try
            {
                response = await base.OpenConnection(controller, startTesterPresent, cancellationToken);
                if (response.IsSuccess)
                    StartAsyncReading();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Try/Catch Exception occurred: ", _className, methodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, new ReturnValue { Value = response, Type = "Common.ICommsResult" }), LogLevel.J1939Core);
            return response;
        }

        public override void CloseConnection()
        {
            string methodName = "CloseConnection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName,
                                                                 null,
                                                                 null), LogLevel.J1939Core);

            // Stops the reader before the base class closes the connection, so the loop has had a
            // second to stop reading from the channel.
            StopAsyncReading();            
            base.CloseConnection();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, null), LogLevel.J1939Core);
        }

        public override void SuspendConnection()
        {
            string methodName = "SuspendConnection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, null, null), LogLevel.J1939Core);

            // Same order as CloseConnection: the reader is stopped first, and ResumeConnection
            // starts it again.
            StopAsyncReading();
            base.SuspendConnection();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, null), LogLevel.J1939Core);
        }

        public override async Task<ICommsResult> ResumeConnection()
        {
            string methodName = "ResumeConnection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Enter, _className, methodName, null, null), LogLevel.J1939Core);

            // Starts as null, so if the base call throws, the exception is logged and the caller
            // receives null.
            ICommsResult response = null;
            try
            {
                response = await base.ResumeConnection();
                if (response.IsSuccess)
                    StartAsyncReading();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Try/Catch Exception occurred: ", _className, methodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.J1939Core, CLogMsgTag.Leave, _className, methodName, null, new ReturnValue { Value = response, Type = "Common.ICommsResult" }), LogLevel.J1939Core);
            return response;
        }




        /// <summary>
        /// Extracts bits from an array of bytes
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="dataByteOrder">Little endian (1) or Big endian (0) data byte order</param>
        /// <param name="startIndex">The bit start index within the payload</param>
        /// <param name="bitlength">The number of bits being extracted</param>
        /// <returns></returns>
        public int ExtractBitsAsInt32(byte[] payload, int startIndex, int bitlength, ByteOrder dataByteOrder)
        {
            StringBuilder binary = new StringBuilder();

            if (dataByteOrder == ByteOrder.INTEL)
            {
                // For INTEL, the bit position within its byte is mirrored, so bit n of the byte
                // maps to string position 7 - n. For example, startIndex 7 maps to 0 and
                // startIndex 8 maps to 15.
                startIndex = ((startIndex / 8) * 8) + (7 - (startIndex % 8));
            }

            // Each byte becomes eight characters, most significant bit first, in payload order;
            // {0x12, 0x34} gives 0001001000110100.
            foreach (byte b in payload)
            {
                string bs = Convert.ToString(b, 2).PadLeft(8, '0');
                if (dataByteOrder == ByteOrder.MOTOROLA)
                {
                    // For MOTOROLA, each byte's characters are reversed, so string position 0
                    // holds bit 0 of the first byte.
                    bs = ReverseString(bs);
                }

                binary.Append(bs);
            }

            // Throws ArgumentOutOfRangeException if startIndex plus bitlength exceeds eight times
            // the payload length.
            string m = binary.ToString().Substring(startIndex, bitlength);
            // Worked examples with {0x12, 0x34}. INTEL with startIndex 7 and length 16 reads from
            // position 0 and returns 0x1234. MOTOROLA with startIndex 0 and length 16 reverses
            // 0100100000101100 and returns 0x3412. A 32-bit field whose top bit is 1 comes back
            // negative, because Convert.ToInt32 with base 2 reads the string as two's complement.
            if (dataByteOrder == ByteOrder.INTEL)
                return System.Convert.ToInt32(m, 2);
            else
                return System.Convert.ToInt32(ReverseString(m), 2);
        }



        /// <summary>
        /// Used on each byte's bit string and again on the extracted MOTOROLA field, so that the
        /// field's first bit becomes its least significant.
        /// </summary>
        public static string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
    }
}
