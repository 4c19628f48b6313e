/*
 * Reads and writes controller parameters over UDS through the VCI channel, and computes
 * security-access keys from seeds. Each response passed to ParseSingleReadResponse is kept in
 * dataStore under its DID or id. That cache answers later reads without traffic. It is also the
 * template for writes of ids containing "-": the cached 0x62 record is copied, its first byte
 * becomes 0x2E, and only the parameter's bits are overwritten. Write therefore depends on an
 * earlier Read of the same DID, and re-reads each id after sending so the cache follows the
 * controller. The security key is fetched from configuration when OpenConnection succeeds and
 * handed to the base class through GetPublicKey.
 */
using Applications.Core;
using Common;
using CommServices.Helper;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common.Models;
using Diagnostics.Services;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ELFA3Services.Services.Comms
{
    public sealed class ELFA3_V3_1CommService : EltaNia.Services.Comms.ZenvivanUDSCommsService
    {
        /// <summary>
        /// Empty until OpenConnection succeeds; after that it holds whatever GetEncryptedKey found,
        /// which may itself be empty.
        /// </summary>
        String publicKey = String.Empty;
        /// <summary>
        /// Raw read responses, keyed by a parameter's DID, by the id itself, or by the full raw id
        /// when it has no properties. Entries are only ever replaced, never dropped, so the cache
        /// lasts for the life of the instance.
        /// </summary>
        Dictionary<String, byte[]> dataStore;
        /// <summary>
        /// Passed as the source of every log message written by this class.
        /// </summary>
        private String source;
        internal readonly List<CommServices.Services.ICommsConfiguration> CommsConfigurations;

        /// <summary>
        /// The cache starts empty here and OpenConnection does not clear it, so responses cached
        /// before a reconnect on the same object stay in use.
        /// </summary>
        public ELFA3_V3_1CommService(String workingDir, List<CommServices.Services.ICommsConfiguration> commsConfigurations = null) : 
            base(workingDir, commsConfigurations)
        {
            
            dataStore = new Dictionary<string, byte[]>(); ;
            source = "ELFA3_V3_1CommService";

        }

        /// <summary>
        /// Opens the base connection and caches the security key only when that succeeds; a failed
        /// open leaves the previous key in place. An exception is logged and becomes a null result
        /// instead of propagating, so callers must check for null as well as IsSuccess.
        /// </summary>
        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            string methodName = nameof(OpenConnection);

            //comms logging is very verbose. Not enough to merit logging at lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = nameof(_controller), Value = _controller, Type = typeof(Controller).ToString() },
                    new Argument() { Name = nameof(startTesterPresent), Value = startTesterPresent, Type = typeof(bool).ToString() },
                    new Argument() { Name = nameof(cancellationToken), Value = cancellationToken, Type = typeof(CancellationToken).ToString() },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...", source, 
                    methodName, args, null, null), LogLevel.INFORMATION);
            }

            ICommsResult result;

            try
            {
                result = await base.OpenConnection(controller, startTesterPresent, cancellationToken);
                if (result.IsSuccess)
                    publicKey = GetEncryptedKey();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Unable to open connection: {ex.Message}", source,
                    methodName, null, null, ex), LogLevel.ERROR);
                result = null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.", source,
                methodName, null, new ReturnValue() { Type = typeof(ICommsResult).ToString(), Value = result }, null), LogLevel.INFORMATION);

            return result;
        }

        protected override String GetPublicKey()
        {
            return publicKey;
        }

        /// <summary>
        /// Takes the "EncryptionKey" value of the first SECURITY_DIAG configuration. The
        /// null-conditional operators turn a null configuration list or a missing configuration
        /// into null, and that, like a value that is not a string, ends as an empty string.
        /// </summary>
        private String GetEncryptedKey()
        {
            var comms = _commsConfigurations;
            object encryptionKey = comms?.FirstOrDefault(c => c.ConfigurationType == CommServices.Services.CommsConfigurationType.SECURITY_DIAG)?.ConfigurationValues["EncryptionKey"];
            return encryptionKey as string ?? "";
        }

        /// <summary>
        /// Builds the key for a security-access seed. SA_LEVEL5 passes mode 1 to Encrypt and every
        /// other level passes 0. The returned bytes are the list handed to Encrypt, so when
        /// DiagnosticsServiceManager is not initialized the key comes back empty rather than
        /// failing.
        /// </summary>
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            string methodName = nameof(CalculateKey);

            //comms logging is very versbose. Not enough to merit logging at lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>()
                    {
                        new Argument() { Name = nameof(accessLevel), Value = accessLevel, Type = typeof(SecurityAccessLevel).ToString() },
                        new Argument() { Name = nameof(publicKey), Value = "<redacted>", Type = typeof(String).ToString() }
                    };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...", source,
                    methodName, args, null, null), LogLevel.INFORMATION);
            }

            List<byte> key = new List<byte>();

            if (DiagnosticsServiceManager.IsInitialized)
            {
                new DiagnosticsCryptoServiceWrapper().Encrypt(publicKey, (accessLevel == SecurityAccessLevel.SA_LEVEL5 ? 1 : 0), seed, key);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.", source,
                 methodName, null, new ReturnValue() { Type = typeof(byte[]).ToString(), Value = key }, null), LogLevel.INFORMATION);

            return key.ToArray();
        }

        /// <summary>
        /// Reads one parameter, from the controller or, when useCachedIfAvailable allows and a
        /// response for its DID is cached, straight from dataStore with no traffic. Either way the
        /// response goes through ParseSingleReadResponse, which stores it again and decodes it. Any
        /// exception is logged and yields null, so a failed read does not throw to the caller.
        /// </summary>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            string methodName = nameof(Read);

            //comms logging is very verbose. Not enough to merit logging at lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = typeof(string).ToString() });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...", source,
                    methodName, args, null, null), LogLevel.INFORMATION);
            }

            try
            {
                var requestMessage = BuildSingleReadRequest(id, useCachedIfAvailable);
                byte[] response = null;
                // The length tells apart the two outcomes of BuildSingleReadRequest: any
                // identifier bytes after the service byte mean a real request must be sent.
                if (requestMessage.Length > 1)
                {
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestMessage, 2000);

                }
                else
                {
                    // A one-byte request is only the bare 0x22 service byte, which
                    // BuildSingleReadRequest returns when the cached response can be used. The
                    // cache is then looked up under the key it found: the parameter's DID, or the
                    // text before the first "-". An id without "-"
                    // cannot reach this branch, because ids without "-" always get identifier
                    // bytes appended and so make a longer request.
                    response = dataStore[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf("-"))];
                }
                var parameterValue = ParseSingleReadResponse(response, id);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.", source,
                    methodName, null, new ReturnValue() { Type = typeof(ParameterValue).ToString(), Value = parameterValue }, null), LogLevel.INFORMATION);

                return parameterValue;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Unable to read {id}: {ex.Message}", source,
                    methodName, null, null, ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Exiting {methodName} method.", source,
                methodName, null, null, null), LogLevel.ERROR);

            // Reached only after an exception, which has already been logged.
            return null;
        }

        /// <summary>
        /// Builds a ReadDataByIdentifier request, 0x22 followed by identifier bytes. For an id with
        /// "-" the identifier is the DID from GetProperties or, with no properties, the text before
        /// the first "-". For example, "ABCD-x" with no properties gives 0x22 plus
        /// StringToByteArray("ABCD"). When caching is allowed and that identifier already has a
        /// cached response, only the lone 0x22 byte is returned.
        /// </summary>
        private byte[] BuildSingleReadRequest(string id, bool useCachedIfAvailable = true)
        {
            string methodName = nameof(BuildSingleReadRequest);

            //comms logging is very verbose. Not enough to meric logging at lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = typeof(string).ToString() });
                args.Add(new Argument() { Name = nameof(useCachedIfAvailable), Value = useCachedIfAvailable, Type = typeof(bool).ToString() });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...",
                    source, methodName, args, null, null), LogLevel.INFORMATION);
            }

            List<byte> requestMessage = new List<byte>(new byte[] { 0x22 });

            if (id.Contains("-"))
            {
                var prop = GetProperties(id);
                if (prop != null)
                {
                    // A cache hit returns the bare service byte instead of a request; Read
                    // recognises it by its length of one.
                    if (useCachedIfAvailable && dataStore.ContainsKey(prop.DID))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.",
                         source, methodName, null,
                         new ReturnValue() { Type = typeof(byte[]).ToString(), Value = requestMessage.ToArray() }, null), LogLevel.INFORMATION);

                        return requestMessage.ToArray();
                    }

                    requestMessage.AddRange(StringToByteArray(prop.DID));
                }
                else
                {
                    if (useCachedIfAvailable && dataStore.ContainsKey(id.Substring(0, id.IndexOf("-"))))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.",
                         source, methodName, null,
                         new ReturnValue() { Type = typeof(byte[]).ToString(), Value = requestMessage.ToArray() }, null), LogLevel.INFORMATION);

                        return requestMessage.ToArray();
                    }
                    requestMessage.AddRange(StringToByteArray(id.Substring(0, id.IndexOf("-"))));
                }
            }
            else
            {
                // An id without "-" is used as the identifier itself and is not checked against
                // the cache here, so it is always sent.
                requestMessage.AddRange(StringToByteArray(id));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.",
                 source, methodName, null,
                 new ReturnValue() { Type = typeof(byte[]).ToString(), Value = requestMessage.ToArray() }, null), LogLevel.INFORMATION);

            return requestMessage.ToArray();
        }

        /// <summary>
        /// Caches the payload, then decodes it. With properties, an id containing "-" is stored
        /// under its DID and any other id under the id itself; decoding then reads the entry under
        /// the DID. Only an entry starting with 0x62, the positive ReadDataByIdentifier reply, is
        /// decoded. Anything else, including an empty payload, returns null after being cached.
        /// </summary>
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            string methodName = nameof(ParseSingleReadResponse);

            //comms logging is very verbose. Not enough to merit logging at lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = typeof(string).ToString() });
                args.Add(new Argument() { Name = nameof(payload), Value = payload, Type = typeof(byte[]).ToString() });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...", source,
                    methodName, args, null, null), LogLevel.INFORMATION);
            }

            var properties = GetProperties(id);
            if (properties != null)
            {
                if (id.Contains("-"))
                {
                    if (!dataStore.ContainsKey(properties.DID))
                    {
                        dataStore.Add(properties.DID, payload);
                    }
                    else
                    {
                        dataStore.Remove(properties.DID);
                        dataStore.Add(properties.DID, payload);
                    }


                }
                else
                {
                    if (dataStore.ContainsKey(id))
                    {
                        dataStore.Remove(id);
                        dataStore.Add(id, payload);
                    }
                    else
                    {
                        dataStore.Add(id, payload);
                    }
                }
                List<byte> dataToBeParsed = dataStore[properties.DID].ToList();

                if (dataStore[properties.DID] != null && dataStore[properties.DID].Length > 0 &&
                    dataStore[properties.DID][0] == 0x62)
                {
                    // Decoding starts at index 3, after the 0x62 byte and the two echoed
                    // identifier bytes.
                    int i = 3;

                    var parameterValue = BuildParameterValue(properties, ref i, dataToBeParsed);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.", source,
                        methodName, null, new ReturnValue() { Type = typeof(ParameterValue).ToString(), Value = parameterValue }, null), LogLevel.INFORMATION);

                    return parameterValue;
                }
            }
            else
            {
                // Without properties the payload is still cached under the full id, but there is
                // nothing to decode it with, so the result is null.
                InsertIntoDictionary(id, payload);

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Exiting {methodName} method.", source,
                    methodName, null, null, null), LogLevel.ERROR);

            return null;
        }
        /// <summary>
        /// Adds or replaces the entry, so a repeated key keeps only the newest value.
        /// </summary>
        private void InsertIntoDictionary(string key, byte[] value)
        {
            if (!dataStore.ContainsKey(key))
            {
                dataStore.Add(key, value);
            }
            else
            {

                dataStore.Remove(key);
                dataStore.Add(key, value);
            }
        }
        /// <summary>
        /// Builds a WriteDataByIdentifier request (0x2E). For an id containing "-", the cached read
        /// record for the DID is resent with only this parameter's bits replaced, so a positive
        /// response must already be cached. A DID with no entry makes the dictionary indexer throw,
        /// and a short or non-0x62 entry throws InvalidOperationException. For any other id the
        /// request is 0x2E, the id bytes and the encoded value.
        /// </summary>
        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            string methodName = nameof(BuildSingleWriteRequest);

            //comms logging is very verbose. Not enough to merit logging at
            //lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = typeof(string).ToString() });
                args.Add(new Argument() { Name = nameof(value), Value = value, Type = typeof(ParameterValue).ToString() });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...", source,
                    methodName, args, null, null), LogLevel.INFORMATION);
            }

            var prop = GetProperties(id);
            List<byte> requestMessage = new List<byte>(new byte[] { 0x2e });

            if (id.Contains("-"))
            {
                requestMessage.AddRange(StringToByteArray(prop.DID));
                if (dataStore[prop.DID] == null || dataStore[prop.DID].Length < 3 || dataStore[prop.DID][0] != 0x62)
                    throw new InvalidOperationException($"No valid cached read response for {prop.DID}");
                // Copying leaves the cached entry unchanged. Only the copy gets the 0x2E service
                // byte, while bytes 1 and 2 keep the echoed identifier, so the copy is already
                // laid out as a full write request.
                var tempPrepend = new byte[dataStore[prop.DID].Length];
                dataStore[prop.DID].CopyTo(tempPrepend, 0);
                tempPrepend[0] = 0x2e;

                List<byte> valueInBytes = new List<byte>();
                ConvertParameterValueToBytes(value, prop, ref valueInBytes, true);
                // Adding 24 bits skips the three header bytes, so StartBit counts from the first
                // data byte, matching ParseSingleReadResponse starting at index 3. BitLength bits
                // of the encoded value go there, little-endian on both sides, and the rest of the
                // record keeps the bytes last read.
                var result = ByteArrayHelper.WriteBytes(tempPrepend, prop.StartBit + 24, prop.BitLength, valueInBytes.ToArray(), ByteOrder.LittleEndian, ByteOrder.LittleEndian);

                //comms logging is very verbose. Not enough to meric logging at lower levels when messages should almost always be sent.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.", source,
                    methodName, null, new ReturnValue() { Type = typeof(byte[]).ToString(), Value = result }, null), LogLevel.INFORMATION);

                return result;
            }
            else
            {
                requestMessage.AddRange(StringToByteArray(id));
            }

            // The encoded value is appended after the identifier bytes; this path does not touch
            // the cache.
            ConvertParameterValueToBytes(value, prop, ref requestMessage, true);
            byte[] requestBytes = requestMessage.ToArray();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.", source,
                methodName, null, new ReturnValue() { Type = typeof(byte[]).ToString(), Value = requestBytes }, null), LogLevel.INFORMATION);

            return requestMessage.ToArray();
        }

        /// <summary>
        /// Writes each entry in turn and returns the ids whose write response
        /// ParseSingleWriteResponse accepted with a non-null result.
        /// </summary>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            string methodName = nameof(Write);

            //comms logging is very versbose. Not enough to merit logging at lower levels when messages should almost always be sent.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(values), Value = values, Type = typeof(Dictionary<string, ParameterValue>).ToString() });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Entering {methodName} method...",
                    source, methodName, args, null, null), LogLevel.INFORMATION);
            }

            try
            {
                List<string> returnValue = new List<string>();

                // Each id gets its own request and response, so a failure part-way leaves the
                // earlier writes already applied on the controller.
                foreach (string id in values.Keys)
                {
                    byte[] requestMessage = BuildSingleWriteRequest(id, values[id]);
                    byte[] responseMessage = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestMessage, 2000);
                    var success = this.ParseSingleWriteResponse(responseMessage, id);
                    if (success != null)
                    {

                        returnValue.Add(id);
                    }
                    // Re-reads with caching disabled so dataStore holds the controller's record
                    // after the write. A later write to another parameter of the same DID then
                    // starts from current data instead of the pre-write copy. Read swallows its
                    // own errors, so a failed read-back does not stop the loop.
                    Read(id, false);
                }

                //comms logging is very verbose. Not enough to meric logging at lower levels when messages should almost always be sent.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.",
                    source, methodName, null, new ReturnValue()
                    {
                        Type = typeof(List<string>).ToString(),
                        Value = returnValue
                    }, null), LogLevel.INFORMATION);

                return returnValue;
            }
            catch (Exception ex)
            {
                // An exception ends the loop here, so the ids after the failing one are not
                // attempted.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Error writing to controller: {ex.Message}",
                    source, methodName, null, null, ex), LogLevel.ERROR);
            }

            //comms logging is very verbose. Not enough to meric logging at lower levels when messages should almost always be sent.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, $"Exiting {methodName} method.",
                    source, methodName, null, new ReturnValue()
                    {
                        Type = typeof(List<string>).ToString(),
                        Value = values.Keys.ToList()
                    }, null), LogLevel.INFORMATION);

            // After an exception every requested id is returned, not only the ones confirmed
            // before the failure.
            return values.Keys.ToList();
        }

        /// <summary>
        /// Sends a CAN message and formats the low 16 bits of the channel's return value as a
        /// 16-character binary string. For example, 5 gives "101", padded to "0000000000000101".
        /// </summary>
        public string SendRequest(CANMessageEx message)
        {
            return Convert.ToString(_controller.VCIChannel.Send(_connectionID, message) & 0xFFFF, 2).PadLeft(16, '0');
        }
    }
}
