/*
 * Exchanges parameter values over raw CAN on top of the base RawCANCommService. Metadata gives
 * each parameter a CAN ID, a bit range with scale and offset, and optional mux bytes that decide
 * which frames on that ID it belongs to. Read(List) registers ids per CAN ID in the inherited
 * filter, seeds a value cache and requests each CAN ID once. OnMessageReceived then decodes
 * incoming frames into that cache and re-evaluates the expression-based non-standard parameters
 * that depend on the updated ids. Write and SendPeriodicMessage rebuild a whole 8-byte frame from
 * the cached values of the registered parameters that share the CAN ID and mux, so ids must be
 * read before they are written. Write sends the frame once, while SendPeriodicMessage stores it in
 * a map that a 100 ms timer resends.
 */
using FendeDex.Models;
using Applications.Core;
using BaseServices.ExpressionEvaluator;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using CommServices.Services;
using CommServices.Services.RawCAN;
using Common.Exceptions;
using MetadataServices.Models;
using CommServices.Helper.ExpressionEvaluator;
using Common.Models;
using CommServices.Services.VCIs;
using System.Text;
using FendeDex.Services.PCANBasicProvider;
using Peak.Can.Basic;

namespace FendeDex.Services.Comms
{
    public class GalrotecCommService : RawCANCommService, IGalrotecCommService
    {
        /// <summary>
        /// Frames resent on every timer tick, keyed by CAN ID followed by each mux index and value;
        /// a later SendPeriodicMessage for the same key replaces the stored frame.
        /// </summary>
        private readonly Dictionary<string, byte[]> periodicTransmitMsgs;
        private readonly System.Timers.Timer periodicTimer;
        /// <summary>
        /// Named evaluators that a read expression can select instead of a formula; a name that
        /// isn't registered here makes GetParameterValue return null.
        /// </summary>
        private readonly Dictionary<string, ICustomEvaluator> customEvaluators;

        /// <summary>
        /// Reverse dependency map from an input parameter id to the non-standard ids whose
        /// expressions read it, so a frame that updates the input can re-evaluate them.
        /// </summary>
        protected readonly Dictionary<string, HashSet<string>> _impactedNonStdParamters;
        /// <summary>
        /// Latest value per parameter id. Standard entries are created at 0.0 on first read and
        /// then updated in place by incoming frames; Write and SendPeriodicMessage index it
        /// directly, so the id must have been read first or the indexer throws.
        /// </summary>
        protected Dictionary<string, ParameterValue> _parameterCache;

        public GalrotecCommService(string workingDir,
                            List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            periodicTransmitMsgs = new Dictionary<string, byte[]>();

            _impactedNonStdParamters = new Dictionary<string, HashSet<string>>();

            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            _parameterCache = new Dictionary<string, ParameterValue>();

            customEvaluators = new Dictionary<string, ICustomEvaluator>()
            {
                {"Version", new VersionEvaluator()},
            };

            // A thread-pool timer: the connection service builds this service on a worker thread,
            // whose dispatcher never pumps, so a dispatcher timer there would never fire.
            periodicTimer = new System.Timers.Timer();
            periodicTimer.Elapsed += Dispatcher_Tick;
            // A 100 ms period; the timer starts at once but sends nothing until
            // SendPeriodicMessage puts a frame in the map.
            periodicTimer.Interval = TimeSpan.FromSeconds(0.1).TotalMilliseconds;
            periodicTimer.Start();

            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// WriteComm
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);

            foreach (KeyValuePair<string, ParameterValue> kvp in values)
            {
                GalrotecParameterProperties galrotecParamProp = GetProperties(kvp.Key) as GalrotecParameterProperties;

                if (galrotecParamProp != null)
                {
                    // Parameters without Galrotec properties are skipped silently. The returned
                    // list is always empty.
                    _parameterCache[kvp.Key].Value = kvp.Value.Value;
                    // Sends one frame rebuilt from the cache for this CAN ID and mux, so the new
                    // value goes out together with the current cached values of its sibling
                    // parameters.
                    WriteCANMessage(galrotecParamProp.CANId, galrotecParamProp.Mux);
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = new List<string>() });
            return new List<string>();
        }

