/*
 * Talks to a device over UDS raw requests: reads and writes data identifiers, keeps the last raw
 * read reply per key, computes security keys, and builds and parses DTC requests. Read asks
 * BuildSingleReadRequest for a request. A one-byte result means a reply is already cached, so Read
 * takes it from idToRawBytes instead of sending. Either way the reply goes to
 * ParseSingleReadResponse, which writes it to the cache again before decoding. Write and
 * WriteStatusValueParameter send 0x2E requests one key at a time and return the keys that failed.
 * Most methods log entry and exit through MsgLogger, tagged with the module file name kept in
 * _fileName.
 */
using EltaNia.Helper;
using System.Collections.Generic;
using System.Linq;
using EltaNia.Services.Comms;
using Common;
using Common.Models;
using Common.Models.Configuration;
using CommServices.Models;
using MetadataServices.Models;
using System;
using System.Runtime.CompilerServices;

namespace CyvoDex.Services.Comms
{
    public partial class MSCMCommService : ZenvivanUDSCommsService
    {
        /// <summary>
        /// Last raw reply per key, written by ParseSingleReadResponse on every parse and read by
        /// Read when BuildSingleReadRequest signals a cache hit. Keys are a parameter's DID or the
        /// id as given. A newer reply for the same key replaces the older one.
        /// </summary>
        private readonly Dictionary<string, byte[]> idToRawBytes;
        /// <summary>
        /// File name of the module reported by FunctionWrapper, resolved once in the constructor
        /// and passed to every log message as its source.
        /// </summary>
        private string _fileName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MSCMCommService(string workingDir, List<CommServices.Services.ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            // The cache starts empty for each instance, so the first Read of any key always goes
            // to the device.
            FunctionWrapper fw = new FunctionWrapper();
            _fileName = System.IO.Path.GetFileName(fw.getFileData().ModuleName);
            idToRawBytes = new Dictionary<string, byte[]>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            // Each method looks up its own MethodBase so log lines carry its name; NoInlining
            // keeps GetCurrentMethod from reporting a caller's method instead.
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            byte[] key;
            // Key derivation is delegated to SolmezaSecurityHelper, with the access level passed
            // through as a ushort alongside the seed.
            SolmezaSecurityHelper s = new SolmezaSecurityHelper();
            bool success = s.ConvertSeedToKey(seed, 4, out key, (ushort)accessLevel);
            if (success)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Key calculated", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
                return key;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = new byte[] { }, Type = "Byte[]" }), Applications.Core.LogLevel.Debug);
                // On failure an empty array is returned rather than null, so callers must check
                // the length to tell a failed derivation from a key.
                return new byte[] { };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            // Delegates to the base SetSession with the extended diagnostic session type and
            // returns its result unchanged.
            bool result = SetSession(SessionType.EXTDIAGNOSTICSESSION, timeoutMilliSeconds);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = result, Type = "bool" }), Applications.Core.LogLevel.Debug);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            try
            {
                // The request doubles as a cache signal: a full request is the 0x22 byte followed
                // by the identifier bytes, while a lone 0x22 means a cached reply exists for this
                // id.
                var request = BuildSingleReadRequest(id, useCachedIfAvailable);
                byte[] response = null;

                if (request.Length > 1)
                {
                    // A live read waits up to 2000 ms. Its reply is cached by
                    // ParseSingleReadResponse, so a later Read of the same key with
                    // useCachedIfAvailable set can be answered from the cache.
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                else
                {
                    // A one-byte request holds only the service byte. That means
                    // BuildSingleReadRequest found a cached reply, so the reply is taken from the
                    // cache under the key it found (the parameter's DID, or the part of the id
                    // before the separator) and no request is sent.
                    response = idToRawBytes[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf(FPARAM_SEPARATOR))];
                }

                // Live and cached replies go through the same parse, and that parse writes the
                // reply to the cache again.
                var retVal = ParseSingleReadResponse(response, id);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Was able to issue read request", _fileName, method.Name, null, new ReturnValue { Value = retVal, Type = "ParameterValue" }), Applications.Core.LogLevel.Debug);
                return retVal;
            }
            catch (Exception ex)
            {
                // Any exception, including a cache key that is not present or a failed raw
                // request, is logged and ends in a null result, the same value an undecodable
                // reply gives.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _fileName, method.Name, null, null, ex), Applications.Core.LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] BuildSingleReadRequest(string id, bool useCachedIfAvailable = true)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            // 0x22 is the UDS ReadDataByIdentifier service byte. Every request starts with it, and
            // Read treats a request of exactly this one byte as a cache hit.
            List<byte> request = new List<byte> { 0x22 };
            if (id.Contains(FPARAM_SEPARATOR))
            {
                ParameterProperties parameterProperty = GetProperties(id);
                if (parameterProperty != null)
                {
                    // With known properties the DID is the cache key, so ids that share a DID
                    // share one cached reply.
                    if (useCachedIfAvailable && idToRawBytes.ContainsKey(parameterProperty.DID))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Using last known value", _fileName, method.Name, null, new ReturnValue { Value = request.ToArray(), Type = "Byte[]" }), Applications.Core.LogLevel.Debug);
                        return request.ToArray();
                    }
                    request.AddRange(StringToByteArray(parameterProperty.DID));
                }
                else
                {
                    // Without properties, the text before the first separator serves both as the
                    // cache key and as the identifier to send.
                    if (useCachedIfAvailable && idToRawBytes.ContainsKey(id.Substring(0, id.IndexOf(FPARAM_SEPARATOR))))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Using last known value", _fileName, method.Name, null, new ReturnValue { Value = request.ToArray(), Type = "Byte[]" }), Applications.Core.LogLevel.Debug);
                        return request.ToArray();
                    }
                    request.AddRange(StringToByteArray(id.Substring(0, id.IndexOf(FPARAM_SEPARATOR))));
                }
            }
            else
            {
                // An id without the separator is read by its parameter's DID, or is taken to be the
                // identifier itself; the cache is never consulted.
                request.AddRange(StringToByteArray(GetProperties(id)?.DID ?? id));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = request.ToArray(), Type = "Byte[]" }), Applications.Core.LogLevel.Debug);
            return request.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            // The properties decide both the cache key and whether the reply is decoded at all.
            ParameterProperties parameterProperty = GetProperties(id);
            ParameterValue pv = null;
            if (parameterProperty != null)
            {
                if (id.Contains(FPARAM_SEPARATOR))
                {
                    // With the separator the DID is the key, which matches the key
                    // BuildSingleReadRequest checks when properties are found.
                    UpdateCachedValue(parameterProperty.DID, payload);
                }
                else
                {
                    // Without the separator the id itself is the key; BuildSingleReadRequest does
                    // not check the cache for such ids.
                    UpdateCachedValue(id, payload);
                }
                // The payload just received is parsed below; it was cached above even when the
                // parse then fails.
                List<byte> rawBytes = payload.ToList();
                // 0x62 is the positive reply to ReadDataByIdentifier. Any other first byte, such
                // as a 0x7F negative reply, leaves pv null.
                if (payload != null && payload.Length > 0
                    && payload[0] == 0x62)
                {
                    // Data starts at index 3, after the 0x62 byte and the two bytes that follow
                    // it. BuildParameterValue reads from there and advances the offset through
                    // ref.
                    int currentOffset = 3;
                    pv = BuildParameterValue(parameterProperty, ref currentOffset, rawBytes);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Was able to parse response", _fileName, method.Name, null, new ReturnValue { Value = pv, Type = "ParameterValue" }), Applications.Core.LogLevel.Debug);
                    return pv;
                }
            }
            else
            {
                // An id with no properties is still cached, under the id as given, but it is not
                // decoded, so the method returns null.
                UpdateCachedValue(id, payload);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            // Reached when the id has no properties or the reply did not start with 0x62; pv is
            // null in both cases.
            return pv;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateCachedValue(string id, byte[] rawBytes)
        {
            // Removing before Add overwrites any earlier value, so the latest reply always wins,
            // whereas Add alone would throw on a duplicate key. A null id makes the dictionary
            // throw ArgumentNullException.
            if (idToRawBytes.ContainsKey(id))
            {
                idToRawBytes.Remove(id);
            }
            idToRawBytes.Add(id, rawBytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            ParameterProperties ppValue = GetProperties(id);
            // 0x2E is the UDS WriteDataByIdentifier service byte. ppValue is dereferenced with no
            // null check, so an id without properties throws NullReferenceException, which Write
            // catches.
            List<byte> request = new List<byte> { 0x2E };
           
            // When OverrideDID is set it replaces the identifier that is sent. Otherwise the id
            // itself is sent as the identifier, unlike Read, which prefers the parameter's DID.
            if (ppValue.OverrideDID != null)
            {
                request.AddRange(StringToByteArray(ppValue.OverrideDID));
            }
            else
            {
                request.AddRange(StringToByteArray(id));
            }
            // Appends the encoded value after the identifier. The list is passed by ref, so the
            // bytes land in this same request.
            ConvertParameterValueToBytes(value, ppValue, ref request, true);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, new ReturnValue { Value = request.ToArray(), Type = "Byte[]" }), Applications.Core.LogLevel.Debug);
            return request.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);
            try
            {
                List<string> ids = new List<string>();
                foreach (string id in values.Keys)
                {
                    // Requests go out one at a time in the dictionary's key order, each with a
                    // 2000 ms timeout. A failed id does not stop the others, but an exception ends
                    // the loop.
                    byte[] request = BuildSingleWriteRequest(id, values[id]);
                    byte[] rawResponse = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                    // An id counts as failed when the parsed reply is not null.
                    if (ParseSingleWriteResponse(rawResponse, id) != null)
                    {
                        ids.Add(id);
                    }
                }
                // This runs after every write has been attempted, including writes that failed,
                // and before the list of failed ids is returned.
                Execute("WriteDataValue");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Was able to issue write request", _fileName, method.Name, null, new ReturnValue { Value = ids.ToArray(), Type = "String[]" }), Applications.Core.LogLevel.Debug);
                return ids;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _fileName, method.Name, null, null, ex), Applications.Core.LogLevel.Error);
            }
            // This line is reached only through an exception. In that case every requested key is
            // returned as failed, whether or not it was written.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = values.Keys.ToList(), Type = "String[]" }), Applications.Core.LogLevel.Debug);
            return values.Keys.ToList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);

            // A 0x59 reply is read as a three-byte header followed by four-byte records. The first
            // three bytes of each record give SPN and FMI, the first two give Code, and the fourth
            // gives Status.
            const int OFFSET = 3;
            const int DTC_SIZE = 4;
            const int SPN_SIZE = 2;
            const int FMI_SIZE = 1;

            List<DTCValue> dtcs = new List<DTCValue>();

            // 0x59 is the positive reply to ReadDTCInformation (0x19); the index OFFSET - OFFSET
            // is simply 0.
            if (payload != null && payload.Length > 0
                && payload[OFFSET - OFFSET] == 0x59)
            {
                // Only whole records are read, and leftover bytes that don't fill a record are
                // ignored. For an 11-byte payload, records start at 3 and 7, and the loop stops at
                // 11 because 11 + 4 > 11.
                for (int currentOffset = OFFSET; currentOffset + DTC_SIZE <= payload.Length; currentOffset += DTC_SIZE)
                {
                    byte[] spnBytes = ExtractBytes(payload, currentOffset, SPN_SIZE);
                    // The index currentOffset + 2 + 1 is the record's fourth byte, so Status comes
                    // from that byte and not from the third byte, which holds FMI.
                    byte[] fmiBytes = ExtractBytes(payload, currentOffset + SPN_SIZE + FMI_SIZE, FMI_SIZE);

                    UInt32 temp = payload[currentOffset];
                    temp <<= 8;
                    temp += payload[currentOffset + 1];
                    temp <<= 8;
                    temp += payload[currentOffset + 2];

                    // FMI is the low five bits of the record's third byte. For bytes 0x12 0x34
                    // 0x56, temp is 0x123456 and FMI is 0x16.
                    UInt32 FMI = temp & 0x1F;

                    // SPN moves the top three bits of the third byte up to bits 16–18, keeps the
                    // second byte in bits 8–15 and moves the first byte to bits 0–7. For 0x12 0x34
                    // 0x56 that gives 0x20000 + 0x3400 + 0x12 = 0x23412.
                    UInt32 SPN = 0;
                    SPN += (temp & 0xE0) << 11;
                    SPN += temp & 0xFF00;
                    SPN += (temp & 0x00FF0000) >> 16;

                    DTCValue dtc = new DTCValue
                    {
                        Code = (long)ConvertTo<UInt64>(spnBytes),
                        Status = (int)ConvertTo<UInt64>(fmiBytes),
                        SPN = SPN,
                        FMI = (byte)FMI
                    };
                    dtcs.Add(dtc);
                }
            }
            else if (payload != null && payload.Length > 0
                && payload[OFFSET - OFFSET] == 0x7F)
            {
                // A negative reply yields null rather than a list. Any other first byte, or a null
                // or empty payload, falls through and yields the empty list, so callers can tell a
                // rejection from no DTCs.
                dtcs = null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = dtcs, Type = "List<DTCValue>" }), Applications.Core.LogLevel.Debug);
            return dtcs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> WriteStatusValueParameter(Dictionary<string, byte[]> values)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, null, null), Applications.Core.LogLevel.Debug);

            List<string> failedDids = new List<string>();
            // An exception ends the loop. Keys already found failed stay in the list, but the key
            // that threw and any keys after it are not added.
            try
            {
                foreach (var kvp in values)
                {
                    // Unlike Write, the key is sent as the identifier and the caller's bytes are
                    // appended as the data unchanged, with no properties lookup or value
                    // conversion.
                    List<byte> request = new List<byte> { 0x2E };
                    request.AddRange(StringToByteArray(kvp.Key));
                    request.AddRange(kvp.Value);
                    byte[] rawResponse = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request.ToArray(), 2000);
                    // 0x6E is the positive reply to WriteDataByIdentifier (0x2E). A null or empty
                    // reply (no answer) lists the entry as failed.
                    if (rawResponse == null || rawResponse.Length == 0 || rawResponse[0] != 0x6E)
                    {
                        failedDids.Add(kvp.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _fileName, method.Name, null, null, ex), Applications.Core.LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _fileName, method.Name, null, new ReturnValue { Value = failedDids, Type = "String[]" }), Applications.Core.LogLevel.Error);
            return failedDids;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildReadFFRequest(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            // Only the low 16 bits of Code are sent, followed by 0xFF as the third DTC byte, then
            // the counter. For Code 0x1234 with the default counter the request is 19 04 12 34 FF
            // FF.
            List<byte> request = new List<byte> { 0x19, 0x04, (byte)((dTCValue.Code >> 8) & 0xFF), (byte)(dTCValue.Code & 0xFF), 0xFF, occurenceCounter };
            return request.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "dTCValue", Value = dTCValue });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, arguments, null), Applications.Core.LogLevel.Debug);

            // If building, sending or parsing throws, this record, created with no values set, is
            // what the method returns.
            DTCExtendedDataRecord res = new DTCExtendedDataRecord();
            try
            {
                var request = BuildDTCExtendedDataRecordRequest(dTCValue);
                // The request waits up to 2000 ms, and only the count parsed from the reply is
                // kept in the result.
                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);

                var dtcCount = ParseReadDTCCountResponse(response);
                res = new DTCExtendedDataRecord { DTCCount = dtcCount };
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _fileName, method.Name, null, null, ex), Applications.Core.LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = res, Type = "List<DTCValue>" }), Applications.Core.LogLevel.Debug);
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildDTCExtendedDataRecordRequest(DTCValue dTCValue)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "dTCValue", Value = dTCValue });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, arguments, null), Applications.Core.LogLevel.Debug);

            // The layout is 19 06, the low two bytes of Code, 0xFF, and then a fixed 0x01; Code
            // 0x1234 gives 19 06 12 34 FF 01. The DTC bytes match BuildReadFFRequest, which takes
            // its last byte as a parameter instead.
            List<byte> request = new List<byte> { 0x19, 0x06 };
            request.Add((byte)((dTCValue.Code >> 8) & 0xFF));
            request.Add((byte)((dTCValue.Code & 0xFF)));
            request.Add(0xFF);
            request.Add(0x01);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = request.ToArray(), Type = "Byte[]" }), Applications.Core.LogLevel.Debug);
            return request.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override long ParseReadDTCCountResponse(byte[] response)
        {
            var method = System.Reflection.MethodBase.GetCurrentMethod();
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "response", Value = response });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Entering", _fileName, method.Name, arguments, null), Applications.Core.LogLevel.Debug);

            // The offset sums to 3 + 1 + 2 + 1 = 7, so the count is the single byte at index 7 of
            // the reply and ranges from 0 to 255.
            int numberOfDTCsOffset = 3 + 1 + 2 + 1;
            byte[] dtcCountBytes = ExtractBytes(response, numberOfDTCsOffset, 1, false, true);
            long dtcCount = (long)ConvertTo<UInt64>(dtcCountBytes);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, "Exiting", _fileName, method.Name, null, new ReturnValue { Value = dtcCount, Type = "long" }), Applications.Core.LogLevel.Debug);
            return dtcCount;
        }
    }
}
