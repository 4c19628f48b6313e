using System;
using System.Collections.Generic;
using System.Linq;
using BaseServices.Services;
using EltaNia.Services;
using CommServices.Services;
using CommServices.Helper;
using MetadataServices.Models;
using MetadataServices.Services;
using MetadataServices.Metadata;
using Common;
using Common.Models;
using System.Runtime.CompilerServices;

namespace ELFA3_V3_1Services.Services.Comms
{
    /// <summary>
    /// UDS data-identifier service for this controller. Raw read responses are cached per
    /// identifier so that a single field inside a larger record can be read or rewritten without
    /// losing the other bytes.
    /// </summary>
    public sealed class ELFA3_V3_1CommService : EltaNia.Services.Comms.AcceleraUDSCommsService
    {
        /// <summary>
        /// Keyed by identifier text without any "#" suffix; values are whole raw responses,
        /// including the leading response byte and the two identifier bytes.
        /// </summary>
        private readonly Dictionary<string, byte[]> _cachedResponses;
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3_V3_1CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            _cachedResponses = new Dictionary<string, byte[]>();
            _className = "ELFA3_V3_1CommService";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] CalculateKey(Common.SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            // The key sent back for security access is the seed itself, unchanged, at every access
            // level.
            return seed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GetPublicKey()
        {
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            string methodName = "Read";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "id", Value = id, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, arguments, null, null), Applications.Core.LogLevel.DEBUG);
            }

            try
            {
                byte[] request = BuildSingleReadRequest(id, useCachedIfAvailable);

                byte[] response = null;
                // A one-byte request means the builder found a cached response for this
                // identifier, so nothing is sent and the cached bytes are parsed instead.
                if (request.Length > 1)
                {
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                else
                {
                    // Only reached for "#" identifiers, so IndexOf finds the separator. A missing
                    // key throws and ends in the catch, which returns null.
                    response = _cachedResponses[id.Substring(0, id.IndexOf("#"))];
                }

                var value = ParseSingleReadResponse(response, id);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "ParameterValue", Value = value }, null), Applications.Core.LogLevel.DEBUG);

                return value;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, String.Empty, _className, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, String.Empty, _className, methodName, null, null, null), Applications.Core.LogLevel.ERROR);
            // Both a thrown exception and a failed parse end here with null.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] BuildSingleReadRequest(string id, bool useCachedIfAvailable = true)
        {
            string methodName = "BuildSingleReadRequest";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "id", Value = id, Type = "string" });
                arguments.Add(new Argument() { Name = "useCachedIfAvailable", Value = useCachedIfAvailable, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, arguments, null, null), Applications.Core.LogLevel.DEBUG);
            }

            // 0x22 is the UDS read-by-identifier service byte.
            List<byte> payload = new List<byte>()
            {
                0x22
            };

            // An identifier with "#" names a field within a data identifier, and the part before
            // "#" is that identifier. Without "#", the whole text is sent as the identifier.
            if (id.Contains("#"))
            {
                ParameterProperties did = GetProperties(id);
                if (did != null)
                {
                    if (useCachedIfAvailable && _cachedResponses.ContainsKey(did.DID))
                    {
                        // Returning the bare service byte is the signal to Read that the cached
                        // response should be used.
                        return payload.ToArray();
                    }
                    payload.AddRange(StringToByteArray(did.DID));
                }
                else
                {
                    if (useCachedIfAvailable && _cachedResponses.ContainsKey(id.Substring(0, id.IndexOf("#"))))
                    {
                        return payload.ToArray();
                    }
                    payload.AddRange(StringToByteArray(id.Substring(0, id.IndexOf("#"))));
                }
            }
            else
            {
                payload.AddRange(StringToByteArray(id));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "byte[]", Value = payload.ToArray() }, null), Applications.Core.LogLevel.DEBUG);

            return payload.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            // Methods returning null are logged at error level. Every non-null result is preceded
            // by a debug entry.
            string methodName = ".ParseSingleReadResponse()";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "id", Value = id, Type = "string" });
                arguments.Add(new Argument() { Name = "payload", Value = payload, Type = "byte[]" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, arguments, null, null), Applications.Core.LogLevel.DEBUG);
            }

            ParameterProperties did = GetProperties(id);

            if (did != null && (payload == null || payload.Length == 0 || payload[0] != 0x62))
            {
                // A negative or missing response is not kept, so later reads and field writes do
                // not start from it.
                _cachedResponses.Remove(id.Contains("#") ? did.DID : id);
            }
            else if (did != null)
            {
                // The cache key must match the one Read and BuildSingleReadRequest use, so "#"
                // identifiers store under did.DID rather than the full id. A fresh positive
                // response always replaces the old one.
                if (id.Contains("#"))
                {
                    if (!_cachedResponses.ContainsKey(did.DID))
                    {
                        _cachedResponses.Add(did.DID, payload);
                    }
                    else
                    {
                        _cachedResponses.Remove(did.DID);
                        _cachedResponses.Add(did.DID, payload);
                    }
                }
                else
                {
                    if (_cachedResponses.ContainsKey(id))
                    {
                        _cachedResponses.Remove(id);
                        _cachedResponses.Add(id, payload);
                    }
                    else
                        _cachedResponses.Add(id, payload);
                }

                // For ids without "#", this lookup relies on did.DID equalling id, since that is
                // the key just stored. Otherwise the indexer throws.
                List<byte> file = _cachedResponses[did.DID].ToList();
                // 0x62 is the positive response to 0x22. Field data starts at index 3, after the
                // response byte and the two identifier bytes.
                if (_cachedResponses[did.DID] != null && _cachedResponses[did.DID].Length > 0 && _cachedResponses[did.DID][0] == 0x62)
                {
                    int currentIndex = 3;
                    ParameterValue value = BuildParameterValue(did, ref currentIndex, file);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "ParameterValue", Value = value }, null), Applications.Core.LogLevel.DEBUG);

                    return value;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, String.Empty, _className, methodName, null, null, null), Applications.Core.LogLevel.ERROR);
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            string methodName = "BuildSingleWriteRequest()";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "id", Value = id, Type = "string" });
                arguments.Add(new Argument() { Name = "value", Value = value, Type = "ParameterValue" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, arguments, null, null), Applications.Core.LogLevel.DEBUG);
            }

            ParameterProperties did = GetProperties(id);

            List<byte> payload = new List<byte>()
            {
                0x2E
            };

            // A field write starts from a copy of the cached read response, so the other fields in
            // the record are sent back unchanged. This requires an earlier read of the same
            // identifier. The copy keeps the cache untouched if the write fails.
            if (id.Contains("#"))
            {
                payload.AddRange(StringToByteArray(did.DID));
                byte[] sourceArray = new byte[_cachedResponses[did.DID].Length];
                _cachedResponses[did.DID].CopyTo(sourceArray, 0);
                // Turning the 0x62 response byte into 0x2E makes the copied response a write
                // request. The identifier bytes at indexes 1 and 2 stay in place.
                sourceArray[0] = 0x2E;
                List<byte> paramter = new List<byte>();
                base.ConvertParameterValueToBytes(value, did, ref paramter, true);
                // Field bit positions count from the start of the data. The 24 skips the three
                // header bytes. For example, StartBit 8 lands at bit 32, which is byte 4.
                byte[] writeRequest = ByteArrayHelper.WriteBytes(sourceArray, did.StartBit + 24, did.BitLength, paramter.ToArray());

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "byte[]", Value = writeRequest }, null), Applications.Core.LogLevel.DEBUG);

                return writeRequest;
            }

            payload.AddRange(StringToByteArray(id));
            // Without "#", the request is 0x2E, then the identifier bytes, then the encoded value.
            ConvertParameterValueToBytes(value, did, ref payload, true);
            byte[] arrayPayload = payload.ToArray();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "byte[]", Value = arrayPayload }, null), Applications.Core.LogLevel.DEBUG);

            return payload.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            string methodName = "Write";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "values", Value = values, Type = "Dictionary<string, ParameterValue>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, arguments, null, null), Applications.Core.LogLevel.DEBUG);
            }

            try
            {
                List<string> writtenKeys = new List<string>();
                // A failed write is left out of the returned list, and the loop continues.
                foreach (string key in values.Keys)
                {
                    byte[] request = BuildSingleWriteRequest(key, values[key]);
                    byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);

                    ParameterValue pv = ParseSingleWriteResponse(response, key);

                    if (pv != null)
                    {
                        writtenKeys.Add(key);
                    }

                    // A forced re-read refreshes the cache after each write, so later field writes
                    // to the same identifier start from what the controller now holds.
                    Read(key, useCachedIfAvailable: false);
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "List<string>", Value = writtenKeys }, null), Applications.Core.LogLevel.DEBUG);

                return writtenKeys;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, String.Empty, _className, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, String.Empty, _className, methodName, null, new ReturnValue() { Type = "List<string>", Value = values.Keys.ToList() }, null), Applications.Core.LogLevel.DEBUG);

            // After an exception, every requested key is returned, including ones not yet written.
            return values.Keys.ToList();
        }
    }
}