        /// <summary>
        /// Collects the registered ids on this CAN ID whose mux matches, packs their cached values
        /// into a 64-character bit string, reorders it into bytes, stamps the mux bytes and sends
        /// it with the RTR type value. Nothing is sent when the CAN ID has no filter entry or no id
        /// matches. An id enters the filter only through Read(List), so the written parameter must
        /// have been read that way to be part of the frame.
        /// </summary>
        protected void WriteCANMessage(UInt64 identifier,
                                       List<MuxInfo> writeParamMuxData)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            List<string> impactedIds;
            if (!_canMsgFilter.TryGetValue(identifier.ToString(), out impactedIds))
            {
                return;
            }

            List<string> filteredIds = FilterIds(impactedIds, writeParamMuxData);

            if (filteredIds.Count == 0)
            {
                return;
            }

            string binPayload = GetBinPayload(filteredIds);

            string finalPayload = GetFinalPayload(binPayload);

            byte[] finalByteArrayPayload = GetByteArrayPayload(finalPayload, writeParamMuxData);

            ReadWriteParameter((int)identifier, (byte)EnumCAN_Type.PCAN_MESSAGE_RTR, finalByteArrayPayload);
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Keeps ids whose mux list has the same length as the written parameter's and agrees
        /// position by position in both index and value. A null writeParamMuxData keeps nothing;
        /// two empty lists match, since All is true on an empty sequence. Ids without Galrotec
        /// properties or with a null Mux are dropped.
        /// </summary>
        private List<string> FilterIds(List<string> ids,
                                       List<MuxInfo> writeParamMuxData)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            List<string> idList = new List<string>();
            foreach (string id in ids)
            {
                if (writeParamMuxData != null)
                {
                    GalrotecParameterProperties prop = GetProperties(id) as GalrotecParameterProperties;

                    if (prop != null && prop.Mux != null && writeParamMuxData.Count == prop.Mux.Count &&
                        writeParamMuxData.Select((m, i) => Equals(m.Index, prop.Mux[i].Index) && Equals(m.Value, prop.Mux[i].Value)).All(same => same))
                    {
                        idList.Add(prop.Id);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = idList });
            return idList;
        }

