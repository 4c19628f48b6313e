using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using Applications.Core;
using Common;
using Common.Models;
using Common.Exceptions;
using CommServices.Services.VCIs;
using CommServices.Helper;
using MetadataServices.Metadata;
using MetadataServices.Services;
using MetadataServices.Models;

namespace CommServices.Services.Comms
{
    /// <summary>
    /// Communications service for controllers.
    /// </summary>
    public abstract class CommService : ObservableObject, ICommService
    {
        #region public properties
        /// <inheritdoc/>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                SetPropertyValue(ref _isConnected, value);
            }
        }

        /// <inheritdoc/>
        public IMetadataService MetadataService { get; private set; }

        public Controller Controller { get { return _controller; } }

        /// <inheritdoc/>
        public event EventHandler<ECUConnectionStatus> CommServiceConnectionStatusChanged;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workingDir">Folder path of the working directory.</param>
        /// <param name="commsConfigurations">Optional. Additional protocol communication configuration options.</param>
        protected CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
        {
            _className = GetType().Name;
            // uint.MaxValue marks "no open connection" throughout this class. Every disconnect
            // path resets to it.
            _connectionID = uint.MaxValue;
            string methodName = GetType().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument> {
                    new Argument{ Name = "workingDir", Value = workingDir, Type = typeof(string).Name },
                    new Argument{ Name = "commsConfigurations", Value = commsConfigurations, Type = typeof(List<ICommsConfiguration>).Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args, null, null), LogLevel.TRACE);
            }

            _connectionID = uint.MaxValue;
            _commsConfigurations = commsConfigurations;
            _workingDir = workingDir;
            _parameterCache = new Dictionary<string, ParameterValue>();
            _parameterPropertiesCache = new Dictionary<string, ParameterProperties>();
            _channelConfiguration = null;
            _parameterValueHelper = new ParameterValueHelper();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workingDir">Folder path of the working directory.</param>
        /// <param name="metadataService">Metadata service</param>
        /// <param name="commsConfigurations">Optional. Additional protocol communication configuration options.</param>
        protected CommService(string workingDir, IMetadataService metadataService, List<ICommsConfiguration> commsConfigurations = null)
        {
            _className = GetType().Name;
            _connectionID = uint.MaxValue;
            string methodName = GetType().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument> {
                    new Argument{ Name = "workingDir", Value = workingDir, Type = typeof(string).Name },
                    new Argument{ Name = "commsConfigurations", Value = commsConfigurations, Type = typeof(List<ICommsConfiguration>).Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args, null, null), LogLevel.TRACE);
            }

            _connectionID = uint.MaxValue;
            _commsConfigurations = commsConfigurations;
            _workingDir = workingDir;
            _parameterCache = new Dictionary<string, ParameterValue>();
            _parameterPropertiesCache = new Dictionary<string, ParameterProperties>();
            _channelConfiguration = null;
            _parameterValueHelper = new ParameterValueHelper();
            // This constructor lets a caller supply metadata before connecting. A successful
            // OpenConnection still replaces it with a new MetadataService for the connected
            // controller.
            MetadataService = metadataService;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
        }
        #endregion

        #region public methods
        /// <inheritdoc/>
        public void Teardown()
        {
            // Teardown only clears caches and the connection id. It does not disconnect the
            // channel, change IsConnected or raise an event.
            string methodName = "Teardown";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
            _parameterCache.Clear();
            _parameterPropertiesCache.Clear();
            _connectionID = uint.MaxValue;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
        }

        /// <inheritdoc/>
        public bool PingController()
        {
            // This uses the current connection id; after a disconnect that is uint.MaxValue. It
            // needs _controller, which is set only by a successful OpenConnection.
            bool pingResult = _controller.VCIChannel.Ping(_connectionID);
            if (!pingResult)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, "PingController",
                    null, new ReturnValue { Type = typeof(bool).Name, Value = pingResult }, null), LogLevel.ERROR);
            }
            return pingResult;
        }

        /// <inheritdoc/>
        public virtual async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            string methodName = "OpenConnection";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument{ Name = "_controller", Value = _controller, Type = typeof(Controller).Name },
                    new Argument{ Name = "startTesterPresent", Value = startTesterPresent, Type = typeof(bool).Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args, null, null), LogLevel.TRACE);
            }

            ICommsResult result = null;
            try
            {
                if (controller == null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, null, null), LogLevel.ERROR);
                    return new CommsResult(CommsErrorCode.InvalidController);
                }

                // The controller-derived settings are built first. The ConnectionConfiguration
                // values are then added on top, so both sets reach Connect.
                var channelConfiguration = GetChannelConfiguration(controller, startTesterPresent);
                var commsConfig = _commsConfigurations?.FirstOrDefault(o => o.ConfigurationType == CommsConfigurationType.ConnectionConfiguration);
                if (commsConfig == null)
                {
                    // Expecting that we are piggybacking our internal connection config, but in case test auto module calls this, don't want to break anything
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, null, null), LogLevel.ERROR);
                    return new CommsResult(CommsErrorCode.InvalidConnectionConfigs);
                }
                channelConfiguration.AddRange(commsConfig.ConfigurationValues);

                // This falls back to the active interface's default channel only when the
                // controller has none, and the chosen channel stays on the controller.
                controller.VCIChannel = controller.VCIChannel ?? VCIServiceRegistry.Instance.ActiveVCI.DefaultChannel;

                // The blocking .Result runs on a pool thread, so the caller's thread is not held.
                // The token only stops the task from starting; it cannot interrupt Connect once it
                // is running.
                result = await Task.Run(() => controller.VCIChannel.Connect(channelConfiguration, default).Result, cancellationToken);

                // On failure, the controller and metadata are cleared so later Suspend, Refresh or
                // Close calls find no connection to act on.
                if (!result.IsSuccess)
                {
                    controller.ConnectionStatus = ECUConnectionStatus.BadConnection;
                    _connectionID = uint.MaxValue;
                    IsConnected = false;
                    _controller = null;
                    this.MetadataService = null;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ICommsResult).Name, Value = result }, null), LogLevel.TRACE);
                    return result;
                }

                // Cancellation during Connect is checked only after it returns. The new link is
                // then closed so it is not left open without an owner.
                if (cancellationToken.IsCancellationRequested)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, null, null), LogLevel.TRACE);
                    controller.VCIChannel.Disconnect(result.ConnectionID);
                    _connectionID = uint.MaxValue;
                    return new CommsResult(CommsErrorCode.ConnectionRequestAborted);
                }

                // State is stored only after a successful and uncancelled connect, so the fields
                // always describe a live link.
                _connectionID = result.ConnectionID;
                controller.ConnectionStatus = ECUConnectionStatus.GoodConnection;
                _controller = controller;
                _channelConfiguration = channelConfiguration;
                MetadataService = new MetadataService(_workingDir, controller.SystemCategory, controller.SystemId);
                // US English is used when the configuration has no language code. The translation
                // tables are loaded before IsConnected is set and before the event is raised, so
                // listeners see the metadata ready.
                var languageCode = LanguageCode.US_English;
                if (commsConfig?.ConfigurationValues?.ContainsKey(ConfigurationValueKeys.LANGUAGE_CODE) == true)
                {
                    languageCode = (LanguageCode)commsConfig.ConfigurationValues[ConfigurationValueKeys.LANGUAGE_CODE];
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, null, null), LogLevel.ERROR);
                }
                MetadataService.TranslationMetadata.Load(languageCode);
                MetadataService.UnitTranslationMetadata.Load(languageCode);
                MetadataService.SystemMetadata.OpenConnection();
                IsConnected = true;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
                OnConnectionStatusChanged(ECUConnectionStatus.GoodConnection);
                commsConfig = null;
            }
            catch (OperationCanceledException oce)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, null, oce), LogLevel.ERROR);
                // _connectionID may still be uint.MaxValue here if the failure came before a
                // connection id was stored.
                controller?.VCIChannel?.Disconnect(_connectionID);
                result = new CommsResult(CommsErrorCode.ConnectionRequestAborted);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, null, e), LogLevel.ERROR);
                controller?.VCIChannel?.Disconnect(_connectionID);
                result = new CommsResult(CommsErrorCode.OpenConnectionFailed);
            }

            // This logs the outcome at ERROR level on every path, including success.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, new ReturnValue { Value = result, Type = typeof(ICommsResult).Name }, null), LogLevel.ERROR);
            return result;
        }

        /// <inheritdoc/>
        public virtual void CloseConnection()
        {
            string methodName = "CloseConnection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);

            // Need to make sure that ECUConnectionStatus is set to BadConnection (by way of Disconnect)
            // before property changed event on VCIChannel.CanPerformConnectionCommands is triggered
            // so that CommunicationsViewModel.CommsService_PropertyChanged may be triggered.
            // Otherwise IsConnected will end up True until user explicitly triggers a reconnect once back in CommsV.
            if (_controller?.VCIChannel != null && _controller.ConnectionStatus == ECUConnectionStatus.GoodConnection)
            {
                _controller.VCIChannel.Disconnect(_connectionID);
                _controller.ConnectionStatus = ECUConnectionStatus.BadConnection;
            }
            // The id and IsConnected are reset even when no disconnect was sent, so Close can be
            // called repeatedly.
            _connectionID = uint.MaxValue;
            IsConnected = false;
            // dispose of metadata
            MetadataService?.SystemMetadata?.CloseConnection();

            // Clearing the channel configuration means ResumeConnection and RefreshConnection
            // cannot reconnect after a Close; a new OpenConnection is needed.
            _channelConfiguration = null;

            OnConnectionStatusChanged(ECUConnectionStatus.BadConnection);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
        }

        /// <inheritdoc/>
        public virtual void SuspendConnection()
        {
            string methodName = "SuspendConnection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
            // Unlike Close, Suspend keeps _controller, metadata and _channelConfiguration so that
            // ResumeConnection can reconnect with the same settings. It signals BroadcastMode
            // rather than BadConnection.
            if (_controller?.VCIChannel != null && _controller.ConnectionStatus == ECUConnectionStatus.GoodConnection)
            {
                _controller.VCIChannel.Disconnect(_connectionID);
                _controller.ConnectionStatus = ECUConnectionStatus.BadConnection;
            }
            _connectionID = uint.MaxValue;
            IsConnected = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
            OnConnectionStatusChanged(ECUConnectionStatus.BroadcastMode);
        }

        /// <inheritdoc/>
        public virtual async Task<ICommsResult> ResumeConnection()
        {
            string methodName = "ResumeConnection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);

            // This reconnects with the stored channel configuration. It requires a prior
            // successful OpenConnection with no CloseConnection since.
            var connectionResult = await Task.Run<ICommsResult>(OpenConnectionCallback);

            if (connectionResult.IsSuccess)
            {
                _controller.ConnectionStatus = ECUConnectionStatus.GoodConnection;
                IsConnected = true;
                _connectionID = connectionResult.ConnectionID;
                OnConnectionStatusChanged(ECUConnectionStatus.ResumeSuccess);
            }
            else
            {
                _controller.ConnectionStatus = ECUConnectionStatus.ResumeFail;
                IsConnected = false;
                // The id from a failed result is stored as is. The controller and configuration
                // are kept so that Resume can be tried again.
                _connectionID = connectionResult.ConnectionID;
                OnConnectionStatusChanged(ECUConnectionStatus.ResumeFail);
                // don't set other properties yet, would like to try to resume connection again
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ICommsResult).Name, Value = connectionResult }, null), LogLevel.TRACE);

            return connectionResult;
        }
        #endregion

        #region public virtual methods
        /// <inheritdoc/>
        public async Task<ICommsResult> RefreshConnection(bool startTesterPresent, short waitTimeBeforeReconnectMilliseconds = 0)
        {
            string methodName = "RefreshConnection";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument> { new Argument { Name = "startTesterPresent", Value = startTesterPresent, Type = typeof(bool).Name } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args, null, null), LogLevel.TRACE);
            }

            // The old link is dropped only when it is marked good. In every case a new connect is
            // then tried with the stored configuration.
            if (_controller?.VCIChannel != null && _controller.ConnectionStatus == ECUConnectionStatus.GoodConnection)
            {
                _controller.VCIChannel.Disconnect(_connectionID);
                _controller.ConnectionStatus = ECUConnectionStatus.BadConnection;
                _connectionID = uint.MaxValue;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName, null, null, null), LogLevel.TRACE);
            }
            // Gives the unit time after the disconnect before reconnecting. 0 returns at once, and
            // a negative value other than -1 throws.
            await Task.Delay(waitTimeBeforeReconnectMilliseconds);
            ICommsResult Callback()
            {
                // The tester-present flag is updated only if the key exists. The change persists
                // in _channelConfiguration, so later Resume calls use it too.
                if (_channelConfiguration.ContainsKey(ConfigurationValueKeys.ISTESTERPRESENT))
                {
                    _channelConfiguration[ConfigurationValueKeys.ISTESTERPRESENT] = startTesterPresent;
                }
                return _controller.VCIChannel.Connect(_channelConfiguration, default).Result;
            }
            var result = await Task.Run<ICommsResult>(Callback);
            // On failure the link is reported as down, so callers do not see a stale connection.
            if (result.IsSuccess)
            {
                _controller.ConnectionStatus = ECUConnectionStatus.GoodConnection;
                IsConnected = true;
                _connectionID = result.ConnectionID;
            }
            else
            {
                IsConnected = false;
                OnConnectionStatusChanged(ECUConnectionStatus.BadConnection);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ICommsResult).Name, Value = result }, null), LogLevel.TRACE);
            return result;
        }

        /// <inheritdoc/>
        public virtual List<ParameterValue> Read(List<string> ids)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual List<IParameterReadResult> ReadEx(List<string> ids)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual IParameterReadResult ReadEx(string id, bool useCachedIfAvailable = true)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual bool CheckParameterReadSuccess(string id, bool useCachedIfAvailable = true)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual List<string> Write(Dictionary<string, ParameterValue> values)
        {
            throw new NotImplementedException();
        }
        /// <inheritdoc/>
        public virtual List<IParameterOperationResult> WriteEx(Dictionary<string, ParameterValue> values)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual string Write(string id, ParameterValue value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual IParameterOperationResult WriteEx(string id, ParameterValue value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual string ExecuteInputOutputControlById(string id, Dictionary<string, ParameterValue> args)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual RoutineResponse Execute(string id, Dictionary<string, ParameterValue> args)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual Dictionary<uint, ParameterValue> ReadBroadcast(string id, bool useCachedIfAvailable = true)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region protected methods
        /// <summary>
        /// LanguageCode property used for the translated metadata and property.
        /// </summary>
        public LanguageCode LanguageCode
        {
            get
            {
                var commsConfig = _commsConfigurations?.FirstOrDefault(o => o.ConfigurationType == CommsConfigurationType.ConnectionConfiguration);
                // When the ConnectionConfiguration entry holds a LANGUAGE_CODE value, that value is
                // returned. Otherwise US English is returned; without any connection configuration,
                // setting a value has no effect.
                if (commsConfig?.ConfigurationValues?.ContainsKey(ConfigurationValueKeys.LANGUAGE_CODE) == true)
                {
                    return (LanguageCode)commsConfig.ConfigurationValues[ConfigurationValueKeys.LANGUAGE_CODE];
                }
                return LanguageCode.US_English;
            }
            set
            {
                var commsConfig = _commsConfigurations?.FirstOrDefault(o => o.ConfigurationType == CommsConfigurationType.ConnectionConfiguration);
                if (commsConfig != null)
                {
                    // The new code reaches loaded translations only on the next OpenConnection,
                    // which reads this value.
                    commsConfig.ConfigurationValues[ConfigurationValueKeys.LANGUAGE_CODE] = value;
                }
            }
        }

        /// <summary>
        /// Creates the corresponding channel configuration for a given controller and connectiont type.
        /// </summary>
        /// <param name="controller">Controller to connect to.</param>
        /// <param name="startTesterPresent">Whether or not the vci channel should do tester present pings at a fixed interval.</param>
        /// <returns>Configuration object.</returns>
        protected virtual VCIChannelConfiguration<string, object> GetChannelConfiguration(Controller controller, bool startTesterPresent)
        {
            string methodName = "GetChannelConfiguration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument{ Name = "controller", Value = controller, Type = typeof(Controller).Name },
                    new Argument{ Name = "startTesterPresent", Value = startTesterPresent, Type = typeof(bool).Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args, null, null), LogLevel.TRACE);
            }

            // A new configuration is built on every call, so the entries added by OpenConnection
            // do not build up across connects.
            var channelConfiguration = new VCIChannelConfiguration<string, object>
            {
                { ConfigurationValueKeys.BAUD_RATE, controller.BaudRate },
                { ConfigurationValueKeys.DIAGNOSTIC_PROTOCOL, controller.SelectedProtocol },
                { ConfigurationValueKeys.RESPONDER_CAN_ID, controller.ResponseCANID },
                { ConfigurationValueKeys.REQUESTER_CAN_ID, controller.RequestCANID },
                { ConfigurationValueKeys.ISTESTERPRESENT, startTesterPresent },
                { ConfigurationValueKeys.PING_REQUEST, controller.PingRequest },
                { ConfigurationValueKeys.PING_RESPONSE, controller.PingResponse },
                { ConfigurationValueKeys.ADDRESSMODE, controller.AddressingMode },
                { ConfigurationValueKeys.SUBSYSTEMS, controller.SubsystemAddressMappings },
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(VCIChannelConfiguration<string, object>).Name, Value = channelConfiguration }, null), LogLevel.TRACE);

            return channelConfiguration;
        }

        /// <summary>
        /// Gets parameter properties for the given parameter.
        /// </summary>
        /// <param name="paramId">Parameter id.</param>
        /// <returns>ParameterProperties of the given parameter.</returns>
        protected ParameterProperties GetProperties(string paramId)
        {
            string methodName = "GetProperties";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>() {
                    new Argument{ Name = nameof(paramId), Value = paramId, Type = typeof(string).Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args), LogLevel.TRACE);
            }
            // Only non-null properties are cached, so an unknown id queries metadata again on
            // every call.
            if (_parameterPropertiesCache.ContainsKey(paramId))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ParameterProperties).Name, Value = _parameterPropertiesCache[paramId] }), LogLevel.TRACE);
                return _parameterPropertiesCache[paramId];
            }
            ParameterProperties properties = ReadProperties(paramId);
            if (properties != null)
            {
                _parameterPropertiesCache.Add(paramId, properties);
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, GetType().Name, _className, methodName), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ParameterProperties).Name, Value = properties }), LogLevel.TRACE);
            return properties;
        }

        /// <summary>
        /// Looks up paramId first and then paramId + "_FF". A result found under the "_FF" name is
        /// cached under paramId, so later calls for either name find it in the cache.
        /// </summary>
        protected ParameterProperties GetPropertiesForFreezeFrameParameters(string paramId)
        {
            string methodName = "GetPropertiesForFreezeFrameParameters";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>() {
                    new Argument{ Name = nameof(paramId), Value = paramId, Type = typeof(string).Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, args), LogLevel.TRACE);
            }
            if (_parameterPropertiesCache.ContainsKey(paramId))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ParameterProperties).Name, Value = _parameterPropertiesCache[paramId] }), LogLevel.TRACE);
                return _parameterPropertiesCache[paramId];
            }
            ParameterProperties properties = ReadProperties(paramId);
            if (properties != null)
            {
                _parameterPropertiesCache.Add(paramId, properties);
            }
            else if (_parameterPropertiesCache.ContainsKey(paramId + "_FF"))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ParameterProperties).Name, Value = _parameterPropertiesCache[paramId + "_FF"] }), LogLevel.TRACE);
                return _parameterPropertiesCache[paramId + "_FF"];
            }
            else
            {
                properties = ReadProperties(paramId + "_FF");
                if (properties != null)
                {
                    _parameterPropertiesCache.Add(paramId, properties);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ParameterProperties).Name, Value = properties }), LogLevel.TRACE);
            return properties;
        }

        /// <summary>
        /// Reads properties for given parameter.
        /// </summary>
        /// <param name="paramId">Parameter id.</param>
        /// <returns>ParameterProperties of the given parameter.</returns>
        protected virtual ParameterProperties ReadProperties(string paramId)
        {
            string methodName = "ReadProperties";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName), LogLevel.TRACE);
            // This needs MetadataService. It is null after the first constructor until
            // OpenConnection succeeds, and it is null again after a failed OpenConnection.
            ParameterProperties properties = MetadataService.SystemMetadata.GetParameterProperties<ParameterProperties>(paramId);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, GetType().Name, _className, methodName, null, new ReturnValue { Type = typeof(ParameterProperties).Name, Value = properties }), LogLevel.TRACE);
            return properties;
        }

        /// <summary>
        /// Extracts bytes from a byte array based on given parameters.
        /// </summary>
        /// <param name="payload">The byte array from which bytes are extracted.</param>
        /// <param name="bytePosition">The starting position from which to extract bits.</param>
        /// <param name="byteCount">The number of bytes to extract.</param>
        /// <param name="isValueLittleEndian">Indicates whether the byte array is in little-endian order.</param>
        /// <param name="adjustForHostEndianness">Indicates whether the extracted array should be converted to the host system's endianness.</param>
        /// <returns>The extracted bytes.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <summary>Bytes of a big-endian (UDS) payload, in host order.</summary>
        protected byte[] ExtractBytes(byte[] payload, int bytePosition, int byteCount) => ExtractBytes(payload, bytePosition, byteCount, false);

        protected byte[] ExtractBytes(byte[] payload, int bytePosition, int byteCount, bool isValueLittleEndian, bool adjustForHostEndianness = true)
        {
            // The whole range must lie inside the payload, and a zero count is rejected rather
            // than returning an empty array.
            if (payload == null || bytePosition < 0 || byteCount <= 0 || (bytePosition + byteCount) > payload.Length)
            {
                throw new ArgumentException("Invalid arguments");
            }

            byte[] result = new byte[byteCount];

            Array.Copy(payload, bytePosition, result, 0, byteCount);

            if (adjustForHostEndianness)
            {
                // Adjust for host endianness: reverse if the array endianness is different from the host
                if (isValueLittleEndian != BitConverter.IsLittleEndian)
                {
                    Array.Reverse(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts bits from a byte array based on given parameters.
        /// </summary>
        /// <param name="payload">Byte array from which bits are extracted.</param>
        /// <param name="bitPosition">Starting position from which to extract bits.</param>
        /// <param name="bitCount">The number of bits to extract.</param>
        /// <param name="isLittleEndian">Indicates whether the byte array is in little-endian order.</param>
        /// <returns>Byte array of extracted bits.</returns>
        /// <exception cref="ArgumentException"></exception>
        protected byte[] ExtractBits(byte[] payload, int bitPosition, int bitCount, bool isLittleEndian)
        {
            // The last requested bit must fall within payload.Length * 8; a 2-byte payload allows
            // positions 0 to 15.
            if (payload == null || bitPosition < 0 || bitCount <= 0 || bitPosition + bitCount > payload.Length * 8)
            {
                throw new ArgumentException("Invalid arguments");
            }

            // Convert the byte array into a bit array
            bool[] bits = new bool[payload.Length * 8];
            for (int i = 0; i < payload.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    bits[i * 8 + j] = (payload[i] & (1 << j)) != 0;
                }
            }

            if (isLittleEndian)
            {
                // This reverses the whole bit array, not each byte. In little-endian mode,
                // bitPosition 0 is therefore the most significant bit of the last payload byte,
                // and the extracted bits come out in that reversed order.
                Array.Reverse(bits); // Reverse the bits to handle little-endian order
            }

            // Extract the required bits
            bool[] extractedBits = new bool[bitCount];
            Array.Copy(bits, bitPosition, extractedBits, 0, bitCount);

            // Convert the extracted bits back into a byte array
            byte[] result = new byte[(bitCount + 7) / 8];
            for (int i = 0; i < bitCount; i++)
            {
                if (extractedBits[i])
                {
                    result[i / 8] |= (byte)(1 << (i % 8));
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the given byte array starting at the given byte position to a value based on endianness.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="byteArray">Byte array value.</param>
        /// <param name="bytePosition">Entry byte position.</param>
        /// <param name="isLittleEndian">Value type isLittleEndian?</param>
        /// <returns>Aggregated value.</returns>
        /// <summary>Value of bytes in host order (as ExtractBytes gives them).</summary>
        protected T ConvertTo<T>(byte[] byteArray) where T : struct => ConvertTo<T>(byteArray, 0, BitConverter.IsLittleEndian);

        protected T ConvertTo<T>(byte[] byteArray, int bytePosition, bool isLittleEndian) where T : struct
        {
            ulong unsignedValue = 0;
            long signedValue = 0;

            // Aggregate the bytes in the correct order based on endianness
            for (int i = 0; i < 8 && i < byteArray.Length; i++)
            {
                unsignedValue |= (ulong)byteArray[i] << (isLittleEndian ? i * 8 : (byteArray.Length - 1 - i) * 8);
                signedValue |= (long)byteArray[i] << (isLittleEndian ? i * 8 : (byteArray.Length - 1 - i) * 8);
            }

            object convertedValue = null;
            if (typeof(T) == typeof(ulong))
            {
                convertedValue = unsignedValue;
            }
            else
            {
                convertedValue = signedValue;
            }

            return (T)convertedValue;
        }

        /// <summary>
        /// Copies a contiguous range of bytes from a byte array to a destination byte array, with endianness adjustments.
        /// </summary>
        /// <param name="byteArray">The input byte array.</param>
        /// <param name="bytePosition">The starting position in the input byte array.</param>
        /// <param name="isLittleEndian">Flag indicating whether the input byte array is in little-endian order.</param>
        /// <param name="expectedLength">The number of bytes to copy.</param>
        /// <returns>String built from the printable characters of the copied bytes.</returns>
        /// <exception cref="ArgumentException"></exception>
        protected string ConvertToString(byte[] byteArray, int bytePosition, bool isLittleEndian, int expectedLength)
        {
            if (byteArray == null || expectedLength <= 0)
            {
                throw new ArgumentException("Invalid arguments");
            }

            // Copy the desired range from the input byte array
            byte[] destinationArray = new byte[expectedLength];
            // Copies at most what remains after bytePosition. If the payload is shorter than
            // expectedLength, the tail stays zero, and the filter below drops those zeros.
            Array.Copy(byteArray, bytePosition, destinationArray, 0, Math.Min(byteArray.Length - bytePosition, expectedLength));

            // Adjust endianness if greater than 1 byte and if the requested value doesn't match the host's endianness
            if (isLittleEndian != BitConverter.IsLittleEndian)
            {
                Array.Reverse(destinationArray);
            }

            // Only bytes 32 to 127 are kept. Control bytes, zero padding and bytes above 127 are
            // dropped, so the string can be shorter than expectedLength.
            return Encoding.UTF8.GetString(destinationArray.Where(o => o >= 32 && o <= 127).ToArray());
        }

        /// <summary>
        /// Converts a C# value to a byte array with specified position and length, respecting endianness.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="dataType">Value's data type.</param>
        /// <param name="bitPosition">The starting position of bytes.</param>
        /// <param name="bitLength">The number of bytes to include.</param>
        /// <param name="isLittleEndian">Indicates whether the byte array is in little-endian order.</param>
        /// <returns>Byte array.</returns>
        /// <exception cref="ArgumentException"></exception>
        protected byte[] ValueToByteArray(object value, Type dataType, int bitPosition, int bitLength, bool isLittleEndian = false)
        {
            byte[] byteArray;
            // Convert the value to a byte array
            if (dataType == typeof(string))
            {
                byteArray = Encoding.UTF8.GetBytes(Convert.ToString(value));
            }
            else if (dataType == typeof(ulong))
            {
                byteArray = BitConverter.GetBytes(Convert.ToUInt64(Convert.ToDecimal(value)));
            }
            else if (dataType == typeof(float))
            {
                byteArray = BitConverter.GetBytes(Convert.ToSingle(value));
            }
            else if (dataType == typeof(Int64))
            {
                byteArray = BitConverter.GetBytes(Convert.ToInt64(Convert.ToDecimal(value)));
            }
            else
            {
                throw new ArgumentException("Unsupported value dataType");
            }
            // Reverse to big-endian order unless little-endian was requested
            if (!isLittleEndian && dataType != typeof(string))
            {
                Array.Reverse(byteArray);
            }

            // bitPosition indexes into the converted value's own bytes, not into a message. Bits 0
            // to 7 select byte 0 of byteArray.
            int bytePosition = bitPosition / 8;   // Start byte position of bytes
            // Calculate byte length, rounding up to include the partial byte if necessary
            var byteLength = (bitLength + 7) / 8;

            // Aggregate the bytes in the correct order based on endianness
            var result = new byte[byteLength];
            // If the value has fewer bytes than byteLength (a short string, say), the remaining
            // result bytes stay zero.
            Array.Copy(byteArray, bytePosition, result, 0, Math.Min(byteArray.Length - bytePosition, byteLength));

            // Handle bit alignment
            var bitOffset = bitPosition % 8;
            // Shifts every byte right by the sub-byte offset and pulls the low bits of the next
            // byte into the top. With bitOffset 3, result[0] becomes (result[0] >> 3) | (result[1]
            // << 5).
            if (bitOffset > 0)
            {
                for (int i = 0; i < byteLength; i++)
                {
                    result[i] = (byte)(result[i] >> bitOffset);
                    if (i + 1 < byteLength)
                    {
                        result[i] |= (byte)(result[i + 1] << (8 - bitOffset));
                    }
                }
            }

            // Mask the last byte to handle partial byte length
            var excessBits = (byteLength * 8) - bitLength;
            if (excessBits > 0)
            {
                result[byteLength - 1] &= (byte)(0xFF >> excessBits);
            }
            // don't reverse string
            if (isLittleEndian && dataType != typeof(string))
            {
                Array.Reverse(result);
            }

            return result;
        }

        /// <summary>
        /// Writes a value into a byte array at a specified bit position and length, respecting endianness.
        /// </summary>
        /// <param name="byteArray">The byte array to write to.</param>
        /// <param name="bitPosition">The starting bit position in the byte array to write to.</param>
        /// <param name="bitLength">The number of bits to write from the extracted bits.</param>
        /// <param name="value">The value to write. Supports types: int, float, double, char, and string.</param>
        /// <param name="isLittleEndian">True if the value is in little-endian format, false if in big-endian.</param>
        /// <exception cref="ArgumentException">Thrown when the value type is unsupported.</exception>
        protected void WriteBits(ref byte[] byteArray, int bitPosition, int bitLength, object value, bool isLittleEndian = true)
        {
            byte[] valueBytes;
            // int, float and double are written in their natural widths: 4, 4 and 8 bytes. A char
            // is written as 2 bytes. Other numeric types, including long, uint or boxed byte, are
            // rejected.
            if (value is int intValue)
            {
                valueBytes = BitConverter.GetBytes(intValue);
            }
            else if (value is float floatValue)
            {
                valueBytes = BitConverter.GetBytes(floatValue);
            }
            else if (value is double doubleValue)
            {
                valueBytes = BitConverter.GetBytes(doubleValue);
            }
            else if (value is char charValue)
            {
                valueBytes = BitConverter.GetBytes(charValue);
            }
            else if (value is string stringValue)
            {
                valueBytes = Encoding.UTF8.GetBytes(stringValue);
            }
            else
            {
                throw new ArgumentException("Unsupported value type.");
            }

            // Adjust endianness if required
            if (!isLittleEndian && !(value is string))
            {
                Array.Reverse(valueBytes);
            }

            // Target bits are written least significant first from bitPosition. For example,
            // bitPosition 10 starts at bit 2 of byte 1, and each following bit moves up, carrying
            // into the next byte after bit 7.
            int bytePosition = bitPosition / 8;
            int bitOffset = bitPosition % 8;

            // Copy bits from the 'value' byte array to 'byteArray' based on the specified parameters
            for (int i = 0; i < bitLength; i++)
            {
                int sourceByteIndex = i / 8;
                int sourceBitIndex = i % 8;

                // Bits past the end of the value's bytes are not written, so a bitLength longer
                // than the value leaves the remaining target bits unchanged.
                if (sourceByteIndex >= valueBytes.Length)
                {
                    break;
                }

                int bit = (valueBytes[sourceByteIndex] >> (sourceBitIndex)) & 1;
                int targetBitIndex = bitOffset + i;
                int targetByteIndex = bytePosition + (targetBitIndex / 8);
                targetBitIndex %= 8;

                // Each target bit is both set and cleared, so bits already in byteArray are
                // overwritten rather than OR-ed. Bits outside the written range are kept.
                // byteArray must reach the byte holding bit bitPosition + bitLength - 1, or
                // indexing throws.
                if (bit == 1)
                {
                    byteArray[targetByteIndex] |= (byte)(1 << targetBitIndex);
                }
                else
                {
                    byteArray[targetByteIndex] &= (byte)~(1 << targetBitIndex);
                }
            }
        }

        /// <summary>
        /// Writes a value into a byte array at a specified bit position and length, respecting endianness.
        /// </summary>
        /// <param name="byteArray">The byte array to write to.</param>
        /// <param name="bitPosition">The starting bit position in the byte array to write to.</param>
        /// <param name="bitLength">The number of bits to write from the extracted bits.</param>
        /// <param name="value">The value to write.</param>
        /// <param name="isLittleEndian">True if the value is in little-endian format, false if in big-endian.</param>
        protected void WriteBits(byte[] byteArray, int bitPosition, int bitLength, uint value, bool isLittleEndian = true)
        {
            // Convert value to bits
            if (!isLittleEndian)
            {
                value = ReverseBits(value, bitLength);
            }

            // Calculate byte and bit offsets for bitPosition
            int byteOffset = bitPosition / 8;
            int bitOffset = bitPosition % 8;

            // Only the low bitLength bits of value are used. bitLength above 32 would shift past
            // the width of uint, so it is limited to 0 to 32.
            for (int i = 0; i < bitLength; i++)
            {
                // Calculate the bit to extract from the value
                uint currentBit = (value >> i) & 1;

                // Calculate byte and bit indices for the current bit position
                int targetBitIndex = bitOffset + i;
                int targetByteIndex = byteOffset + (targetBitIndex / 8);
                targetBitIndex %= 8;

                // Set or reset the bit in byteArray
                if (currentBit == 1)
                {
                    byteArray[targetByteIndex] |= (byte)(1 << targetBitIndex);
                }
                else
                {
                    byteArray[targetByteIndex] &= (byte)~(1 << targetBitIndex);
                }
            }
        }

        /// <summary>
        /// Mirrors the low bitLength bits and drops any higher ones. For example, value 1 with
        /// bitLength 3 becomes 4, and 0b0110 with bitLength 4 stays 0b0110.
        /// </summary>
        protected uint ReverseBits(uint value, int bitLength)
        {
            uint reversedValue = 0;

            for (int i = 0; i < bitLength; i++)
            {
                // Calculate the bit to move: Shift value right by i to get the current bit at the least significant position,
                // then use &1 to isolate that bit. Shift it left to its new position (bitLength - 1 - i).
                reversedValue |= ((value >> i) & 1u) << (bitLength - 1 - i);
            }

            return reversedValue;
        }

        /// <summary>
        /// Returns built ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            switch (properties.DataType)
            {
                case ValueDataType.SIGNED:
                case ValueDataType.ENUMERATED:
                case ValueDataType.MATH_ALIAS:
                case ValueDataType.ENUMERATION:
                    return BuildSignedParameterValue(properties, ref counter, payload);
                case ValueDataType.UNSIGNED:
                case ValueDataType.DISCRETE:
                case ValueDataType.RATIONAL:
                case ValueDataType.MAPPED:
                case ValueDataType.ID_REFERENCE:
                case ValueDataType.BOOLEAN:
                    return BuildDecimalParameterValue(properties, ref counter, payload);
                case ValueDataType.STRUCTURE:
                    return BuildStructureParameterValue(properties, ref counter, payload);
                case ValueDataType.ARRAY:
                    return BuildArrayParameterValue(properties, ref counter, payload);
                case ValueDataType.STRING:
                    return BuildStringParameterValue(properties, ref counter, payload);
                case ValueDataType.BYTE_FIELD:
                    return BuildByteFieldParameterValue(properties, ref counter, payload);
                case ValueDataType.FLOAT:
                    return BuildSingleParameterValue(properties, ref counter, payload);
                case ValueDataType.BYTE_ARRAY:
                    return BuildByteArrayParameterValue(properties, ref counter, payload);
                default:
                    throw new DiagnosticException { ErrorCode = 1, ErrorDesc = string.Format("Unsupported data type {0}", properties.DataType) };
            }
        }

        /// <summary>
        /// Returns built single precision ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildSingleParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            // The length is taken in whole bytes from BitLength, so a float field must be 32 bits.
            // StartBit is an offset relative to counter and is not added to counter afterwards.
            var valueByteLength = properties.BitLength / 8;
            byte[] bytes = ExtractBytes(payload.ToArray(),
                counter + (properties.StartBit / 8),
                valueByteLength,
                properties.ByteOrder == ByteOrder.LITTLE_ENDIAN,
                true);

            var value = (float)DataFormatHelper.ToValue(bytes, ValueDataType.FLOAT);
            // The scale is applied first, then the offset. For example, raw 2.5 with multiplier 10
            // and offset -40 gives -15.
            var adjustedValue = ((double)value * properties.ScalarMultiplier) + properties.Offset;

            counter += valueByteLength;

            return new ParameterValue { Id = properties.Id, Type = properties.DataType, Value = adjustedValue };
        }

        /// <summary>
        /// Returns built unsigned ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildDecimalParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            var valueByteLength = properties.BitLength / 8;

            // GetRange throws if the field runs past the end of the payload, and no partial value
            // is returned. Bit-level fields are not supported here; BitLength and StartBit are
            // used in whole bytes.
            byte[] result = payload.GetRange(counter + (properties.StartBit / 8), valueByteLength).ToArray();

            ulong value = this.ConvertTo<ulong>(result, 0, properties.ByteOrder == ByteOrder.LITTLE_ENDIAN);
            // A zero mask means the whole value is kept. Otherwise the mask is applied to the raw
            // value before scaling.
            if (properties.Mask != 0)
            {
                value &= (ulong)properties.Mask;
            }
            // For example, raw 200 with multiplier 0.5 and offset -10 gives 90.
            var adjustedValue = (value * properties.ScalarMultiplier) + properties.Offset;

            counter += valueByteLength;

            return new ParameterValue { Id = properties.Id, Type = properties.DataType, Value = adjustedValue };
        }

        /// <summary>
        /// Returns built signed ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildSignedParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            var valueByteLength = properties.BitLength / 8;

            byte[] result = payload.GetRange(counter + (properties.StartBit / 8), valueByteLength).ToArray();

            long value = this.ConvertTo<long>(result, 0, properties.ByteOrder == ByteOrder.LITTLE_ENDIAN);
            if (properties.Mask != 0)
            {
                value &= (long)properties.Mask;
            }
            double adjustedValue = value;

            // Two's-complement sign fix for widths of 1 to 7 bytes: if the top bit of the width is
            // set, the value is moved down by 2^(8*width). For example, one byte 0xFE (254)
            // becomes (256 - 254) * -1 = -2, and two bytes 0xFFFF (65535) become -1. An 8-byte
            // value needs no fix because ConvertTo<long> already yields it signed. Any other width
            // is left unsigned. The mask is applied before this check, so a mask that clears the
            // top bit also keeps the value positive.
            if (valueByteLength == 1 && value >= 128)
            {
                adjustedValue = (256 - value) * -1;
            }
            if (valueByteLength == 2 && value >= 32768)
            {
                adjustedValue = (65536 - value) * -1;
            }
            if (valueByteLength == 3 && value >= 8388608)
            {
                adjustedValue = (16777216 - value) * -1;
            }
            if (valueByteLength == 4 && value >= 2147483648)
            {
                adjustedValue = (4294967296 - value) * -1;
            }
            if (valueByteLength == 5 && value >= 549755813888)
            {
                adjustedValue = (1099511627776 - value) * -1;
            }
            if (valueByteLength == 6 && value >= 140737488355328)
            {
                adjustedValue = (281474976710656 - value) * -1;
            }
            if (valueByteLength == 7 && value >= 36028797018963968)
            {
                adjustedValue = (72057594037927936 - value) * -1;
            }

            adjustedValue = (adjustedValue * properties.ScalarMultiplier) + properties.Offset;
            counter += valueByteLength;

            return new ParameterValue { Id = properties.Id, Type = properties.DataType, Value = adjustedValue };
        }

        /// <summary>
        /// Returns built string ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildStringParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            // A null properties gives null without moving counter. The other builders dereference
            // properties straight away.
            if (properties != null)
            {
                var valueByteLength = properties.BitLength / 8;

                string adjustedValue = ConvertToString(payload.ToArray(),
                    counter + (properties.StartBit / 8),
                    BitConverter.IsLittleEndian,
                    valueByteLength);
                counter += valueByteLength;

                return new ParameterValue { Id = properties.Id, Type = properties.DataType, Value = adjustedValue };
            }
            return null;
        }

        /// <summary>
        /// Returns built byte field ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildByteFieldParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            var valueByteLength = properties.BitLength / 8;

            // This reads from counter itself; StartBit is not used for byte fields. For example,
            // bytes 0x0A 0xFF give the string "0AFF".
            string adjustedValue = BitConverter.ToString(payload.GetRange(counter, valueByteLength).ToArray()).Replace("-", "");

            counter += valueByteLength;

            return new ParameterValue { Id = properties.Id, Type = properties.DataType, Value = adjustedValue };
        }

        /// <summary>
        /// Returns built structure ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildStructureParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            var retVal = new ParameterValue { Id = properties.Id, Type = properties.DataType, Elements = new List<ParameterValue>() };

            // A structure with no elements yields an empty Elements list and consumes no bytes.
            if (properties.Elements != null && properties.Elements.Count > 0)
            {
                foreach (ParameterProperties elementProperty in properties.Elements)
                {
                    retVal.Elements.Add(BuildParameterValue(elementProperty, ref counter, payload));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns built array ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildArrayParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            var retVal = new ParameterValue { Id = properties.Id, Type = properties.DataType, Elements = new List<ParameterValue>() };

            if (properties.Elements != null && properties.Elements.Count > 0)
            {
                // An array is prefixed by a 2-byte element count in the array's byte order. Only
                // Elements[0] describes every element. For example, a count of 0x0003 followed by
                // three 1-byte elements consumes 5 bytes.
                var arraySizeByteLength = 2;
                byte[] result = payload.GetRange(counter, arraySizeByteLength).ToArray();

                var arraySize = System.Convert.ToInt32((this.ConvertTo<ulong>(result, 0, properties.ByteOrder == ByteOrder.LITTLE_ENDIAN)));
                counter += arraySizeByteLength;

                ParameterProperties elementProperty = properties.Elements[0];

                for (int i = 0; i < arraySize; i++)
                {
                    retVal.Elements.Add(BuildParameterValue(elementProperty, ref counter, payload));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns built byte array ParameterValue from the given properties and the payload.
        /// </summary>
        /// <param name="properties">ParameterProperties of the value to be built.</param>
        /// <param name="counter">Start position.</param>
        /// <param name="payload">Payload.</param>
        /// <returns>A ParameterValue object.</returns>
        protected ParameterValue BuildByteArrayParameterValue(ParameterProperties properties, ref int counter, List<byte> payload)
        {
            var dataByteLength = properties.BitLength / 8;
            var startByteLength = properties.StartBit / 8;

            byte[] data = payload.GetRange(counter + startByteLength, dataByteLength).ToArray();

            // Little-endian data is reversed so the returned bytes are most significant first.
            if (properties.ByteOrder == ByteOrder.LITTLE_ENDIAN)
            {
                data = Enumerable.Reverse(data).ToArray();
            }

            counter += dataByteLength;

            return new ParameterValue { Id = properties.Id, Type = properties.DataType, Value = data };
        }

        #endregion

        #region private methods
        /// <summary>
        /// Rasies ConnectionStatus event.
        /// </summary>
        /// <param name="commStatus">Connection status.</param>
        private void OnConnectionStatusChanged(ECUConnectionStatus commStatus)
        {
            // This is raised on whatever thread changed the state, which can be a pool thread
            // after an awaited Task.Run.
            CommServiceConnectionStatusChanged?.Invoke(this, commStatus);
        }

        /// <summary>
        /// for Task.Run
        /// </summary>
        /// <returns></returns>
        private ICommsResult OpenConnectionCallback()
        {
            // This blocks on Connect. It is meant to run under Task.Run and needs _controller and
            // _channelConfiguration to be set.
            return _controller.VCIChannel.Connect(_channelConfiguration, default).Result;
        }
        #endregion

        #region private fields
        private bool _isConnected;
        private VCIChannelConfiguration<string, object> _channelConfiguration;
        #endregion

        #region protected fields
        protected string _className;
        protected readonly string _workingDir;
        protected Controller _controller;
        protected readonly List<ICommsConfiguration> _commsConfigurations;
        protected Dictionary<string, ParameterValue> _parameterCache;
        protected readonly Dictionary<string, ParameterProperties> _parameterPropertiesCache;
        protected ParameterValueHelper _parameterValueHelper;
        protected uint _connectionID;
        #endregion
    }
}
