/*
 * Adapts a channel wrapper obtained through a callback to the IVCIChannel interface, tracking each
 * opened connection ID in a registry so that later calls can find the wrapper that owns it.
 * Connect picks the mediator type from the generic key/value configuration, asks the callback for
 * a wrapper and subscribes to its message event. It then translates the configuration into an
 * RP1210ChannelConfiguration, opens the connection on a thread-pool task and registers the
 * returned ID. Read, Send, the raw request methods, Ping and Disconnect all look the ID up first,
 * and an unknown ID yields an empty, null, -1 or false result. Translating the configuration also
 * stores tester-present data and an expected response byte, which Ping later uses and Disconnect
 * clears.
 */
namespace CommServices.Services.VCIs.RP1210c
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Applications.Core;
    using Common;
    using Common.Models;
    using Diagnostics.Communications;
    using MetadataServices.Models;

    /// <summary>
    /// One instance per channel ID, which is fixed at construction. It can hold several connections
    /// at once, and all of them share the tester-present settings and the latest channel
    /// configuration.
    /// </summary>
    internal class RP1210VCIChannel : IVCIChannel
    {
        public VCIChannelProperties ChannelProperties { get; } = new VCIChannelProperties();

        /// <summary>
        /// Declaring type's name, resolved once through reflection and used as the class part of
        /// every log message.
        /// </summary>
        private readonly string className = MethodBase.GetCurrentMethod()!.DeclaringType!.Name;
        /// <summary>
        /// Serialises the raw request methods and Ping so only one request runs on this channel at
        /// a time. Ping calls ExecuteRawRequest while already holding it, which works because
        /// Monitor locks are reentrant for the owning thread.
        /// </summary>
        private readonly object channelCommsSyncLock = new object();
        private readonly uint uniqueIdentifier;
        /// <summary>
        /// Hex string sent by Ping, set from configuration during Connect and cleared by
        /// Disconnect. Null or empty makes Ping report success without sending anything.
        /// </summary>
        private string testerPresentsData = "";
        /// <summary>
        /// Byte position and expected value that Ping checks in the response. -1 means not
        /// configured or unparsable, and an index of -1 makes every Ping that sends a request fail.
        /// </summary>
        private int responseDataIndex = -1;
        private int responseDataValue = -1;

        /// <summary>
        /// Supplied by the channel owner to produce the wrapper for a channel ID and mediator type.
        /// A null return makes Connect fail with FailedToLoadCANChannel.
        /// </summary>
        public delegate RP1210ChannelWrapper GetChannelWrapperCallbackDelegate(uint channelID, MediatorType mediatorType);

        /// <inheritdoc />
        public event EventHandler<Tuple<IVCIChannel, CANMessageEx>> MessageReceived = delegate { };

        /// <inheritdoc />
        public event EventHandler<CANMessageReceivedEventArgs> MessageReceivedEx = delegate { };

        private readonly GetChannelWrapperCallbackDelegate getChannelWrapperCallback;

        /// <summary>
        /// Rebuilt on every Connect by GetChannelConfiguration and stays null until the first
        /// Connect. ExecuteFunctionalRawRequest reads its EcuMappings.
        /// </summary>
        public RP1210ChannelConfiguration rP1210ChannelConfiguration { get; set; }

        /// <summary>
        /// Maps connection IDs to the wrapper that opened them. For this class a connection exists
        /// only while it is in here, and IsConnected depends only on this registry.
        /// </summary>
        private readonly VCIChannelConnectionRegistry ConnectionRegistry;

        public RP1210VCIChannel(uint channelID, GetChannelWrapperCallbackDelegate callbackDelegate)
        {
            this.ConnectionRegistry = new VCIChannelConnectionRegistry();
            this.uniqueIdentifier = channelID;
            this.getChannelWrapperCallback = callbackDelegate;
        }

        public uint Id => this.uniqueIdentifier;

        /// <inheritdoc />
        public async Task<ICommsResult> Connect(VCIChannelConfiguration<string, object> channelConfiguration, CancellationToken cancellationToken = default)
        {
            string mName = nameof(Connect);
            CommsResult finalResult;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument>() { new Argument() { Name = nameof(channelConfiguration), Value = channelConfiguration, Type = nameof(VCIChannelConfiguration<string, object>) }, new Argument() { Name = nameof(cancellationToken), Value = cancellationToken, Type = nameof(CancellationToken) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", className, mName, arguments), LogLevel.Trace);
            }

            // uint.MaxValue is the "no connection" sentinel. The wrapper's Connect returns it on
            // failure, and the catch blocks also see it when the failure came before a connection
            // was opened.
            uint connectionID = uint.MaxValue;
            RP1210ChannelWrapper? channel = null;

            try
            {
                // Resolved first because the callback needs the mediator type to pick the wrapper.
                MediatorType mediatorType = this.GetMediatorType(channelConfiguration);

                channel = this.getChannelWrapperCallback(this.uniqueIdentifier, mediatorType);
                if (channel == null)
                {
                    return new CommsResult(CommsErrorCode.FailedToLoadCANChannel);
                }
                // Subscribing before the connect call means messages raised as soon as the
                // connection opens are forwarded. Every failure path below detaches the handler
                // again unless the connection ended up registered.
                channel.InternalChannel.MessageReceived += this.onChannelMessageReceived;

                // GetChannelConfiguration runs inside the task, so its exceptions (an unsupported
                // protocol, a wrongly typed value) land in the general catch as
                // OpenConnectionFailed. The token only stops the task from starting; once started,
                // the blocking connect call runs to completion.
                await Task.Run(() => connectionID = channel.Connect(this.GetChannelConfiguration(channelConfiguration)), cancellationToken);

                // The wrapper reports failure through the sentinel rather than an exception, so
                // the handler must be detached here.
                if (connectionID == uint.MaxValue)
                {
                    channel.InternalChannel.MessageReceived -= this.onChannelMessageReceived;
                    finalResult = new CommsResult(CommsErrorCode.OpenConnectionFailed);
                }
                else
                {
                    this.ConnectionRegistry.Add(connectionID, channel);
                    finalResult = new CommsResult(true, connectionID);
                }
            }
            catch (OperationCanceledException ex)
            {
                // DisconnectOnException acts only on a registered ID. When cancellation came
                // before registration the ID is not found, it just logs, and the check below then
                // detaches the handler.
                await this.DisconnectOnException(connectionID);
                // If the connection is still registered (it was alive, so DisconnectOnException
                // kept it), the handler stays attached so that connection keeps forwarding
                // messages.
                if (channel != null && !this.ConnectionRegistry.TryGet(connectionID, out _))
                {
                    channel.InternalChannel.MessageReceived -= this.onChannelMessageReceived;
                }
                finalResult = new CommsResult(CommsErrorCode.ConnectionRequestAborted);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, null, this.className, mName, null, null, ex), LogLevel.Error);
            }
            catch (Exception ex)
            {
                // Same cleanup as the cancellation path, but the result code is
                // OpenConnectionFailed.
                await this.DisconnectOnException(connectionID);
                if (channel != null && !this.ConnectionRegistry.TryGet(connectionID, out _))
                {
                    channel.InternalChannel.MessageReceived -= this.onChannelMessageReceived;
                }
                finalResult = new CommsResult(CommsErrorCode.OpenConnectionFailed);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, null, this.className, mName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = finalResult, Type = nameof(ICommsResult) }), LogLevel.Trace);

            return finalResult;
        }

        /// <summary>
        /// For a registered ID whose wrapper says it is not connected, this waits five seconds,
        /// checks again and disconnects only if the connection is still down. A connection that
        /// reports connected stays registered. The delay cannot be cancelled, and the method
        /// returns true in every case.
        /// </summary>
        private async Task<bool> DisconnectOnException(uint connectionID)
        {
            string mName = nameof(DisconnectOnException);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName), LogLevel.Trace);

            if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
            {
                if (!channelWrapper.IsConnected(connectionID))
                {
                    await Task.Delay(5000);
                }
                // The registry entry is removed only when the wrapper confirms the disconnect, so
                // a failed disconnect leaves the ID registered.
                if (!channelWrapper.IsConnected(connectionID) && (channelWrapper?.Disconnect(connectionID) ?? false))
                {
                    this.ConnectionRegistry.Remove(connectionID);
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, null, this.className, mName), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = true, Type = nameof(Boolean) }), LogLevel.Trace);
            return true;
        }

        /// <summary>
        /// Shared by every connection's wrapper. Each message is raised on both events, and
        /// ConvertCANMessage is called separately for each so the two sets of subscribers get
        /// distinct objects. Only the Ex event carries the connection ID.
        /// </summary>
        private void onChannelMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            this.MessageReceived(this, new Tuple<IVCIChannel, CANMessageEx>(this, this.ConvertCANMessage(e.Message)));
            this.MessageReceivedEx(this, new CANMessageReceivedEventArgs(e.ConnectionId, this, this.ConvertCANMessage(e.Message)));
        }


        /// <summary>
        /// The tester-present and response settings are cleared before the lookup. They belong to
        /// the channel, so disconnecting any connection, even an unknown ID, clears them for all
        /// connections.
        /// </summary>
        public bool Disconnect(uint connectionID)
        {
            this.testerPresentsData = "";
            this.responseDataIndex = -1;
            this.responseDataValue = -1;
            if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
            {
                // The handler is detached before the wrapper disconnects. If the wrapper then
                // reports failure, the entry stays registered, no longer forwards messages, and
                // the method returns false.
                channelWrapper.InternalChannel.MessageReceived -= this.onChannelMessageReceived;
                if ((channelWrapper?.Disconnect(connectionID) ?? false))
                {
                    this.ConnectionRegistry.Remove(connectionID);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the wrapper about the live link state, unlike IsConnected, which only checks for
        /// registered IDs.
        /// </summary>
        public bool IsConnectionActive(uint connectionID)
        {
            if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
            {
                return channelWrapper.IsConnected(connectionID);
            }
            return false;
        }

        /// <summary>
        /// True while at least one ID is registered, whether or not its link is still up.
        /// </summary>
        public bool IsConnected { get => this.ConnectionRegistry.ConnectionIds.Count() > 0; }

        /// <summary>
        /// waitTillRead is passed straight to the wrapper. An unknown ID gives null without
        /// reading.
        /// </summary>
        public CANMessageEx? Read(uint connectionID, bool waitTillRead)
        {
            if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
            {
                CANMessageEx? result = this.ConvertCANMessage(channelWrapper.InternalChannel.Read(connectionID, waitTillRead));

                return result;
            }
            return null;
        }

        /// <summary>
        /// Copies the fields, including Protocol, into the wrapper's message type and returns the
        /// wrapper's status code unchanged. -1 means the ID is not registered.
        /// </summary>
        public short Send(uint connectionID, CANMessageEx canMessage)
        {
            var canMessageW = new CANMessageWrapper()
            {
                Id = canMessage.Id,
                IsExtended = canMessage.IsExtendedMessage,
                Data = canMessage.Data,
                Protocol = canMessage.Protocol
            };
            if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
            {
                return channelWrapper.InternalChannel.Send(connectionID, canMessageW);
            }
            return -1;
        }

        /// <summary>
        /// Dispatches on the runtime type of InternalChannel, trying D-PDU first and then RP1210.
        /// An unknown ID or any other channel type returns an empty array instead of throwing.
        /// </summary>
        public byte[] ExecuteRawRequest(uint connectionID, byte[] requestBytes, int timeoutMilliseconds)
        {
            lock (this.channelCommsSyncLock)
            {
                var result = Array.Empty<byte>();
                if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
                {
                    var dpduChannel = channelWrapper.InternalChannel as DPDUCANChannelWrapper;
                    if (dpduChannel != null)
                    {
                        result = dpduChannel.ExecuteRawRequest(connectionID, requestBytes, timeoutMilliseconds);
                    }
                    else
                    {
                        var rp1210Channel = channelWrapper.InternalChannel as RP1210CANChannelWrapper;
                        if (rp1210Channel != null)
                        {
                            result = rp1210Channel.ExecuteRawRequest(connectionID, requestBytes, timeoutMilliseconds);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Same dispatch as the timed overload, but leaves the timeout to each wrapper's own
        /// default. Ping uses this overload.
        /// </summary>
        public byte[] ExecuteRawRequest(uint connectionID, byte[] requestBytes)
        {
            lock (this.channelCommsSyncLock)
            {
                var result = Array.Empty<byte>();
                if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
                {
                    var dpduChannel = channelWrapper.InternalChannel as DPDUCANChannelWrapper;
                    if (dpduChannel != null)
                    {
                        result = dpduChannel.ExecuteRawRequest(connectionID, requestBytes);
                    }
                    else
                    {
                        var rp1210Channel = channelWrapper.InternalChannel as RP1210CANChannelWrapper;
                        if (rp1210Channel != null)
                        {
                            result = rp1210Channel.ExecuteRawRequest(connectionID, requestBytes);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Only D-PDU channels support functional requests. RP1210 channels and unknown IDs get an
        /// empty dictionary. The ECU identifiers passed in are the UniqueRespIdentifier values from
        /// the mappings built by the most recent Connect.
        /// </summary>
        public Dictionary<uint, byte[]> ExecuteFunctionalRawRequest(uint connectionID, byte[] requestBytes, int timeoutMilliseconds)
        {
            lock (this.channelCommsSyncLock)
            {
                var results = new Dictionary<uint, byte[]>();
                if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper))
                {
                    var dpduChannel = channelWrapper.InternalChannel as DPDUCANChannelWrapper;
                    if (dpduChannel != null)
                    {
                        var ecus = this.rP1210ChannelConfiguration.EcuMappings.Select(ecu => ecu.UniqueRespIdentifier).ToArray();
                        results = dpduChannel.ExecuteRawRequestFunctional(connectionID, requestBytes, timeoutMilliseconds, ecus);
                    }
                }
                return results;
            }
        }

        public bool Ping(uint connectionID)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            bool result = false;
            lock (this.channelCommsSyncLock)
            {
                // if it hasn't been specified in metadata, assume it is supported
                if (string.IsNullOrEmpty(this.testerPresentsData))
                {
                    result = true;
                }
                else if (this.ConnectionRegistry.TryGet(connectionID, out RP1210ChannelWrapper channelWrapper) && !string.IsNullOrWhiteSpace(this.testerPresentsData))
                {
                    // Two hex digits per byte, e.g. "0A1B" becomes {0x0A, 0x1B}.
                    byte[] requestBytes = this.ConvertStringToBytes(this.testerPresentsData);
                    byte[] respDetailBytes = this.ExecuteRawRequest(connectionID, requestBytes);
                    // Success needs the byte at the configured index to equal the expected value.
                    // With index 1, value 0x20 and response {0x10, 0x20}, the result is true. A
                    // response of length 1 fails the length check, and index -1 always fails.
                    if (respDetailBytes != null && respDetailBytes.Length > 0 && this.responseDataIndex >= 0 && respDetailBytes.Length > this.responseDataIndex && respDetailBytes[this.responseDataIndex] == this.responseDataValue)
                    {
                        result = true;
                    }
                }
                else
                {
                    // Logs only a trace entry for the not-registered or whitespace case; no
                    // request is sent.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName), LogLevel.Trace);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the decimal number between the first '{' and the first '}'. For "{2}4A" the
        /// result is 2. Null or empty input, a missing '}' (negative substring length) or
        /// non-numeric text is logged and returns -1. Without a '{' the number is read from the
        /// start, e.g. "5}" gives 5.
        /// </summary>
        private int ExtractIndex(string str)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>() { new Argument { Name = nameof(str), Value = str, Type = nameof(String) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName, args), LogLevel.Trace);
            }

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    var startIndex = str.IndexOf('{') + 1;
                    var endIndex = str.IndexOf('}');
                    var value = str.Substring(startIndex, endIndex - startIndex);
                    // The value is parsed twice, once for the trace log and once for the return.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = int.Parse(value), Type = nameof(Int32) }), LogLevel.Trace);
                    return int.Parse(value);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, null, this.className, mName, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName), LogLevel.Trace);
            return -1;
        }

        /// <summary>
        /// Parses everything after the first '}' as hexadecimal. For "{2}4A" that is 0x4A, or 74.
        /// Without a '}' the whole string is parsed, so "4A" also gives 74. Null, empty or parse
        /// failures are logged and return -1.
        /// </summary>
        private int ExtractResponseValue(string str)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = nameof(str), Value = str, Type = nameof(String) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName, args), LogLevel.Trace);
            }

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    int endIndex = str.IndexOf('}') + 1;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = Convert.ToInt32(str.Substring(endIndex), 16), Type = nameof(Int32) }), LogLevel.Trace);
                    return Convert.ToInt32(str.Substring(endIndex), 16);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, null, this.className, mName, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName), LogLevel.Trace);
            return -1;
        }

        /// <summary>
        /// The result is passed to the wrapper callback in Connect, and therefore decides whether
        /// ExecuteRawRequest later takes the D-PDU or the RP1210 branch.
        /// </summary>
        private MediatorType GetMediatorType(VCIChannelConfiguration<string, object> channelConfiguration)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>() { new Argument { Name = nameof(channelConfiguration), Value = channelConfiguration, Type = nameof(VCIChannelConfiguration<string, object>) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName, args), LogLevel.Trace);
            }

            // Only an exact match with the KPIT_DPDU enum name selects D-PDU. A missing key, a
            // non-string value or any other text falls back to NATIVE.
            if (channelConfiguration.ContainsKey(CommonConstants.VCI_MODE_KEY_NAME) && (channelConfiguration[CommonConstants.VCI_MODE_KEY_NAME] as string ?? string.Empty) == VCIModeValue.KPIT_DPDU.ToString())
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = MediatorType.KPIT_DPDU, Type = mName }), LogLevel.Trace);
                return MediatorType.KPIT_DPDU;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = MediatorType.NATIVE, Type = mName }), LogLevel.Trace);
            return MediatorType.NATIVE;
        }

        /// <summary>
        /// Builds a fresh configuration each call and replaces the stored one. Keys that are absent
        /// keep the RP1210ChannelConfiguration defaults. The casts are unboxing conversions, so a
        /// value boxed as a different type (an int where uint is expected) throws
        /// InvalidCastException, and Connect then reports OpenConnectionFailed.
        /// </summary>
        private RP1210ChannelConfiguration GetChannelConfiguration(VCIChannelConfiguration<string, object> channelConfiguration)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>() { new Argument { Name = nameof(channelConfiguration), Value = channelConfiguration, Type = nameof(VCIChannelConfiguration<string, object>) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName, args), LogLevel.Trace);
            }

            this.rP1210ChannelConfiguration = new RP1210ChannelConfiguration();

            if (channelConfiguration.ContainsKey(CommonConstants.BAUD_RATE_KEY_NAME))
            {
                // A non-string value becomes null here and falls to the 250K default in
                // ConvertBaudRate.
                this.rP1210ChannelConfiguration.BaudRate = this.ConvertBaudRate(channelConfiguration[CommonConstants.BAUD_RATE_KEY_NAME] as string);
            }
            if (channelConfiguration.ContainsKey(CommonConstants.PROTOCOL_KEY_NAME))
            {
                // An unrecognised or non-string protocol throws, which aborts the whole Connect.
                this.rP1210ChannelConfiguration.Protocol = this.ConvertProtocol(channelConfiguration[CommonConstants.PROTOCOL_KEY_NAME] as string);
            }
            if (channelConfiguration.ContainsKey(CommonConstants.RECV_ADDR_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.ExpectedRxAddress = (uint)channelConfiguration[CommonConstants.RECV_ADDR_KEY_NAME];
            }
            if (channelConfiguration.ContainsKey(CommonConstants.SEND_ADDR_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.TxAddress = (uint)channelConfiguration[CommonConstants.SEND_ADDR_KEY_NAME];
            }
            if (channelConfiguration.ContainsKey(CommonConstants.START_TP_FLAG_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.StartTesterPresent = (bool)channelConfiguration[CommonConstants.START_TP_FLAG_KEY_NAME];
            }

            if (channelConfiguration.ContainsKey(CommonConstants.CPCS_DELAY_USECS_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.CPCsDelayMicroseconds = (uint)channelConfiguration[CommonConstants.CPCS_DELAY_USECS_KEY_NAME];
            }
            if (channelConfiguration.ContainsKey(CommonConstants.CP_STMIN_BYTE_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.CPStMinByte = (byte)channelConfiguration[CommonConstants.CP_STMIN_BYTE_KEY_NAME];
            }

            if (channelConfiguration.ContainsKey(CommonConstants.CP_P2_MAX_MS_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.CPP2MaxMilliseconds = (uint)channelConfiguration[CommonConstants.CP_P2_MAX_MS_KEY_NAME];
            }
            if (channelConfiguration.ContainsKey(CommonConstants.CP_P2STAR_MAX_MS_KEY_NAME))
            {
                this.rP1210ChannelConfiguration.CPP2StarMaxMilliseconds = (uint)channelConfiguration[CommonConstants.CP_P2STAR_MAX_MS_KEY_NAME];
            }

            if (channelConfiguration.ContainsKey(CommonConstants.TST_PRSNT_DATA_KEY_NAME))
            {
                // Assigned only when the key is present, so a reconnect without the key keeps
                // earlier data unless Disconnect has cleared it. A non-string value gives null,
                // which Ping treats as "no check".
                this.testerPresentsData = channelConfiguration[CommonConstants.TST_PRSNT_DATA_KEY_NAME] as string;
            }
            if (channelConfiguration.ContainsKey(CommonConstants.J1939_NETWORK_NAME_KEY_NAME))
            {
                // Copies the bytes so later changes to the caller's array do not reach the channel
                // configuration.
                this.rP1210ChannelConfiguration.J1939NetworkName = new byte[((byte[])channelConfiguration[CommonConstants.J1939_NETWORK_NAME_KEY_NAME]).Length];
                Array.Copy((byte[])channelConfiguration[CommonConstants.J1939_NETWORK_NAME_KEY_NAME], this.rP1210ChannelConfiguration.J1939NetworkName, ((byte[])channelConfiguration[CommonConstants.J1939_NETWORK_NAME_KEY_NAME]).Length);
            }
            if (channelConfiguration.ContainsKey(CommonConstants.POS_RESPONSE_DATA_KEY_NAME))
            {
                // Index and value come from the same string: "{2}4A" sets index 2 and value 74.
                // Either may be -1 independently if its half fails to parse.
                this.responseDataIndex = this.ExtractIndex(channelConfiguration[CommonConstants.POS_RESPONSE_DATA_KEY_NAME] as string);
                this.responseDataValue = this.ExtractResponseValue(channelConfiguration[CommonConstants.POS_RESPONSE_DATA_KEY_NAME] as string);
            }
            if (channelConfiguration.ContainsKey(CommonConstants.HANDLE_UDS_NRC21_FLAG_KEY_NAME))
            {
                // The NRC 0x21 timing keys are read only when the enable flag key is present;
                // without the flag they are ignored.
                this.rP1210ChannelConfiguration.HandleUDSNrc21 = (bool)channelConfiguration[CommonConstants.HANDLE_UDS_NRC21_FLAG_KEY_NAME];
                if (channelConfiguration.ContainsKey(CommonConstants.UDS_NRC21_COMPL_TIMOUT_KEY_NAME))
                {
                    this.rP1210ChannelConfiguration.UDSNrc21CompletionTimeout = (uint)channelConfiguration[CommonConstants.UDS_NRC21_COMPL_TIMOUT_KEY_NAME];
                }
                if (channelConfiguration.ContainsKey(CommonConstants.UDS_NRC21_REQ_TIME_KEY_NAME))
                {
                    this.rP1210ChannelConfiguration.UDSNrc21RequestTime = (uint)channelConfiguration[CommonConstants.UDS_NRC21_REQ_TIME_KEY_NAME];
                }
            }

            if (channelConfiguration.ContainsKey(CommonConstants.UDS_ADDR_MODE_KEY_NAME))
            {
                // Case-insensitive parse of the value's text. An unrecognised or null value leaves
                // the configuration's default addressing mode.
                if (Enum.TryParse(channelConfiguration[CommonConstants.UDS_ADDR_MODE_KEY_NAME]?.ToString(), true, out UDSAddressingMode udsAddressingMode))
                {
                    this.rP1210ChannelConfiguration.AddressingMode = udsAddressingMode;
                }
            }

            // A present but null value leaves EcuMappings untouched. Otherwise a new list replaces
            // any previous one, one entry per subsystem mapping.
            if (channelConfiguration.ContainsKey(CommonConstants.UDS_REGEN_MAPPING_KEY_NAME))
            {
                if (channelConfiguration[CommonConstants.UDS_REGEN_MAPPING_KEY_NAME] != null)
                {
                    var mappings = (List<SubsystemAddressMapping>)channelConfiguration[CommonConstants.UDS_REGEN_MAPPING_KEY_NAME];

                    this.rP1210ChannelConfiguration.EcuMappings = new List<EcuAddressMappingWrapper>();
                    foreach (var mapping in mappings)
                    {
                        var ecuInfo = new EcuAddressMappingWrapper();
                        // MappingId is cast to uint to serve as the identifier that functional
                        // requests pass to the D-PDU wrapper.
                        ecuInfo.UniqueRespIdentifier = (uint)mapping.MappingId;
                        ecuInfo.RequestId = mapping.RequestCanId;
                        ecuInfo.ResponseId = mapping.ResponseCanId;

                        this.rP1210ChannelConfiguration.EcuMappings.Add(ecuInfo);
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = this.rP1210ChannelConfiguration, Type = nameof(RP1210ChannelConfiguration) }), LogLevel.Trace);
            return this.rP1210ChannelConfiguration;
        }

        /// <summary>
        /// Keeps only ID, data and the extended flag. The wrapper's Protocol field is not carried
        /// into received messages, although Send sets it on outgoing ones.
        /// </summary>
        private CANMessageEx ConvertCANMessage(CANMessageWrapper message)
        {
            return new CANMessageEx(message.Id, message.Data, message.IsExtended);
        }

        /// <summary>
        /// Each guard compares the text with one of the RP1210Channel baud-rate constants. Null or
        /// any unmatched text falls to the default and selects 250K rather than failing.
        /// </summary>
        private CANBaudRate ConvertBaudRate(string baudRate)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>() { new Argument { Name = nameof(baudRate), Value = baudRate, Type = nameof(String) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName, args), LogLevel.Trace);
            }

            switch (baudRate)
            {
                case var _ when baudRate == RP1210Channel.Baud_250K:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANBaudRate.Baud250K, Type = nameof(CANBaudRate) }), LogLevel.Trace);
                        return CANBaudRate.Baud250K;
                    }


                case var _ when baudRate == RP1210Channel.Baud_500K:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANBaudRate.Baud500K, Type = nameof(CANBaudRate) }), LogLevel.Trace);
                        return CANBaudRate.Baud500K;
                    }


                case var _ when baudRate == RP1210Channel.Baud_250K_29Bit:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANBaudRate.Baud250K29Bit, Type = nameof(CANBaudRate) }), LogLevel.Trace);
                        return CANBaudRate.Baud250K29Bit;
                    }


                case var _ when baudRate == RP1210Channel.Baud_500K_29Bit:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANBaudRate.Baud500K29Bit, Type = nameof(CANBaudRate) }), LogLevel.Trace);
                        return CANBaudRate.Baud500K29Bit;
                    }


                case var _ when baudRate == RP1210Channel.Baud_1M:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANBaudRate.Baud1M, Type = nameof(CANBaudRate) }), LogLevel.Trace);
                        return CANBaudRate.Baud1M;
                    }


                default:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANBaudRate.Baud250K, Type = nameof(CANBaudRate) }), LogLevel.Trace);
                        return CANBaudRate.Baud250K;
                    }
            }
        }

        /// <summary>
        /// Unlike baud rate, there is no fallback. Null or unmatched text is logged and throws
        /// ArgumentException, which Connect catches because this runs inside its connect task.
        /// </summary>
        private CANProtocol ConvertProtocol(string protocol)
        {
            string mName = MethodBase.GetCurrentMethod()!.Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var args = new List<Argument>() { new Argument { Name = nameof(protocol), Value = protocol, Type = nameof(String) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", this.className, mName, args), LogLevel.Trace);
            }

            switch (protocol)
            {
                case var _ when protocol == RP1210Channel.Protocol_CAN:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANProtocol.CAN, Type = nameof(CANProtocol) }), LogLevel.Trace);
                        return CANProtocol.CAN;
                    }


                case var _ when protocol == RP1210Channel.Protocol_J1939:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANProtocol.J1939, Type = nameof(CANProtocol) }), LogLevel.Trace);
                        return CANProtocol.J1939;
                    }


                case var _ when protocol == RP1210Channel.Protocol_CAN_ISOBUS:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANProtocol.CAN_ISOBUS, Type = nameof(CANProtocol) }), LogLevel.Trace);
                        return CANProtocol.CAN_ISOBUS;
                    }


                case var _ when protocol == RP1210Channel.Protocol_TP:
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", this.className, mName, null, new ReturnValue { Value = CANProtocol.TP, Type = nameof(CANProtocol) }), LogLevel.Trace);
                        return CANProtocol.TP;
                    }


                default:
                    {
                        var exception = new ArgumentException("Unsupported protocol specified");
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, null, this.className, mName, null, null, exception), LogLevel.Error);
                        throw exception;
                    }
            }

        }

        /// <summary>
        /// Converts every even-indexed pair of characters as hex: "0A1B" becomes {0x0A, 0x1B}. An
        /// odd length makes the last Substring throw ArgumentOutOfRangeException, and non-hex
        /// characters throw FormatException. Ping does not catch either.
        /// </summary>
        private byte[] ConvertStringToBytes(string s)
        {
            return Enumerable.Range(0, s.Length)
                .Where(x => (x % 2) == 0)
                .Select(x => Convert.ToByte(s.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
