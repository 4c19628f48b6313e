/*
 * Reads UDS parameters from every unit on a functional channel and keeps the last raw reply per
 * identifier so that later reads can reuse it. ReadBroadcast builds a ReadDataByIdentifier request
 * (service 0x22) through BuildSingleReadRequest, sends it once to all units and decodes each
 * unit's reply with ParseSingleReadResponse. Those two methods share payloadCache. Parsing stores
 * each reply, and a later build that finds the DID cached emits only the service byte, which
 * ReadBroadcast takes as the signal to decode the cached reply.
 */
using EltaNia.Services.Comms;
using Applications.Core;
using CommServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NexusServices.Services.Comms
{
    public class NexusCommService : AcceleraUDSCommsService
    {
        private string _className;

        /// <summary>
        /// Holds the last raw reply keyed by DID, or by the whole id when no properties match.
        /// Entries are replaced, never dropped for good.
        /// </summary>
        private readonly Dictionary<string, byte[]> payloadCache;
        private const long dtcCount = 0x1;

        public NexusCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            _className = "NexusCommService";
            payloadCache = new Dictionary<string, byte[]>();
        }

        public override Dictionary<uint, ParameterValue> ReadBroadcast(string id, bool useCachedIfAvailable = true)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "id", Value = id, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, "", arguments, null, null), LogLevel.VERBOSE);
            }

            try
            {
                Dictionary<uint, ParameterValue> outputValues = new Dictionary<uint, ParameterValue>();
                byte[] data = BuildSingleReadRequest(id, useCachedIfAvailable);
                // A request without its identifier (the DID's reply is cached) cannot be answered,
                // so the cached reply is parsed in place of each unit's rejection.
                byte[] cached = data.Length == 1 ? payloadCache[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf("_"))] : null;

                // The result is keyed by responding unit, so outputValues gets one entry per unit
                // that answered.
                var result = _controller.VCIChannel.ExecuteFunctionalRawRequest(_connectionID, data, 3000);
                foreach (var response in result)
                {
                    // With a cached reply, every unit gets the value decoded from that same
                    // payload, and parsing writes it back into the cache.
                    ParameterValue value = ParseSingleReadResponse(cached ?? response.Value, id);
                    outputValues[response.Key] = value;
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, "", null, null, null), LogLevel.VERBOSE);

                return outputValues;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into an empty result, which
                // CheckParameterReadSuccess reads as false.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "", null, null, ex), LogLevel.ERROR);

                return new Dictionary<uint, ParameterValue>();
            }
        }

        /// <summary>
        /// Derives the DID from id. For "F190_VIN" it uses the matching properties' DID, or the
        /// prefix "F190" when no properties exist, and an id without an underscore is used whole
        /// and never checked against the cache. With useCachedIfAvailable and the DID cached, it
        /// returns the lone 0x22 byte.
        /// </summary>
        private byte[] BuildSingleReadRequest(string id, bool useCachedIfAvailable = true)
        {
            List<byte> data = new List<byte> { (byte)0x22 }; // Service
            if (id.Contains("_"))
            {
                ParameterProperties properties = GetProperties(id);
                if (properties != null)
                {
                    if (useCachedIfAvailable) // READ_SUPPORTED_DIDS doesn't work if we're doing raw caching so need to pass a flag to indicate if we want to get the cached response, or to use the cached payload
                    {
                        if (payloadCache.ContainsKey(properties.DID))
                        {
                            return data.ToArray();
                        }
                    }

                    data.AddRange(StringToByteArray(properties.DID)); // PID  
                }
                else
                {
                    if (useCachedIfAvailable) // READ_SUPPORTED_DIDS doesn't work if we're doing raw caching so need to pass a flag to indicate if we want to get the cached response, or to use the cached payload
                    {
                        if (payloadCache.ContainsKey(id.Substring(0, id.IndexOf("_"))))
                        {
                            return data.ToArray();
                        }
                    }

                    data.AddRange(StringToByteArray(id.Substring(0, id.IndexOf("_")))); // PID  
                }
            }
            else
            {
                data.AddRange(StringToByteArray(id)); // PID 
            }
            return data.ToArray();
        }

        /// <summary>
        /// A positive UDS reply to 0x22 starts with 0x62 followed by the two DID bytes, so decoding
        /// begins at index 3. Any other reply, or an id without properties, is cached under the raw
        /// id and yields null, a failed read for that unit.
        /// </summary>
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            ParameterProperties properties = GetProperties(id);
            byte[] tempPayload = GetCachedPayload(properties, id, payload);
            if (properties != null && tempPayload != null && tempPayload.Length > 0 && tempPayload[0] == (byte)0x62)
            {
                List<byte> output = tempPayload.ToList();
                int start = 3; // Start after read response & PID
                return BuildParameterValue(properties, ref start, output);
            }

            UpdatePaloadCacheWithoutProperties(id, payload);

            return null;
        }

        /// <summary>
        /// Stores payload under the DID (or the whole id when it has no underscore), replacing any
        /// earlier entry, and returns that same stored array.
        /// </summary>
        private byte[] GetCachedPayload(ParameterProperties properties, string id, byte[] payload)
        {
            string cachedId = id.Contains("_") ? properties.DID : id;

            if (payloadCache.ContainsKey(cachedId))
            {
                payloadCache[cachedId] = payload;
            }
            else
            {
                payloadCache.Add(cachedId, payload);
            }

            return payloadCache[cachedId];
        }

        /// <summary>
        /// Keyed by the full id, so for an underscored id this entry is separate from the DID entry
        /// that BuildSingleReadRequest checks.
        /// </summary>
        private void UpdatePaloadCacheWithoutProperties(string id, byte[] payload)
        {
            if (!payloadCache.ContainsKey(id))
            {
                payloadCache.Add(id, payload);
            }
            else
            {
                payloadCache.Remove(id);
                payloadCache.Add(id, payload);
            }
        }

        /// <summary>
        /// True when at least one unit produced a decoded value. An empty result gives false.
        /// </summary>
        public override bool CheckParameterReadSuccess(string id, bool useCachedIfAvailable = true)
        {
            Dictionary<uint, ParameterValue> result = ReadBroadcast(id, useCachedIfAvailable);
            if (result == null)
            {
                return false;
            }

            return result.Any(x => x.Value != null);
        }
    }
}
