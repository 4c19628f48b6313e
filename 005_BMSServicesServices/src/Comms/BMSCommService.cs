/*
 * Talks to a battery management unit over UDS diagnostic services and keeps a per-record cache of
 * raw read replies. Reads of a sub-parameter, whose id holds a "$", are answered from one cached
 * record once it is present. Writes to such a sub-parameter patch a copy of that cached record and
 * send it back. PrepareReadRequest decides whether to ask the unit or use the cache, and
 * ParseSingleReadResponse fills the cache. A "$" write therefore needs an earlier read of its
 * record. Write re-reads each id afterwards to bring the cache up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common;
using Common.Models;
using Common.Exceptions;
using CommServices.Helper;
using CommServices.Services.Comms;
using BaseServices.Helpers;
using EltaNia.Services;
using MetadataServices.Models;
using Applications.Core;
using CommServices.Services;
using SecurityServices;
using EltaNia.Services.Comms;

namespace BMSServices.Services.Comms
{
    /// <summary>
    /// Overrides the base UDS service's key calculation, public key, read, write, freeze-frame and
    /// DTC parsing for this unit.
    /// </summary>
    public sealed class BMSCommService : ZenvivanUDSCommsService
    {
        /// <summary>
        /// Set once in the constructor from reflection and passed to every log message as the class
        /// name.
        /// </summary>
        private string _className;
        /// <summary>
        /// Raw reply bytes keyed by record DID, by the id text before "$", or by a plain id; it has
        /// no size limit or expiry, and entries are only replaced.
        /// </summary>
        private readonly Dictionary<string, byte[]> _cachedResponses;

        public BMSCommService(string workingDir, List<CommServices.Services.ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            // GetCurrentMethod here is the constructor, so DeclaringType.Name yields
            // "BMSCommService".
            _className = MethodBase.GetCurrentMethod().DeclaringType.Name;
            _cachedResponses = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Turns the access level into a 0/1 flag for the int-based CalculateKey overload and keeps
        /// at most the first 32 bytes of its result.
        /// </summary>
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "accessLevel", Value = accessLevel, Type = "SecurityAccessLevel" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, argList));
            }

            // Only PRODUCTION maps to 1; every other level, L09 included, maps to 0.
            var flag = accessLevel == SecurityAccessLevel.PRODUCTION ? 1 : 0;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));

            // Take(32) shortens longer keys and leaves shorter ones as they are, with no padding.
            return CalculateKey(flag, publicKey, seed).Take(32).ToArray();
        }

        /// <summary>
        /// The public key handed to the security step is the configured ETGNumber text.
        /// </summary>
        protected override string GetPublicKey()
        {
            return GetETGNumberFromConfigurations();
        }

        /// <summary>
        /// Group reads are not parsed here: the call is logged at Error level and then throws.
        /// </summary>
        protected override List<ParameterValue> ParseGroupReadResponse(byte[] payload, List<string> ids)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            throw new NotImplementedException();
        }

        private string GetETGNumberFromConfigurations()
        {
            // Yields "" when there are no configurations, no Controller configuration, or the
            // ETGNumber value is not a string.
            return _commsConfigurations?.FirstOrDefault(e => e.ConfigurationType == CommsConfigurationType.Controller)?.ConfigurationValues["ETGNumber"] as string ?? "";
        }

        /// <summary>
        /// Resolves the id to routine properties before handing off to the base overload that takes
        /// properties.
        /// </summary>
        public override string ExecuteInputOutputControlById(string id, Dictionary<string, ParameterValue> args)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "id", Value = id, Type = "String" });
                argList.Add(new Argument { Name = "args", Value = args, Type = "Dictionary<string, ParameterValue>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, argList));
            }

            // A null result means the id is unknown, which ends in the DiagnosticException below
            // rather than a request to the unit.
            var properties = GetRoutineProperties(id);
            if (properties != null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));

                return base.ExecuteInputOutputControlById(properties, args);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));

            // Error code 1 with the id in the text, so callers can tell which id was rejected.
            throw new DiagnosticException
            {
                ErrorCode = 1,
                ErrorDesc = $"Unrecognized Id when executing Input Output Control. Id: {id}"
            };
        }

        /// <summary>
        /// Returns 1 for any DTC value and sends nothing to the unit.
        /// </summary>
        public override long ReadDTCCount(DTCValue dTCValue)
        {
            return 1;
        }

        /// <summary>
        /// Reads one freeze-frame record from a 0x59 reply into six values at fixed offsets; a 0x7F
        /// reply gives null, and any other reply gives an empty dictionary.
        /// </summary>
        protected override Dictionary<int, List<ParameterValue>> ParseReadFFResponse(byte[] response)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "response", Value = response, Type = "byte[]" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, argList));
            }

            Dictionary<int, List<ParameterValue>> parameterValuesDictionary = new Dictionary<int, List<ParameterValue>>();
            var parameterValues = new List<ParameterValue>();
            ParameterValue parameterValue;
            // The fixed fields start at byte 8 of the reply.
            var startByte = 8;
            // The six sizes add up to 7 bytes, covering offsets 8 to 14, so 15 bytes is the
            // shortest reply that can be read; a shorter 0x59 reply gives an empty dictionary.
            if (response != null && response.Length >= 15
                && response[0] == 0x59)
            {
                // The ids and sizes match by position: "78" takes bytes 8-9, then "5B26" byte 10,
                // "5B20" byte 11, "0057" byte 12, "0058" byte 13 and "FFFF" byte 14.
                var idList = new string[] { "78", "5B26", "5B20", "0057", "0058", "FFFF" };
                var sizeList = new int[] { 2, 1, 1, 1, 1, 1 };
                for (var i = 0; i < idList.Length; i++)
                {
                    parameterValue = GetParameterValueFromResponse(idList[i], startByte, sizeList[i], response);
                    parameterValues.Add(parameterValue);
                    startByte += sizeList[i];
                }
                // Keyed by the record number the reply gives (byte 6), as the readers expect (1 = first occurrence).
                parameterValuesDictionary.Add(response[6], parameterValues);
            }
            else if (response != null && response.Length > 0
                && response[0] == 0x7f)
            {
                // 0x7F is the UDS negative-response code, which is told apart from an empty result
                // by returning null.
                return null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "Dictionary<int, List<ParameterValue>>", Value = parameterValuesDictionary }));

            return parameterValuesDictionary;
        }

        /// <summary>
        /// Copies dataLength bytes from startIndex and decodes them with the id's properties,
        /// reading from bit 0 of the copied slice.
        /// </summary>
        private ParameterValue GetParameterValueFromResponse(string id, int startIndex, int dataLength, byte[] response)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "id", Value = id, Type = "String" });
                argList.Add(new Argument { Name = "startIndex", Value = startIndex, Type = "int" });
                argList.Add(new Argument { Name = "dataLength", Value = dataLength, Type = "int" });
                argList.Add(new Argument { Name = "response", Value = response, Type = "byte[]" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, argList));
            }

            // Starts as an empty value, which the known-id branch replaces with the decoded one.
            var parameterValue = new ParameterValue(null);
            var properties = base.GetProperties(id);
            if (properties != null)
            {
                var data = new byte[dataLength];
                var bitOffset = 0;

                // Array.Copy throws when startIndex plus dataLength passes the end of the reply,
                // so callers keep the range inside the buffer.
                Array.Copy(response, startIndex, data, 0, dataLength);
                parameterValue = base.BuildParameterValue(properties, ref bitOffset, data.ToList());
                bitOffset = 0;
            }
            else
            {
                // An id without properties still gets an entry, a Byte-typed "0x00", so the result
                // list keeps its six positions.
                parameterValue.Id = id;
                parameterValue.Type = ValueDataType.Byte;
                parameterValue.Value = "0x00";
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "ParameterValue", Value = parameterValue }));

            return parameterValue;
        }

        /// <summary>
        /// Returns the decoded value, or null when the reply could not be decoded or any step
        /// threw; exceptions are logged and not rethrown.
        /// </summary>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "id", Value = id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            }

            try
            {
                // With useCachedIfAvailable set to false, a "$" id always goes to the unit, which
                // Write depends on to refresh the cache.
                var request = PrepareReadRequest(id, useCachedIfAvailable);
                var rawResponse = new byte[] { };
                if (request.Length > 1)
                {
                    // Plain ids always take this path, since PrepareReadRequest only shortens the
                    // request for "$" ids.
                    rawResponse = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request);
                }
                else
                {
                    // A one-byte request means PrepareReadRequest found a cached record, so the
                    // sub-parameter is served from the cache under the key it found: the
                    // parameter's DID, or the text before "$".
                    rawResponse = _cachedResponses[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf("$"))];
                }
                // Parsing also stores the bytes in the cache, so a fresh reply here makes later
                // "$" reads on the same record local.
                var parameterValue = ParseSingleReadResponse(rawResponse, id);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "ParameterValue", Value = parameterValue }));

                return parameterValue;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            return null;
        }

        /// <summary>
        /// Like Read but returns the reply bytes undecoded; on any exception it returns an empty
        /// array instead of null.
        /// </summary>
        public byte[] ReadRawValue(string id, bool useCachedIfAvailable = true)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "id", Value = id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            }

            try
            {
                // Unlike Read, a reply fetched here is not put into the cache.
                var request = PrepareReadRequest(id, useCachedIfAvailable);
                if (request.Length > 1)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));

                    return _controller.VCIChannel.ExecuteRawRequest(_connectionID, request);
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));

                // A missing key or a "$"-less id without properties throws here, and the catch
                // below turns that into an empty array.
                return _cachedResponses[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf("$"))];
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            return new byte[] { };
        }

        /// <summary>
        /// Builds a ReadDataByIdentifier request, or returns only the one service byte as a signal
        /// that the cache already holds the record.
        /// </summary>
        private byte[] PrepareReadRequest(string id, bool useCachedIfAvailable = true)
        {
            var request = new List<byte> { (byte)UDSSID.ReadDataByIdentifier };
            if (id.Contains("$"))
            {
                var properties = base.GetProperties(id);
                if (properties != null)
                {
                    // The cache key is the record DID from the properties, matching the key
                    // GetDataPayload uses when it stores a reply.
                    if (useCachedIfAvailable && _cachedResponses.ContainsKey(properties.DID))
                    {
                        return request.ToArray();
                    }
                    else
                    {
                        request.AddRange(base.StringToByteArray(properties.DID));
                    }
                }
                else
                {
                    // With no properties the key is the text before "$"; for an id "1234$A" that
                    // is "1234", and the request becomes the service byte plus the bytes of
                    // "1234".
                    if (useCachedIfAvailable && _cachedResponses.ContainsKey(id.Substring(0, id.IndexOf("$"))))
                    {
                        return request.ToArray();
                    }
                    else
                    {
                        request.AddRange(base.StringToByteArray(id.Substring(0, id.IndexOf("$"))));
                    }
                }
            }
            else
            {
                // Ids without "$" are never looked up in the cache.
                request.AddRange(base.StringToByteArray(id));
            }
            return request.ToArray();
        }

        /// <summary>
        /// Stores the reply and decodes it when properties exist and the reply begins with 0x62,
        /// the positive reply to ReadDataByIdentifier; otherwise it returns null.
        /// </summary>
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            // No reply is not cached, so a later read of the record asks the unit again.
            if (payload == null)
            {
                return null;
            }
            // Null properties are allowed for plain ids, which are then only cached, not decoded.
            var properties = base.GetProperties(id);
            var data = GetDataPayload(properties, id, payload);

            if (properties != null
                && data != null && data.Length > 0
                && data[0] == 0x62)
            {
                var bytes = data.ToList();
                // Decoding begins at offset 3 of the reply rather than 0.
                var bitOffset = 3;

                return base.BuildParameterValue(properties, ref bitOffset, bytes);
            }
            // An undecodable reply is also cached under the full id, besides the key
            // GetDataPayload already used.
            UpdateCache(id, payload);

            return null;
        }

        /// <summary>
        /// Adds or replaces the entry, so the latest payload always wins.
        /// </summary>
        private void UpdateCache(string key, byte[] payload)
        {
            if (!_cachedResponses.ContainsKey(key))
            {
                _cachedResponses.Add(key, payload);
                return;
            }
            _cachedResponses.Remove(key);
            _cachedResponses.Add(key, payload);
        }

        /// <summary>
        /// Stores the payload under the record key and returns it, which makes every read reply the
        /// current cache entry for its record.
        /// </summary>
        private byte[] GetDataPayload(ParameterProperties properties, string id, byte[] payload)
        {
            // A "$" id is keyed by its properties' DID, so every sub-parameter of one record
            // shares one entry.
            var key = id.Contains("$") ? properties.DID : id;
            if (_cachedResponses.ContainsKey(key))
            {
                _cachedResponses[key] = payload;
            }
            else
            {
                _cachedResponses.Add(key, payload);
            }
            return _cachedResponses[key];
        }

        /// <summary>
        /// Switches to the extended session and then unlocks security level L09; the result is true
        /// only when both steps succeed.
        /// </summary>
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            }

            var result = false;
            // If the session change fails, security access is not tried and the result stays
            // false.
            if (base.SetSession(SessionType.ExtendedDiagnostic, timeoutMilliSeconds, 0, 1000))
            {
                result = EnableSecurity(SecurityAccessLevel.L09, timeoutMilliSeconds);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "Boolean", Value = result }));

            return result;
        }

        /// <summary>
        /// Builds the WriteDataById request; a "$" id gets a full record patched from the cache,
        /// and a plain id gets its value bytes added after the id.
        /// </summary>
        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            var properties = base.GetProperties(id);
            var request = new List<byte> { (byte)UDSSID.WriteDataById };

            if (id.Contains("$"))
            {
                request.AddRange(base.StringToByteArray(properties.DID));
                // Works on a copy so the cached reply is left alone; this lookup throws when the
                // record was never read, which Write's catch logs.
                var data = new byte[_cachedResponses[properties.DID].Length];
                _cachedResponses[properties.DID].CopyTo(data, 0);
                // Swapping the first byte turns the cached read reply into a write request and
                // keeps the DID bytes that follow it.
                data[0] = (byte)UDSSID.WriteDataById;
                var valueBytes = new List<byte>();
                base.ConvertParameterValueToBytes(value, properties, ref valueBytes, true);
                // The value's bits go at StartBit + 24, which skips the first 3 bytes (service
                // byte and DID) of the record.
                return ByteArrayHelper.WriteBytes(data, properties.StartBit + 24, properties.BitLength, valueBytes.ToArray());
            }

            // This branch needs properties too, since ConvertParameterValueToBytes is given them
            // to encode the value.
            request.AddRange(base.StringToByteArray(id));
            base.ConvertParameterValueToBytes(value, properties, ref request, true);
            return request.ToArray();

        }

        /// <summary>
        /// Writes each id in turn and returns the ids for which ParseSingleWriteResponse gave a
        /// non-null result.
        /// </summary>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "values", Value = values, Type = "Dictionary<string, ParameterValue>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            }

            try
            {
                var ids = new List<string>();
                foreach (var id in values.Keys)
                {
                    // Ids are handled one at a time, so a "$" write builds on the record as
                    // refreshed by the previous id's Read.
                    var request = BuildSingleWriteRequest(id, values[id]);

                    var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request);
                    if (ParseSingleWriteResponse(response, id) != null)
                    {
                        ids.Add(id);
                    }
                    // A forced fresh read after each write, whatever its outcome, so the cache
                    // holds the unit's new record for the next "$" write.
                    Read(id, false);
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "List<string>", Value = ids }));

                return ids;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));

            // This is reached only after an exception; it returns every key passed in, including
            // ids that were not written.
            return values.Keys.ToList();
        }

        /// <summary>
        /// Sends caller-supplied bytes as the data of the id's record DID and returns the id that
        /// ParseSingleWriteResponse reports.
        /// </summary>
        public string WriteBytes(string id, byte[] bytesToWrite)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "bytesToWrite", Value = bytesToWrite, Type = "byte[]" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            }

            try
            {
                var properties = base.GetProperties(id);
                // Service byte, then the DID bytes, then the raw data, with no value encoding.
                var requestWithLogsDID = new List<byte> { (byte)UDSSID.WriteDataById };
                requestWithLogsDID.AddRange(base.StringToByteArray(properties.DID));
                requestWithLogsDID.AddRange(bytesToWrite);
                var request = requestWithLogsDID.ToArray();

                // Passes 4000 as a third argument, a value other writes in this class do not pass.
                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 4000);
                var returnId = ParseSingleWriteResponse(response, id);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "string", Value = returnId }));

                return returnId;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, null, ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "string", Value = id }));
            // After an exception the input id is returned, so callers cannot tell it apart from a
            // success by the return value alone.
            return id;
        }

        /// <summary>
        /// Splits a 0x59 DTC reply into 4-byte records from offset 3; a 0x7F reply gives null, and
        /// anything else gives an empty list.
        /// </summary>
        protected override List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>();
                argList.Add(new Argument { Name = "payload", Value = payload, Type = "byte[]" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName));
            }

            var dtcs = new List<DTCValue>();
            if (payload != null && payload.Length > 0
                && payload[0] == 0x59)
            {
                // The loop condition keeps only whole records; for an 11-byte reply it reads
                // offsets 3-6 and 7-10, then stops at 11.
                for (var i = 3; (i + 4) <= payload.Length; i += 4)
                {
                    // Bytes i to i+2 are the code and byte i+3 is the status.
                    var code = base.ExtractBytes(payload, i, 3);
                    var status = base.ExtractBytes(payload, i + 3, 1);
                    // J1939 layout: SPN is the first two code bytes little-endian plus the top three
                    // bits of the third as bits 16-18; FMI is the low five bits of the third.
                    var spn = (uint)(((payload[i + 2] >> 5) << 16) | (payload[i + 1] << 8) | payload[i]);
                    // For code bytes 0x34, 0x12, 0xE5 the SPN is (7 << 16) | 0x1200 | 0x34 =
                    // 0x71234, and the FMI is 0xE5 & 0x1F = 5.
                    var fmi = (byte)(payload[i + 2] & 0x1F);
                    var dtc = new DTCValue
                    {
                        Code = (long)base.ConvertTo<ulong>(code),
                        Status = (int)base.ConvertTo<ulong>(status),
                        SPN = spn,
                        FMI = fmi
                    };
                    dtcs.Add(dtc);
                }
            }
            else if (payload != null && payload.Length > 0
                && payload[0] == 0x7f)
            {
                // Null marks a negative reply, apart from an empty list for no DTCs.
                dtcs = null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, MethodBase.GetCurrentMethod().GetHashCode().ToString(), _className, methodName, null, new ReturnValue { Type = "List<DTCValue>", Value = dtcs }));

            return dtcs;
        }
    }
}