        /// <summary>
        /// Starts from 64 '0' characters, one per bit of an 8-byte frame, and lets the base
        /// WriteBitsToPayloadString place each cached value; ids missing from the cache leave their
        /// bits at zero.
        /// </summary>
        private string GetBinPayload(List<string> filteredIds)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            string payload = "".PadRight(64, '0');
            foreach (string id in filteredIds)
            {
                ParameterValue paramValue = null;

                if (_parameterCache.TryGetValue(id, out paramValue))
                {
                    WriteBitsToPayloadString(ref payload, paramValue);
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = payload });
            return payload;
        }

        /// <summary>
        /// On a little-endian machine each 8-character group is reversed in place. Together with
        /// the full reversal in GetByteArrayPayload this turns characters 8k to 8k+7 into frame
        /// byte k, with character 8k as its most significant bit: "00000001" in the first group
        /// ends up as byte 0 = 1.
        /// </summary>
        private string GetFinalPayload(string binPayload)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            if (BitConverter.IsLittleEndian == true)
            {
                string finalPayload = string.Empty;
                for (int i = 0; i < 64; i += 8)
                    finalPayload += ReverseString(binPayload.Substring(i, 8));

                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = finalPayload });
                return finalPayload;
            }
            else
            {
                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = binPayload });
                return binPayload;
            }
        }

        private byte[] GetByteArrayPayload(string finalPayload,
                                           List<MuxInfo> writeParamMuxData)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            // Reverses the whole string and parses it as a base-2 Int64; a leading '1' gives a
            // negative number but the same 64 bits, which BitConverter.GetBytes lays out low byte
            // first on a little-endian machine.
            byte[] payload = BitConverter.GetBytes(Convert.ToInt64(ReverseString(finalPayload), 2));

            // The mux bytes overwrite whatever bits were packed at their byte indices.
            byte[] finalByteArrayPayload = SetMuxData(payload, writeParamMuxData);
            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = finalByteArrayPayload });
            return finalByteArrayPayload;
        }

        /// <summary>
        /// Sends a fixed-layout frame to CAN ID 240: byte 0 is 2, byte 1 the mux value, bytes 2 to
        /// 5 the value times 1000 as a 32-bit integer, bytes 6 and 7 zero. The id must resolve to
        /// Galrotec properties with a non-null Mux, since neither is checked, and the cache isn't
        /// touched.
        /// </summary>
        public void WriteParameter(string id, object values)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            // Scales to thousandths: 2.5 becomes 2500, or 0x09C4, laid out as C4 09 00 00 on a
            // little-endian machine; Convert.ToInt32 rounds to the nearest integer.
            double milliplier = 1000;

            GalrotecParameterProperties paramProp = GetProperties(id) as GalrotecParameterProperties;

            byte muxValue = 0;
            // With several mux entries only the last one's value survives the loop; with none the
            // byte stays 0.
            foreach (MuxInfo muxInfo in paramProp.Mux)
            {
                // The hex round trip returns the same byte for values 0 to 255; a larger value
                // gives three or more hex digits and Convert.ToByte throws.
                muxValue = Convert.ToByte(Convert.ToInt32(muxInfo.Value).ToString("X2"), 16); //Convert mux value to Byte format 
            }
            byte[] bytePayloadPart = BitConverter.GetBytes(Convert.ToInt32(Convert.ToDouble(values) * milliplier));

            byte[] payload = new byte[] { 2, muxValue, bytePayloadPart[0], bytePayloadPart[1], bytePayloadPart[2], bytePayloadPart[3], 0, 0 };
            ReadWriteParameter(240, (byte)EnumCAN_Type.PCAN_MESSAGE_RTR, payload);
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Builds the same kind of frame as WriteCANMessage but stores it for the periodic timer
        /// instead of sending it once. Any exception, such as a sibling id missing from the cache,
        /// is logged and swallowed, leaving the stored frame for that key as it was.
        /// </summary>
        public void SendPeriodicMessage(string id, double value)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            try
            {
                GalrotecParameterProperties paramProp = GetProperties(id) as GalrotecParameterProperties;

                if (paramProp != null)
                {
                    // The id must already be in the cache; the indexer throws otherwise and the
                    // catch below ends the call.
                    _parameterCache[id].Value = value;
                    List<string> canIDList;
                    if (_canMsgFilter.TryGetValue(paramProp.CANId.ToString(), out canIDList))
                    {
                        List<string> impactedIds = new List<string>();
                        foreach (string canId in canIDList)
                        {
                            GalrotecParameterProperties prop = GetProperties(canId) as GalrotecParameterProperties;
                            if (prop != null)
                            {
                                // When the sent parameter has no mux, every Galrotec sibling on
                                // the CAN ID is taken without comparing mux lists; otherwise the
                                // sibling's Mux must be non-null.
                                if (paramProp.Mux.Count > 0)
                                {
                                    bool isValid = true;
                                    // Lists of different length never match; otherwise each
                                    // position must agree in both index and value, the same rule
                                    // FilterIds applies.
                                    if (paramProp.Mux.Count != prop.Mux.Count)
                                        isValid = false;

                                    for (int i = 0; isValid && i < prop.Mux.Count; i++)
                                    {
                                        if (!Equals(prop.Mux[i].Index, paramProp.Mux[i].Index)
                                            || !Equals(prop.Mux[i].Value, paramProp.Mux[i].Value))
                                        {
                                            isValid = false;
                                        }
                                    }

                                    if (isValid)
                                        impactedIds.Add(prop.Id);
                                }
                                else
                                {
                                    impactedIds.Add(prop.Id);
                                }
                            }
                        }

                        if (impactedIds.Count > 0)
                        {
                            // Same packing and byte reordering as GetBinPayload, GetFinalPayload
                            // and GetByteArrayPayload on the write path.
                            string payload = "".PadRight(64, '0');
                            foreach (string impactedId in impactedIds)
                            {
                                ParameterValue paramValue = _parameterCache[impactedId];
                                if (paramValue != null)
                                {
                                    base.WriteBitsToPayloadString(ref payload, paramValue);
                                }
                            }

                            string successivePayload = "";

                            if (BitConverter.IsLittleEndian == true)
                            {
                                for (int i = 0; i < 64; i += 8)
                                    successivePayload += ReverseString(payload.Substring(i, 8));
                            }
                            else
                            {
                                successivePayload = payload;
                            }

                            byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(ReverseString(successivePayload), 2));

                            // Unlike SetMuxData on the write path, this also fills extra bytes for
                            // some byte-0 mux values.
                            UpdateMuxDataInPayload(paramProp.Mux, ref bytes);

                            string peocurrentTimerKey = string.Empty;

                            foreach (MuxInfo muxInfo in paramProp.Mux)
                            {
                                if (!string.IsNullOrEmpty(peocurrentTimerKey))
                                    peocurrentTimerKey += "_";

                                peocurrentTimerKey += muxInfo.Index + "_" + muxInfo.Value;
                            }

                            // CAN ID 512 with mux index 0 and value 225 gives "512_0_225"; with no
                            // mux the key is "512_", which Dispatcher_Tick still splits back to
                            // 512.
                            string finalKey = string.Format("{0}_{1}", paramProp.CANId, peocurrentTimerKey);
                            // Entries are only added or replaced, never removed, so once a key
                            // exists it is resent on every tick.
                            if (!periodicTransmitMsgs.ContainsKey(finalKey))
                            {
                                periodicTransmitMsgs.Add(finalKey, bytes);
                            }
                            else
                            {
                                periodicTransmitMsgs[finalKey] = bytes;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err, exception: ex);
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Registers each id under its CAN ID in the inherited _canMsgFilter, which
        /// OnMessageReceived and both write paths look up, collects the cached values, then sends
        /// one request frame per distinct CAN ID. Ids without Galrotec properties are skipped. If
        /// the loop throws, the error is logged, the values gathered so far are returned and no
        /// request frames go out.
        /// </summary>
        public override List<ParameterValue> Read(List<string> ids)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            List<ParameterValue> parameters = new List<ParameterValue>();
            try
            {
                Dictionary<string, List<string>> uniqueCANIDList = new Dictionary<string, List<string>>();
                foreach (string id in ids)
                {
                    var prop = GetProperties(id) as GalrotecParameterProperties;

                    if (prop != null)
                    {
                        if (!_canMsgFilter.ContainsKey(prop.CANId.ToString()))
                        {
                            _canMsgFilter.Add(prop.CANId.ToString(), new List<string>() { id });
                        }
                        else
                        {
                            List<string> impactedIds;
                            if (_canMsgFilter.TryGetValue(prop.CANId.ToString(), out impactedIds))
                            {
                                // Duplicates are kept out so a frame updates each parameter once
                                // and a write packs it once.
                                if (!impactedIds.Contains(id))
                                {
                                    _canMsgFilter[prop.CANId.ToString()].Add(id);
                                }
                            }
                        }

                        AddToUniqueCANIDList(prop, ref uniqueCANIDList, id);

                        // Read(id) creates the cache entry that a later Write or
                        // SendPeriodicMessage relies on.
                        parameters.Add(Read(id));
                    }
                }

                var uniqueCANIDs = uniqueCANIDList.Keys.ToList();

                Initialize(uniqueCANIDs);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err, exception: ex);
                MsgLogger.Instance.Log(ex, LogLevel.Err);
            }

            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = parameters });
            return parameters;
        }

        /// <summary>
        /// Groups ids by CAN ID text; only the keys are used afterwards, as the list of CAN IDs to
        /// request.
        /// </summary>
        private void AddToUniqueCANIDList(GalrotecParameterProperties properties,
                                          ref Dictionary<string, List<string>> uniqueCANIDList,
                                          string id)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            string canId = properties.CANId.ToString();
            if (!uniqueCANIDList.ContainsKey(canId))
            {
                uniqueCANIDList.Add(canId, new List<string>());
            }

            uniqueCANIDList[canId].Add(id);
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// A null or empty id throws with ErrorCode 1. Ids with the non-standard prefix are
        /// computed from expressions; all others come from the frame-fed cache.
        /// </summary>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            if (string.IsNullOrEmpty(id))
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err);
                throw new DiagnosticException() { ErrorCode = 1 };
            }

            if (id.StartsWith(Constants.NONSTD_ID_PREFIX))
            {
                ParameterValue val = ReadNonStdParameter(id);
                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = val });
                return val;
            }
            else
            {
                ParameterValue val = ReadStdParameter(id);
                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = val });
                return val;
            }
        }

        /// <summary>
        /// Returns the cached object itself, so later frames that update it in place are visible to
        /// the caller. An id without Galrotec properties throws with ErrorCode 1.
        /// </summary>
        public ParameterValue ReadStdParameter(string id)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            GalrotecParameterProperties properties = GetProperties(id) as GalrotecParameterProperties;

            if (properties != null)
            {
                if (!_parameterCache.ContainsKey(id))
                {
                    // A first read seeds 0.0, which stays until a matching frame for its CAN ID
                    // arrives.
                    _parameterCache.Add(id, new ParameterValue(id, properties.DataType, 0.0));
                }
                ParameterValue val = _parameterCache[id];
                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = val });
                return val;
            }
            else
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err);
                throw new DiagnosticException() { ErrorCode = 1, ErrorDesc = "Json definition not found for Parameter: " + id + " ! Can't read!" };
            }
        }

        /// <summary>
        /// Re-evaluates the expression on every call and replaces the cache entry with a new
        /// object, so values returned earlier aren't updated. Dependencies are registered only on
        /// the first read of an id. Any failure, including the missing-definition error thrown
        /// below, comes out as a DiagnosticException with ErrorCode 0 and the stack trace as its
        /// description.
        /// </summary>
        public ParameterValue ReadNonStdParameter(string id)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            try
            {
                GalrotecParameterProperties properties = GetProperties(id) as GalrotecParameterProperties;

                if (properties != null)
                {
                    // May be null when no evaluator or expression applies; that null is cached and
                    // returned as well.
                    ParameterValue val = GetParameterValue(properties);

                    if (_parameterCache.ContainsKey(id))
                    {
                        _parameterCache[id] = val;
                    }
                    else
                    {
                        UpdateImpactedNonStdParameterList(properties);
                        _parameterCache.Add(id, val);
                    }
                    var param = _parameterCache[id];
                    MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = param });
                    return param;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(LogLevel.Err);
                    throw new DiagnosticException() { ErrorCode = 1, ErrorDesc = "Json definition not found for Parameter: " + id + " ! Can't read!" };
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err, exception: ex);
                throw new DiagnosticException() { ErrorCode = 0, ErrorDesc = ex.StackTrace };
            }
        }

        /// <summary>
        /// Decodes an incoming frame into each registered parameter on its CAN ID whose mux bytes
        /// match, then re-evaluates the non-standard parameters that depend on each id. A null
        /// filter is logged and the frame ignored.
        /// </summary>
        protected override void OnMessageReceived(object sender,
                                                  MessageReceivedEventArgs args)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            CANMessageEx message = args.Message;

            if (_canMsgFilter == null)
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err);
                return;
            }
            else
            {
                List<string> impactedIds;
                if (_canMsgFilter.TryGetValue(message.Id.ToString(), out impactedIds))
                {
                    // Iterates a copy so ids added to the filter list during the loop don't
                    // invalidate the enumeration.
                    foreach (string impactedId in new List<string>(impactedIds))
                    {
                        BuildAndUpdateCANParameter(impactedId, message.Data);
                        RefreshImpactedNonStdParameters(impactedId);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Asks the metadata service for the Galrotec-typed properties of the id.
        /// </summary>
        protected override ParameterProperties ReadProperties(string paramId)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            ParameterProperties parameterProperties = this.MetadataService.SystemMetadata.GetParameterProperties<GalrotecParameterProperties>(paramId);

            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = parameterProperties });
            return parameterProperties;
        }

        /// <summary>
        /// Writes each mux value into the payload byte at its index, so each index must lie within
        /// the 8-byte frame. The hex round trip yields the same byte for values 0 to 255.
        /// </summary>
        private byte[] SetMuxData(byte[] payload,
                                  List<MuxInfo> writeParamMuxData)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            foreach (MuxInfo muxInfo in writeParamMuxData)
            {
                int muxIndex = Convert.ToInt32(muxInfo.Index);
                int muxValueInt = Convert.ToInt32(muxInfo.Value);

                string muxValueHex = muxValueInt.ToString("X2");

                byte muxValue = Convert.ToByte(muxValueHex, 16);

                if (muxValue != payload[muxIndex])
                {
                    payload[muxIndex] = muxValue;
                }
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = payload });
            return payload;
        }

        /// <summary>
        /// Places each mux value at its byte index. When byte 0 changes to 225, 226 or 227, fixed
        /// bytes are also set to 0xFF and byte 7 to 0xCC, overwriting any bits packed there; 226,
        /// for example, sets bytes 1, 3, 5 and 6. The fill runs only when the byte actually
        /// changed, so if packed bits already put that value at byte 0 the other bytes stay as
        /// packed.
        /// </summary>
        private void UpdateMuxDataInPayload(List<MuxInfo> muxData, ref byte[] payload)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            foreach (MuxInfo muxInfo in muxData)
            {
                int muxIndex = Convert.ToInt32(muxInfo.Index);
                int muxValueInt = Convert.ToInt32(muxInfo.Value);

                byte muxValue = Convert.ToByte(muxValueInt.ToString("X2"), 16);

                if (muxValue != payload[muxIndex])
                {
                    payload[muxIndex] = muxValue;

                    if (muxIndex == 0 && muxValue == 225)
                    {
                        payload[1] = 0xFF;
                        payload[7] = 0xCC;
                    }
                    else if (muxIndex == 0 && muxValue == 226)
                    {
                        payload[1] = 0xFF;
                        payload[3] = 0xFF;
                        payload[5] = 0xFF;
                        payload[6] = 0xFF;
                        payload[7] = 0xCC;
                    }
                    else if (muxIndex == 0 && muxValue == 227)
                    {
                        payload[1] = 0xFF;
                        payload[2] = 0xFF;
                        payload[3] = 0xFF;
                        payload[4] = 0xFF;
                        payload[7] = 0xCC;
                    }
                }
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Sends one standard-type frame with the base EmptyPayload to each CAN ID, parsed back
        /// from the decimal text that ToString produced in Read.
        /// </summary>
        private void Initialize(List<string> canIds)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            foreach (string canId in canIds)
            {
                ReadWriteParameter(int.Parse(canId), (byte)EnumCAN_Type.PCAN_MESSAGE_STANDARD, EmptyPayload);
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        private void Dispatcher_Tick(object sender, EventArgs e)
        {
            // Frames are re-sent unchanged with message type 0 every tick until replaced. The tick
            // runs on a pool thread, so it walks a copy of the keys that the writes may change.
            foreach (string key in periodicTransmitMsgs.Keys.ToList())
            {
                // The first piece of the key is the CAN ID, so "768_0_226" is sent to 768.
                string id = key;
                if (key.Contains("_"))
                {
                    id = key.Split('_')[0];
                }

                ReadWriteParameter(int.Parse(id), 0, periodicTransmitMsgs[key]);
            }
        }

        /// <summary>
        /// Uses a registered custom evaluator when ReadExp names one, otherwise evaluates the
        /// formula. Returns null when the named evaluator isn't registered or ReadExp has neither.
        /// </summary>
        private ParameterValue GetParameterValue(GalrotecParameterProperties properties)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);

            if (properties.ReadExp != null && !string.IsNullOrEmpty(properties.ReadExp.CustomEvaluator))
            {
                if (customEvaluators.ContainsKey(properties.ReadExp.CustomEvaluator))
                {
                    return customEvaluators[properties.ReadExp.CustomEvaluator].Evaluate(properties, this);
                }
                else
                {
                    // Not Handled...
                    return null;
                }
            }
            else if (properties.ReadExp != null && !string.IsNullOrEmpty(properties.ReadExp.Exp))
            {
                Context ctx = new Context();
                foreach (KeyValuePair<string, string> expParameter in properties.ReadExp.ExpParameters)
                {
                    string paramName = expParameter.Key;
                    string paramId = expParameter.Value;
                    // Each input comes through Read, so standard inputs are taken from the cache
                    // and non-standard ones are evaluated in turn. The cast unboxes, so the
                    // input's Value must hold a double; it is then narrowed to float for the
                    // context.
                    double paramVal = (double)Read(paramId).Value;
                    ctx.AddParameter(paramName, new BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions.RuleParameterValue() { SingleValue = (float)paramVal });
                }

                double rawValue = EvaluateExpression(ctx, properties);

                ParameterValue nonStdParamValue = BuildNonStdParameterValue(properties, rawValue);

                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = nonStdParamValue });
                return nonStdParamValue;
            }
            MsgLogger.Instance.WriteLine(LogLevel.Err);
            return null;
        }

        /// <summary>
        /// Wraps the result in a fresh ParameterValue carrying the definition's id and data type.
        /// </summary>
        private ParameterValue BuildNonStdParameterValue(GalrotecParameterProperties properties,
                                                         double rawValue)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            if (properties != null)
            {
                ParameterValue val = new ParameterValue();
                val.Value = rawValue;
                val.Id = properties.Id;
                val.Type = properties.DataType;
                MsgLogger.Instance.WriteLine(LogLevel.Fine);
                return val;
            }
            else
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err);
                return null;
            }
        }

        /// <summary>
        /// Updates only ids already in the cache and only when the frame's mux bytes match the
        /// parameter's; other frames on the same CAN ID are ignored for it.
        /// </summary>
        private void BuildAndUpdateCANParameter(string id,
                                                 byte[] payload)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            GalrotecParameterProperties properties = GetProperties(id) as GalrotecParameterProperties;

            if (properties != null && ValidateMuxCondition(properties, payload))
            {
                if (_parameterCache.ContainsKey(id))
                {
                    // The cached object is changed in place and the same object stored back, so
                    // earlier readers see the new value; a null result on failure leaves the entry
                    // as it was.
                    ParameterValue parameterValue = BuildCANParameterValue(_parameterCache[id], properties, payload);

                    if (parameterValue != null)
                    {
                        if (_parameterCache.ContainsKey(parameterValue.Id))
                            _parameterCache[parameterValue.Id] = parameterValue;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Physical value is ScalarMultiplier times the raw bits plus Offset: raw 250 with
        /// multiplier 0.1 and offset -40 gives -15. The raw bits come from the base
        /// ExtractBitsAsInt32 using the definition's start bit, length and byte order. Errors are
        /// logged and return null.
        /// </summary>
        private ParameterValue BuildCANParameterValue(ParameterValue parameterValue,
                                                       GalrotecParameterProperties properties,
                                                       byte[] payload)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            try
            {
                if (parameterValue != null)
                {
                    int temp = ExtractBitsAsInt32(payload, properties.StartBit, properties.BitLength, properties.ByteOrder);

                    double tempFnlValue = properties.ScalarMultiplier * temp;
                    tempFnlValue += properties.Offset;

                    parameterValue.Value = tempFnlValue;
                }
                MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = parameterValue });
                return parameterValue;
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(LogLevel.Err, exception: exception);
                return null;
            }

        }

        /// <summary>
        /// Records, for each input id in the expression, that this non-standard id depends on it;
        /// the HashSet keeps repeated registrations single. Custom-evaluator parameters register
        /// nothing here, so incoming frames never refresh them.
        /// </summary>
        private void UpdateImpactedNonStdParameterList(GalrotecParameterProperties properties)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            if (properties.ReadExp != null && !string.IsNullOrEmpty(properties.ReadExp.Exp))
            {
                foreach (var param in properties.ReadExp.ExpParameters)
                {
                    if (!_impactedNonStdParamters.ContainsKey(param.Value))
                    {
                        _impactedNonStdParamters.Add(param.Value, new HashSet<string>());
                    }

                    _impactedNonStdParamters[param.Value].Add(properties.Id);
                }
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Re-reads every non-standard parameter registered against the updated id; an exception
        /// from one of them propagates out and ends the loop over the frame's remaining ids.
        /// </summary>
        private void RefreshImpactedNonStdParameters(string parameterID)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            if (_impactedNonStdParamters.ContainsKey(parameterID))
            {
                foreach (var id in _impactedNonStdParamters[parameterID])
                {
                    ReadNonStdParameter(id);
                }
            }
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
        }

        /// <summary>
        /// Exp is a run of '{condition, value}' pieces, and a piece may also be a bare expression.
        /// Each piece whose condition evaluates to 1 sets the result to its value, so the last
        /// matching piece wins; a bare piece sets the result to its own evaluation; with no match
        /// the result is 0.0. For "{x &gt; 10, 1.5}{x &lt;= 10, 0}" with x = 12 the result is 1.5.
        /// </summary>
        private double EvaluateExpression(Context ctx,
                                         GalrotecParameterProperties properties)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            double decidedValue = 0.0;
            ExpressionBuilder builder = new ExpressionBuilder();
            List<string> splitExp = properties.ReadExp.Exp.Split('}').ToList();
            // Removes the first empty piece, which the closing '}' at the end of the text leaves
            // behind.
            splitExp.Remove("");

            foreach (string exp in splitExp)
            {
                if (exp.Contains(","))
                {
                    string expVaue = exp.StartsWith("{") ? exp.Substring(1, exp.IndexOf(',') - 1) : exp.Substring(0, exp.IndexOf(',') - 1);

                    if (builder.Parse(expVaue).Evaluate(ctx) == 1)
                    {
                        // The value starts two characters after the comma, skipping the comma and
                        // one space; invariant culture keeps '.' as the decimal separator.
                        decidedValue = float.Parse(exp.Substring(exp.IndexOf(',') + 2), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    }
                }
                else
                {
                    string expVaue = exp.StartsWith("{") ? exp.Substring(1, exp.Length - 1) : exp.Substring(0, exp.Length);
                    decidedValue = builder.Parse(expVaue).Evaluate(ctx);
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = decidedValue });
            return decidedValue;
        }

        /// <summary>
        /// Every mux entry must equal the payload byte at its index; a null or empty mux list
        /// accepts any frame. Here the value goes through Convert.ToByte directly, without the hex
        /// round trip used when sending.
        /// </summary>
        private bool ValidateMuxCondition(GalrotecParameterProperties properties,
                                          byte[] payload)
        {
            MsgLogger.Instance.WriteLine(LogLevel.Fine);
            if (properties.Mux != null && properties.Mux.Count > 0)
            {
                foreach (MuxInfo muxInfo in properties.Mux)
                {
                    if (Convert.ToByte(muxInfo.Value) != payload[Convert.ToInt32(muxInfo.Index)])
                    {
                        return false;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.Fine, new ReturnValue() { Value = true });
            return true;
        }
    }
}
