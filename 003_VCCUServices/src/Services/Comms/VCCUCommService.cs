using EltaNia.Services.Comms;
using Applications.Core;
using CommServices.Helper;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Exceptions;
using Common.Models;
using Diagnostics.Services;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace VCCUServices.Services.Comms
{
    /// <summary>
    /// An extension of UDS request manager for devices like VCCUAPD etc.
    /// Implements Security Access Level 3, and Specific DID read request/response formats for VCCUAPD.
    /// </summary>
    public sealed class VCCUCommService : ZenvivanUDSCommsService
	{
        /// <summary>
        /// The public key used for the key calculation.
        /// </summary>
        private const string PublicKey = "<PUBLIC_KEY>";

        /// <summary>
        /// Pattern that captures the r and s components of the signature.
        /// </summary>
        private const string SignaturePattern = "<SIGNATURE_PATTERN>";

        /// <summary>
        /// Cached response payloads by DID.
        /// </summary>
        private readonly Dictionary<string, byte[]> _cachedPayloads;

        public List<byte> SignatureBytes { get; private set; }

        /// <summary>
        /// Constructor for UDSComms with VCI Comms.
        /// </summary>
        /// <param name="workingDir">Working directory where VCI Comms is located.</param>
        /// <param name="commsConfigurations">List of comms configurations to be used.</param>
        public VCCUCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            _cachedPayloads = new Dictionary<string, byte[]>();
            SignatureBytes = new List<byte>();
        }

        /// <summary>
        /// Builds the request seed request.
        /// </summary>
        /// <returns>Returns the request seed request.</returns>
        private byte[] BuildRequestSeedRequest()
        {
            // Sub-function 0x03 asks for a seed; the matching send-key step uses 0x04, so the two
            // must stay one apart.
            return new List<byte> { 0x27, 0x03 }.ToArray();
        }

        /// <summary>
        /// Gets the seed payload from the request seed response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Returns the seed bytes.</returns>
        private byte[] GetRequestKeyResponsePayload(byte[] response)
        {
            if (response != null && response.Length > 0 && response[0] == 0x67)
            {
                // Skips the positive response byte and the echoed sub-function, so a reply of 67
                // 03 A B C D yields the seed A B C D. A two-byte reply yields an empty seed.
                return response.ToList().GetRange(2, response.Length - 2).ToArray();
            }
            // An empty seed is not treated as zero by CheckIfSeedIsZero, so EnableSecurity goes on
            // to calculate and send a key for it.
            return new byte[0];
        }

        /// <summary>
        /// Checks whether the seed is zero.
        /// </summary>
        /// <param name="seed">The seed.</param>
        /// <returns>True if the first four seed bytes are zero.</returns>
        private bool CheckIfSeedIsZero(byte[] seed)
        {
            // Only the first four bytes are checked; a longer seed that starts with four zeros
            // still counts as zero, and a seed shorter than four bytes never does.
            if (seed != null && seed.Length >= 4 && seed[0] == 0 && seed[1] == 0 && seed[2] == 0 && seed[3] == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the send key request.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Returns the send key request.</returns>
        private byte[] BuildSendKeyRequest(byte[] key)
        {
            List<byte> request = new List<byte> { 0x27, 0x04 };
            request.AddRange(key);
            return request.ToArray();
        }

        /// <summary>
        /// Verifies the send key response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>True if the response is positive.</returns>
        private bool VerifySendKeyResponse(byte[] response)
        {
            if (response != null && response.Length > 0 && response[0] == 0x67)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables the security for the specified security level.
        /// </summary>
        /// <param name="accessLevel">The access level.</param>
        /// <param name="timeoutMilliSeconds">Time out for the request.</param>
        /// <returns>True/False depending on whether the security access is successful.</returns>
        public bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            try
            {
                string publicKey = GetPublicKey();

                //Request key seed.
                byte[] request = BuildRequestSeedRequest();
                byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, timeoutMilliSeconds);

                byte[] seed = GetRequestKeyResponsePayload(response);
                // A zero seed means the unit reports access as already granted, so no key is sent
                // and the method returns true.
                if (!CheckIfSeedIsZero(seed))
                {
                    byte[] key = CalculateKey(accessLevel, publicKey, seed);
                    request = BuildSendKeyRequest(key);

                    //Request EnableSecurity
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);

                    return VerifySendKeyResponse(response);
                }
                // Also reached when the seed request failed and the payload came back empty or
                // null, since that seed is not zero.
                return true;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Gets the certificate signature.
        /// </summary>
        /// <param name="dataToSign">The data to sign.</param>
        /// <returns>Returns the signature.</returns>
        public byte[] GetCertificateSignature(byte[] dataToSign)
        {
            try
            {
                var publicKey = GetPublicKey();

                // Certificate data is signed through the same path as the security key, always at
                // application level, so SignatureBytes is overwritten by this call too.
                return CalculateKey(SecurityAccessLevel.ApplicationLevel, publicKey, dataToSign);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return new byte[0];
        }

        /// <summary>
        /// Calculates the key for the requested security access level using the seed value passed.
        /// </summary>
        /// <param name="accessLevel">The Security Access Level.</param>
        /// <param name="publicKey">The Public Key to use.</param>
        /// <param name="seed">The seed value.</param>
        /// <returns>Calculated key value.</returns>
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            // Application level selects crypto operation 2; every other level uses 0.
            int securityOperation = accessLevel == SecurityAccessLevel.ApplicationLevel ? 2 : 0;

            List<byte> finalBytes = new List<byte>();
			// When the diagnostics service manager is not initialized, finalBytes stays empty, the
			// pattern cannot match, and an empty key is returned without an exception.
			if (DiagnosticsServiceManager.IsInitialized)
			{
                new DiagnosticsCryptoServiceWrapper().Encrypt(publicKey, securityOperation, seed, finalBytes);
            }

            List<byte> keyBytes = new List<byte>();

            var pattern = SignaturePattern;

            // Capture r and s components from ASN1 format
            Match m = Regex.Match(BitConverter.ToString(finalBytes.ToArray()).Replace("-", string.Empty), pattern);
            // If r or s is not captured, keyBytes stays empty and SignatureBytes is cleared, so
            // callers get an empty key rather than an error.
            if (m != null && (m.Success) && m.Groups["r"].Success && m.Groups["s"].Success)
            {
                // r is placed before s in the key; the unit's expected order depends on this
                // concatenation.
                keyBytes.AddRange(HexStringToByteArray(m.Groups["r"].Value));
                keyBytes.AddRange(HexStringToByteArray(m.Groups["s"].Value));
            }
                
            // SignatureBytes always holds the result of the most recent calculation, including an
            // empty one.
            this.SignatureBytes.Clear();
            this.SignatureBytes.AddRange(keyBytes);

            return keyBytes.ToArray();
        }

        /// <summary>
        /// Converts hex string to byte array.
        /// </summary>
        /// <param name="hexString">The hex string.</param>
        /// <returns>Returns the coverted byte array.</returns>
        private static byte[] HexStringToByteArray(string hexString)
        {
            // Takes every even offset and reads two hex characters, e.g. "0A1B" gives 0x0A, 0x1B.
            // An odd-length string throws on the last Substring.
            var bytes = Enumerable
                        .Range(0, hexString.Length)
                        .Where(x => x % 2 == 0)
                        .Select(x => Convert.ToByte(hexString.Substring(x, 2), 16))
                        .ToArray();
            return bytes;
        }
        /// <summary>
        /// Gets the public key.
        /// </summary>
        /// <returns>Returns the public key.</returns>
        protected override string GetPublicKey()
        {
            return PublicKey;
        }

        #region Abstract Method Implementation

        /// <summary>
        /// Parses response for ReadDataById request with multiple DIDs
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="ids">The list of dids.</param>
        /// <returns>Returns list of read value parameters.</returns>
        protected override List<ParameterValue> ParseGroupReadResponse(byte[] payload, List<string> ids)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Executes an input output control service.
        /// </summary>
        /// <param name="id">Id of the paramater to operate on.</param>
        /// <param name="args">The arguments dictionary.</param>
        /// <returns></returns>
        public override string ExecuteInputOutputControlById(string id, Dictionary<string, ParameterValue> args)
        {
            RoutineProperties properties = GetRoutineProperties(id);
            if (properties != null)
            {
                return base.ExecuteInputOutputControlById(properties, args);
            }
            throw new DiagnosticException { ErrorCode = 1, ErrorDesc = "Control '" + id + "' not defined." };
        }

        /// <summary>
        /// Reads a single parameter by its Id.
        /// </summary>
        /// <param name="id">Requested DID</param>
        /// <param name="useCachedIfAvailable">Uses the cached value if available and skips reading it from the device.</param>
        /// <returns>Parameter value.</returns>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            try
            {
                //request
                byte[] request = GetRequestForRead(id, useCachedIfAvailable);

                //response
                byte[] bytes = null;
                // A request of length 1 holds only the service byte 0x22, which GetRequestForRead
                // returns to signal a cache hit.
                if (request.Length > 1)
                {
                    bytes = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                else
                {
                    // Cache entries for "~" ids are looked up under the key GetRequestForRead found:
                    // the parameter's DID, or the text before the first "~". An id without "~" never
                    // yields a one-byte request, so it never reaches this branch.
                    bytes = _cachedPayloads[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf('~'))];
                }
                return ParseSingleReadResponse(bytes, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Reads the raw value of the parameter Id.
        /// </summary>
        /// <param name="id">The Id of the parameter / DID to read.</param>
        /// <param name="useCachedIfAvailable">Whether to use the cached outbound data if available.</param>
        /// <returns>Returns the raw response bytes received after a read operation.</returns>
        public byte[] ReadRawValue(string id, bool useCachedIfAvailable = true)
        {
            try
            {
                //request
                byte[] request = GetRequestForRead(id, useCachedIfAvailable);

                //response
                if (request.Length > 1)
                {
                    return _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                return _cachedPayloads[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf('~'))];
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return new byte[] { };
        }

        /// <summary>
        /// Gets the request 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="useCachedIfAvailable"></param>
        /// <returns>Returns the request for Read</returns>
        private byte[] GetRequestForRead(string id, bool useCachedIfAvailable = true)
        {
            List<byte> request = new List<byte> { 0x22 };
            // An id with "~" names a value inside a DID; the DID is read whole and cached so that
            // sibling values can be served without another request.
            if (id.Contains("~"))
            {
                ParameterProperties properties = GetProperties(id);
                if (properties != null)
                {
                    // Returning only the service byte means "use the cache"; callers check the
                    // length rather than a flag.
                    if(useCachedIfAvailable && _cachedPayloads.ContainsKey(properties.DID))
                    {
                        return request.ToArray();
                    }
                    request.AddRange(StringToByteArray(properties.DID));
                }
                else
                {
                    // Without properties, the DID is taken as the text before the first "~".
                    if (useCachedIfAvailable && _cachedPayloads.ContainsKey(id.Substring(0, id.IndexOf('~'))))
                    {
                        return request.ToArray();
                    }
                    request.AddRange(StringToByteArray(id.Substring(0, id.IndexOf('~'))));
                }
            }
            else
            {
                request.AddRange(StringToByteArray(GetProperties(id)?.DID ?? id));
            }
            return request.ToArray();
        }

        /// <summary>
        /// Parses the response received for a Read DID request.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {            
            ParameterProperties properties = GetProperties(id);
            if (properties != null)
            {
                // The payload is cached before parsing, so negative or empty replies also replace
                // the previous cache entry.
                if (payload == null)
                {
                    return null;
                }
                StoreInCache(id, properties, payload);
                //parse response
                List<byte> finalBytes = _cachedPayloads[properties.DID].ToList();
                // 0x62 is the positive reply to a read; any other first byte yields null.
                if (_cachedPayloads[properties.DID] != null && _cachedPayloads[properties.DID].Length > 0 && _cachedPayloads[properties.DID][0] == 0x62)
                {
                    // Skips the 0x62 byte and the two DID bytes echoed in the reply.
                    int startIndex = 3; // 3rd position onwards is payload.
                    return BuildParameterValue(properties, ref startIndex, finalBytes);
                }
            }
            else
            {
                // Without properties the reply is cached under the full id, even when it contains
                // "~".
                StoreInCache(id, payload);
            }
            return null;
        }

        /// <summary>
        /// Caching data.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="properties"></param>
        /// <param name="finalBytes"></param>
        private void StoreInCache(string id, ParameterProperties properties, byte[] finalBytes)
        {
            // A "~" id or a named id (e.g. "R_Cert_UnixTime") is kept under its DID, where the parsers look it up.
            if (id.Contains("~") || id != properties.DID)
            {
                // Remove then Add replaces the entry; an indexer assignment would do the same.
                if (!_cachedPayloads.ContainsKey(properties.DID))
                {
                    _cachedPayloads.Add(properties.DID, finalBytes);
                }
                else
                {
                    _cachedPayloads.Remove(properties.DID);
                    _cachedPayloads.Add(properties.DID, finalBytes);
                }
            }
            else
            {
                if (!_cachedPayloads.ContainsKey(id))
                {
                    _cachedPayloads.Add(id, finalBytes);
                }
                else
                {
                    _cachedPayloads.Remove(id);
                    _cachedPayloads.Add(id, finalBytes);
                }
            }
        }

        /// <summary>
        /// Caching data.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="finalBytes"></param>
        private void StoreInCache(string id, byte[] finalBytes)
        {
            if (!_cachedPayloads.ContainsKey(id))
            {
                _cachedPayloads.Add(id, finalBytes);
            }
            else
            {
                _cachedPayloads.Remove(id);
                _cachedPayloads.Add(id, finalBytes);
            }
        }

        /// <summary>
        /// Gets the extended diagnostic Session.
        /// </summary>
        /// <returns>Returns true/false based on successful operation.</returns>
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            // The trailing arguments pass through to SetSession unchanged.
            return SetSession(SessionType.Extended, timeoutMilliSeconds, 0u, 1000);
        }

        /// <summary>
        /// Builds a request in UDS request format for a single write parameter operation.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
		/// <returns>Builds a single write request.</returns>
		protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            ParameterProperties properties = GetProperties(id);

            List<byte> request = new List<byte> { 0x2E };
            if (id.Contains("~"))
            {
                request.AddRange(StringToByteArray(properties.DID));
                // Rebuilding a "~" value requires that the whole DID is already in the cache;
                // otherwise the indexer throws. Write reads the value back afterwards to refresh
                // the cache.
                byte[] newBytes = new byte[_cachedPayloads[properties.DID].Length];
                _cachedPayloads[properties.DID].CopyTo(newBytes, 0);
                // Turns the cached read reply (62 DID data) into a write request (2E DID data) of
                // the same length, keeping the other values in the DID unchanged.
                newBytes[0] = 0x2E;
                List<byte> bytesToWrite = new List<byte>();
                ConvertParameterValueToBytes(value, properties, ref bytesToWrite, true);
                // The start bit is shifted by 24 bits to step past the service byte and the two
                // DID bytes.
                return ByteArrayHelper.WriteBytes(newBytes, properties.StartBit + 24, properties.BitLength, bytesToWrite.ToArray(), ByteOrder.MSB, ByteOrder.MSB);
            }
            request.AddRange(StringToByteArray(properties?.DID ?? id));
            ConvertParameterValueToBytes(value, properties, ref request, true);
            return request.ToArray();
        }

        /// <summary>
        /// Writes the parameters to the controller.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>Returns list of parameters written.</returns>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            try
            {
                List<string> result = new List<string>();
                foreach (string id in values.Keys)
                {
                    byte[] request = BuildSingleWriteRequest(id, values[id]);
                    byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                    if (ParseSingleWriteResponse(response, id) != null)
                        result.Add(id);
                    // The re-read bypasses the cache, so the next partial write works from the
                    // unit's current data. It runs even when the write failed.
                    Read(id, false);
                }
                return result;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            // On an exception, every requested id is returned, not only the ones written
            // successfully.
            return values.Keys.ToList();
        }

        /// <summary>
        /// Writes the bytes to a particular DID.
        /// </summary>
        /// <param name="id">The Id to write.</param>
        /// <param name="bytesToWrite">The bytes to write.</param>
        /// <returns>The result id of the parameter.</returns>
        public string WriteBytes(string id, byte[] bytesToWrite)
        {
            try
            {
                ParameterProperties properties = GetProperties(id);

                List<byte> request = new List<byte> { 0x2E };
                request.AddRange(StringToByteArray(properties.DID));
                request.AddRange(bytesToWrite);

                var bytes = request.ToArray();
                // Raw writes use the largest positive short as the timeout, 32767 ms.
                byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, bytes, 32767);
                return ParseSingleWriteResponse(response, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            // On an exception, the id itself is returned.
            return id;
        }

        /// <summary>
        /// Writes the bytes to a particular DID.
        /// </summary>
        /// <param name="id">The Id to write.</param>
        /// <param name="bytesToWrite">The bytes to write.</param>
        /// <returns>The result id of the parameter.</returns>
        public IParameterOperationResult WriteBytesEx(string id, byte[] bytesToWrite)
        {
            try
            {
                ParameterProperties properties = GetProperties(id);

                List<byte> request = new List<byte> { 0x2E };
                request.AddRange(StringToByteArray(properties.DID));
                request.AddRange(bytesToWrite);

                var bytes = request.ToArray();
                byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, bytes, 32767);
                return ParseSingleWriteResponseEx(response, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return new ParameterWriteResult(id, Status.Error, 0);
        }

        /// <summary>
        /// Executes a routine mentioned by the Id.
        /// </summary>
        /// <param name="id">The Id of the routine.</param>
        /// <param name="args">The arguments meant for the request.</param>
        /// <returns>The response object.</returns>
        public override RoutineResponse Execute(string id, Dictionary<string, ParameterValue> args)
        {
            RoutineProperties properties = GetRoutineProperties(id);
            if (properties != null)
            {
                return ExecuteRoutine(properties, args);
            }
            throw new DiagnosticException { ErrorCode = 1, ErrorDesc = "Routine '" + id + "' not defined." };
        }

        /// <summary>
        /// Executes a routine mentioned by the Id.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="args">The arguments meant for the request.</param>
        /// <returns>The response object.</returns>
        public RoutineResponse ExecuteRoutine(RoutineProperties properties, Dictionary<string, ParameterValue> args)
        {
            byte[] request = BuildRoutineRequest(properties, args);
            byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 4000);
            return ParseRoutineResponse(properties, response);
        }

        /// <summary>
        /// Parses the routine response.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="response">The response.</param>
        /// <returns>Returns the Routine Response.</returns>
        private RoutineResponse ParseRoutineResponse(RoutineProperties properties, byte[] response)
        {
            RoutineResponse returnValue = new RoutineResponse();
            if (response != null && response.Length > 0 && response[0] == 0x71)
            {
                returnValue.IsSuccesful = true;
                returnValue.ReturnCode = 0;
                // Output arguments are parsed only when the properties declare some.
                if (properties.OutputArgs?.Count > 0)
                {
                    returnValue.OutputArg = ParseOutputArgs(properties, response);
                }
            }
            else if (response != null && response.Length > 0 && response[0] == 0x7F)
            {
                returnValue.IsSuccesful = false;
                // A negative reply has the form 7F, service, code, so byte 2 is the code. A
                // two-byte 7F reply throws here.
                returnValue.ReturnCode = (int)response[2];
                returnValue.OutputArg = null;
            }
            // A null reply, or one starting with neither 0x71 nor 0x7F, gives IsSuccesful and
            // ReturnCode at their defaults.
            return returnValue;
        }

        /// <summary>
        /// Parses the output arguments
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="bytes"></param>
        /// <returns>Returns the processed Output Args</returns>
        private List<ParameterValue> ParseOutputArgs(RoutineProperties properties, byte[] bytes)
        {
            List<ParameterValue> outputArgs = new List<ParameterValue>();
            if (properties == null || bytes == null || bytes.Length <= 0 || bytes[0] != 0x71)
            {
                return outputArgs;
            }
            return ProcessMultipleOuputArgs(properties, bytes);
        }

        /// <summary>
        /// Process multiple output arguments
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private List<ParameterValue> ProcessMultipleOuputArgs(RoutineProperties properties, byte[] bytes)
        {
            List<ParameterValue> outputArgs = new List<ParameterValue>();
            List<byte> bytesForProcessing = bytes.ToList();
            int totalBytes = bytes.Length;
            // The index begins at 0, so the first argument's position has to include the response
            // header bytes.
            int index = 0;
            // Arguments are taken in byte position order; the running index assumes they are
            // packed back to back.
            foreach (RoutineArg arg in properties.OutputArgs.OrderBy(e => e.BytePosition).ToList())
            {
                if (index >= totalBytes) break;
                if (arg.Type == RoutineArgType.Byte)
                {
                    // Byte-type arguments are skipped and only move the index on by their length
                    // in whole bytes.
                    index += arg.BitLength / 8;
                }
                else
                {
                    outputArgs.Add(this.BuildOutputArgParameterValue(arg.Properties, ref index, bytesForProcessing));
                }
            }
            return outputArgs;
        }

        /// <summary>
        /// Reads a single parameter by its Id.
        /// </summary>
        /// <param name="id">Requested DID</param>
        /// <param name="useCachedIfAvailable">Uses the cached value if available and skips reading it from the device.</param>
        /// <returns>Parameter read result.</returns>
        public override IParameterReadResult ReadEx(string id, bool useCachedIfAvailable = true)
        {
            try
            {
                //request
                byte[] request = GetRequestForRead(id, useCachedIfAvailable);

                //response
                byte[] bytes = null;
                if (request.Length > 1)
                {
                    bytes = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                else
                {
                    bytes = _cachedPayloads[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf('~'))];
                }
                return ParseSingleReadResponseEx(bytes, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Parses the response received for a Read DID request.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        protected override IParameterReadResult ParseSingleReadResponseEx(byte[] payload, string id)
        {
            ParameterProperties properties = GetProperties(id);
            if (properties != null)
            {
                if (payload == null)
                {
                    return null;
                }
                StoreInCache(id, properties, payload);
                //parse response
                List<byte> finalBytes = _cachedPayloads[properties.DID].ToList();
                // 0x62 is a successful read; 0x7F is a negative reply with its code at byte 2.
                // Anything else gives null.
                if (_cachedPayloads[properties.DID] != null && _cachedPayloads[properties.DID].Length > 0 && _cachedPayloads[properties.DID][0] == 0x62)
                {
                    int startIndex = 3; // 3rd position onwards is payload.
                    var paramValue = BuildParameterValue(properties, ref startIndex, finalBytes);
                    return new ParameterReadResult(id, Status.SUCCESS, 0, paramValue);
                }
                else if (_cachedPayloads[properties.DID] != null && _cachedPayloads[properties.DID].Length > 0 && _cachedPayloads[properties.DID][0] == 0x7F)
                {
                    return new ParameterReadResult(id, Status.FAILURE, (int)_cachedPayloads[properties.DID][2], null);
                }
            }
            else
            {
                // Without properties, the reply is only cached and null is returned.
                StoreInCache(id, payload);
            }
            return null;
        }
    }
}
