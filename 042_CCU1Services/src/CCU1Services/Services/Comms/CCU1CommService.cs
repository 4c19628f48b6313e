using EltaNia.Services.Comms;
using Applications.Core;
using CommServices.Helper;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using Diagnostics.Services;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CCU1Services.Services.Comms
{
    /// <summary>
    /// The CCU1 communication service that can be used to read and write parameter values on the engine
    /// </summary>
    public class CCU1CommService : AcceleraUDSCommsService
    {
        #region Private Fields

        private readonly string _className;
        /// <summary>
        /// Keyed by DID text; holds the response bytes that Read serves from and that writes use as
        /// a template. Read adds an entry after each successful fresh read of a combined id.
        /// </summary>
        private readonly Dictionary<string, byte[]> _diagnosticRequestMsgsByDID;
        private string _publicKey;
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the signature payload.
        /// </summary>
        public List<byte> SignatureBytes { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of CCU1 communication service
        /// </summary>
        /// <param name="workingDir">The working directory</param>
        /// <param name="commsConfigurations">The comms configurations (including connection type such as DLL or RPC)</param>
        public CCU1CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            _publicKey = string.Empty;
            _className = GetType().Name;
            _diagnosticRequestMsgsByDID = new Dictionary<string, byte[]>();
            SignatureBytes = new List<byte>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens connection to the given controller and optionally start TesterPresent messages
        /// </summary>
        /// <param name="controller">The controller to communicate with</param>
        /// <param name="startTesterPresent">Value indicating whether to start TesterPresent messages after the connection opens up</param>
        /// <param name="cancellationToken">The cancellation token that can be used to cancel the operation</param>
        /// <returns>The task that an flag indicating whether the connection opened up successfully or not</returns>
        public async override Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            var methodName = "OpenConnection";
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new Argument() { Name = "controller", Value = _controller, Type = nameof(Controller) }}, {new Argument() { Name = "startTesterPresent", Value = startTesterPresent, Type = nameof(Boolean) }}, {new Argument() { Name = "cancellationToken", Value = cancellationToken, Type = nameof(CancellationToken) }}");

            try
            {
                var openConnResult = await base.OpenConnection(controller, startTesterPresent, cancellationToken);
                if (openConnResult.IsSuccess == true)
                {
                    // The key is loaded only after a successful open, so a failed open keeps the
                    // previous key value (empty on a new instance).
                    _publicKey = GetHardcodedPublicKey();
                }
                MsgLogger.Instance.WriteLine(_className, methodName, $"{new ReturnValue() { Type = nameof(Boolean), Value = openConnResult }}");
                return openConnResult;
            }
            catch (Exception ex)
            {
                MsgLogger.Exception(_className, methodName, ex);
            }
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new ReturnValue() { Type = nameof(Boolean), Value = null }}");
            // Null, not a failed result, is returned when the base open throws; callers must check
            // for null.
            return null;
        }

        private string GetHardcodedPublicKey()
        {
            // Only the first RPC configuration is used. If there are no configurations or none of
            // RPC type, the result is null; if that configuration has no SmartCryptoPublicKey
            // entry, the dictionary indexer throws.
            var hardCodedPublicKeyBytes = _commsConfigurations?.FirstOrDefault(o => o.ConfigurationType == CommsConfigurationType.RPCConfig)?.ConfigurationValues["SmartCryptoPublicKey"];
            // A value that is missing or not a string becomes an empty key.
            return hardCodedPublicKeyBytes as string ?? "";
        }

        /// <summary>
        /// Enables extended diagnostic session on an ECU with public and private keys being started a priori
        /// </summary>
        /// <param name="timeoutMilliSeconds">The timeout in millli-seconds as the default response timeout for various messages for this engine type</param>
        /// <returns>true when the communication goes through successfully; false otherwise</returns>
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            var methodName = "GotoExtendedDiagnosticSession";
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new Argument() { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = nameof(Int16) }}");

            var success = false;
            // Security is requested only after the extended session is entered; if the session
            // switch fails, false is returned with no seed exchange.
            if (SetSession(SessionType.Extended, timeoutMilliSeconds))
            {
                success = EnableSecurity(accessLevel: SecurityAccessLevel.Calibration, timeoutMilliSeconds);
            }

            MsgLogger.Instance.WriteLine(_className, methodName, returnValue: new ReturnValue() { Type = nameof(Boolean), Value = success });
            return success;
        }

        private byte[] BuildRequestSeedRequest()
        {
            List<byte> requestSeedRequest = new List<byte>();
            // 0x27 with sub-function 0x01 is the SecurityAccess request-seed message.
            requestSeedRequest.Add(0x27);  // Req SID
            requestSeedRequest.Add(0x01);  // sub-function
            return requestSeedRequest.ToArray();
        }
        private byte[] BuildSendKeyRequest(byte[] keyToSend)
        {
            List<byte> bytes = new List<byte>();
            // Sub-function 0x02 is the send-key step that follows the 0x01 seed request; the
            // calculated key bytes follow it.
            bytes.Add(0x27);
            bytes.Add(0x02);
            bytes.AddRange(keyToSend);
            return bytes.ToArray();
        }
        /// <summary>
        /// Enables security access to this controller
        /// </summary>
        /// <param name="accessLevel">The security access level to be enabled</param>
        /// <param name="timeoutMilliSeconds">The timeout in millli-seconds as the default response timeout for various messages for this engine type</param>
        /// <returns>true when the security successfully gets enabled or already was enabled; false otherwise</returns>
        public bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            var methodName = "EnableSecurity";
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new Argument() { Name = "accessLevel", Value = accessLevel, Type = nameof(SecurityAccessLevel) }}, {new Argument() { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = nameof(Int16) }}");

            try
            {
                var publicKey = GetPublicKey();
                var seedRequestMsg = BuildRequestSeedRequest();
                var seedResponseBytes = _controller.VCIChannel.ExecuteRawRequest(_connectionID, seedRequestMsg, timeoutMilliSeconds);
                // Only the first six response bytes are passed to the seed parser, and anything
                // past them is ignored.
                var seed = ParseSEEDResponse(seedResponseBytes.Take(6).ToArray());

                // If the seed shows security is already unlocked, no key is sent and the call
                // reports success.
                if (!SecurityEnabledAlready(seed))
                {
                    // Calibration maps to level 1 for the crypto service; every other access level
                    // maps to 0.
                    int accessLevelInt = accessLevel == SecurityAccessLevel.Calibration ? 1 : 0;
                    var keyBytes = CalculateKey(accessLevelInt, publicKey, seed);
                    
                    var keyToSend = BuildSendKeyRequest(keyBytes);
                    var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, keyToSend);
                    // This path returns without logging a return value, unlike the already-enabled
                    // path.
                    return base.ParseSendKeyResponse(response);
                }
                else
                {
                    MsgLogger.Instance.WriteLine(_className, methodName, $"{new ReturnValue() { Type = nameof(Boolean), Value = true }}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Exception(_className, methodName, ex);
            }
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new ReturnValue() { Type = nameof(Boolean), Value = false }}");
            return false;
        }

        /// <summary>
        /// Calculates a key from the seed using the diagnostics crypto service
        /// </summary>
        /// <param name="accessLevel">The requested level of access security by the app</param>
        /// <param name="publicKey">The public key passed to the crypto service</param>
        /// <param name="seed">The seed value that came from the ECU in response to the initial request seed command</param>
        /// <returns>The calulated key</returns>
        protected override byte[] CalculateKey(int accessLevel, string publicKey, byte[] seed)
        {
            var methodName = "CalculateKey";
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new Argument() { Name = "accessLevel", Value = accessLevel, Type = "int" }}, {new Argument() { Name = "publicKey", Value = publicKey, Type = nameof(String) }}");

            var encrpytedKey = new List<byte>();
            // If the diagnostics service manager is not initialized, an empty key is returned and
            // the send-key request carries only its two header bytes.
            if (DiagnosticsServiceManager.IsInitialized == true)
            {
                var diagCrypto = new DiagnosticsCryptoServiceWrapper();
                diagCrypto.Encrypt(publicKey, accessLevel, seed, encrpytedKey);
            }
            MsgLogger.Instance.WriteLine(_className, methodName);
            return encrpytedKey.ToArray();
        }
        protected override string GetPublicKey()
        {
            return _publicKey;
        }
        /// <summary>
        /// Reads the value of a singel parameter from the engine
        /// </summary>
        /// <param name="id">The idetificaton number of the parameter to be read</param>
        /// <param name="useCachedIfAvailable">Value indicating whether to retrieved cached value (if available) instead of reading directly from the engine</param>
        /// <returns>The paramater value parsed out of the response bytes</returns>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            var methodName = "Read";
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new Argument() { Name = "id", Value = id, Type = nameof(String) }}");

            try
            {
                var request = GetDiagnosticRequestMessage(id, useCachedIfAvailable);
                byte[] response = null;
                if (request.Length > 1)
                {
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request);
                }
                else
                {
                    // A one-byte request means GetDiagnosticRequestMessage found a cached response
                    // for this DID, so the cached bytes are parsed in place of a fresh read. The
                    // id must contain "_" here, since only that path can return the bare SID.
                    response = _diagnosticRequestMsgsByDID[id.Substring(0, id.IndexOf("_"))];
                }

                var pv = this.ParseSingleReadResponse(response, id);
                if (pv != null && request.Length > 1 && id.Contains("_"))
                {
                    _diagnosticRequestMsgsByDID[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf("_"))] = response;
                }

                MsgLogger.Instance.WriteLine(_className, methodName, returnValue: new ReturnValue() { Type = nameof(ParameterValue), Value = pv });
                return pv;
            }
            catch (Exception ex)
            {
                MsgLogger.Exception(_className, methodName, ex);
            }
            MsgLogger.Instance.WriteLine(_className, methodName);
            return null;
        }

        private byte[] GetDiagnosticRequestMessage(string id, bool useCachedIfAvailable = true)
        {
            // 0x22 is the ReadDataByIdentifier SID; the DID bytes from the id string follow it.
            List<byte> list = new List<byte>() { 0x22 };
            if (id.Contains("_"))
            {
                var props = GetProperties(id);
                if (props != null)
                {
                    // Returning only the 0x22 SID tells Read to use the cached response. Any other
                    // length means a real request must be sent.
                    if (useCachedIfAvailable == true && _diagnosticRequestMsgsByDID.ContainsKey(props.DID))
                    {
                        return list.ToArray();
                    }
                    list.AddRange(StringToByteArray(props.DID));
                }
                else
                {
                    // When no properties exist for the id, the DID is taken as the text before the
                    // first underscore.
                    if (useCachedIfAvailable == true && _diagnosticRequestMsgsByDID.ContainsKey(id.Substring(0, id.IndexOf("_"))))
                    {
                        return list.ToArray();
                    }
                    list.AddRange(StringToByteArray(id.Substring(0, id.IndexOf("_"))));
                }
            }
            else
            {
                // A named parameter (e.g. "MCPBaseECUPartNumber") is read by its DID; an id that is itself a DID is sent as is.
                list.AddRange(StringToByteArray(GetProperties(id)?.DID ?? id));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Writes the given parameter values to the engine
        /// </summary>
        /// <param name="values">The paramater ID and value pairs to be written to the engine</param>
        /// <returns>The list of parameter IDs that the engine did not accept (ParseSingleWriteResponse gives the failed id)</returns>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            var methodName = "Write";
            MsgLogger.Instance.WriteLine(_className, methodName, $"{new Argument() { Name = "values", Value = values, Type = "Dictionary<string, ParameterValue>" }}");

            try
            {
                var writtenParams = new List<string>();
                // Ids are written one at a time in dictionary order; a failure partway through
                // ends the loop.
                foreach (var id in values.Keys)
                {
                    var request = BuildSingleWriteRequest(id, values[id]);
                    var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request);
                    var writtenParam = this.ParseSingleWriteResponse(response, id);
                    if (writtenParam != null)
                    {
                        writtenParams.Add(id);
                    }
                    // The forced reread skips the cache (useCachedIfAvailable is false), so the
                    // value is read again from the engine after each write, whether or not the
                    // write succeeded.
                    Read(id, false);
                }

                MsgLogger.Instance.WriteLine(_className, methodName, returnValue: new ReturnValue() { Type = nameof(List<string>), Value = writtenParams });
                return writtenParams;
            }
            catch (Exception ex)
            {
                MsgLogger.Exception(_className, methodName, ex);
            }
            MsgLogger.Instance.WriteLine(_className, methodName);
            // If any step throws, every requested id is returned, including ids that were never
            // written.
            return values.Keys.ToList();
        }

        #endregion

        #region Override Methods

        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            var properties = GetProperties(id);
            List<byte> bytes = new List<byte>() { 0x2E };
            if (id.Contains("_"))
            {
                bytes.AddRange(StringToByteArray(properties.DID));

                // A write of a combined "DID_suffix" id patches the bits into a copy of the cached
                // read response for that DID, so the cache must already hold an entry for
                // properties.DID; without one the indexer throws and Write logs the exception.
                byte[] x = new byte[_diagnosticRequestMsgsByDID[properties.DID].Length];
                _diagnosticRequestMsgsByDID[properties.DID].CopyTo(x, 0);
                // The copy keeps the cached bytes intact; only its first byte is swapped from the
                // read response SID to the 0x2E write SID, so the other bits of the record are
                // sent back unchanged.
                x[0] = 0x2E;

                List<byte> pvBytes = new List<byte>();
                base.ConvertParameterValueToBytes(value, properties, ref pvBytes, true);

                // The offset of 24 bits skips the three header bytes (one SID byte and two DID
                // bytes), so a StartBit of 0 lands on the first data byte; for example StartBit 5
                // becomes bit 29 of the message.
                return ByteArrayHelper.WriteBytes(x, properties.StartBit + 24, properties.BitLength, pvBytes.ToArray(), Common.ByteOrder.MostSignificant, Common.ByteOrder.MostSignificant);
            }
            // A plain id with no underscore is written to its DID (a DID id is its own DID), and the
            // converted value is appended straight after it.
            bytes.AddRange(StringToByteArray(properties?.DID ?? id));
            base.ConvertParameterValueToBytes(value, properties, ref bytes, true);
            return bytes.ToArray();
        }

        #endregion
    }
}
