/*
 * Talks to controllers over raw CAN by keeping a cache of parameter values: reads register each id
 * against its CAN identifier, send request frames, and let incoming frames decode into the cached
 * entries. Ids with the NonStd_ prefix are computed instead by a named custom evaluator and are
 * remembered as dependents of their source ids. Writes update the cache, then rebuild and send the
 * whole 8-byte frame from every cached value that shares that identifier. For one network and
 * system type, opening a connection starts a background thread that resends a heartbeat each
 * second. Closing clears the session flag, waits for the thread, sends a final heartbeat and stops
 * the thread.
 */
using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using TorveTro.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommServices.Helper.ExpressionEvaluator;
using System.Text;

namespace TorveTro.Services.Comms
{
    /// <summary>
    /// Builds on the base raw-CAN service. _parameterCache, _canMsgFilter, GetProperties and the
    /// send helpers used here come from the base. The filter decides which cached parameters each
    /// received or written frame identifier touches.
    /// </summary>
    public class NorledorCommService : RawCANCommService
    {
        /// <summary>
        /// Defines if the heartbeat needs to run withing the diagnostics session
        /// </summary>
        private bool _healthCheckMsgFlag = false;
        /// <summary>
        /// Set by the heartbeat thread: true after each pass that sent a heartbeat, and false once
        /// the thread sees _healthCheckMsgFlag cleared. CloseConnection polls it to learn that
        /// sending has stopped.
        /// </summary>
        private bool _healthCheckThreadFlag = false;
        /// <summary>
        /// Properties of every parameter whose CAN id is 1CFF0E2F in hex. SendHeartbeat or
        /// WriteCANMessage loads them on first use and then reuses them; an empty list also counts
        /// as loaded.
        /// </summary>
        private List<MetadataServices.Models.ParameterProperties> hbMsgParamProperties = null;


        /// <summary>
        /// Fixed name passed to the log builder next to _className. _className comes from
        /// GetType(), so it names a subclass when one is used.
        /// </summary>
        private const string CLASS_NAME = "NorledorCommService";
        // Ids of parameters computed from others start with this; the rest come from CAN frames.
        private const string NonStdParameterNamePrefix = "NonStd_";
        // Bits that a written frame starts from before its fields are set: all clear.
        private const string ExpectedResponsePayloadForResetWrite = "";

        private readonly string _className;
        /// <summary>
        /// Evaluators for NonStd_ parameters, keyed by the CustomEvaluator name in a parameter's
        /// read expression. A name missing from this map yields a null value.
        /// </summary>
        private readonly Dictionary<string, ICustomEvaluator> _customEvaluators;
        /// <summary>
        /// Maps a source parameter id to the NonStd_ ids whose read expression uses it, so those
        /// can be recomputed when the source changes. PopulateImpactedNonStdParameters fills it.
        /// </summary>
        protected readonly Dictionary<string, HashSet<string>> _impactedNonStdParamters;
        /// <summary>
        /// Loop condition for the heartbeat thread. Every OpenConnection clears it; CloseConnection
        /// sets it, and so does the thread itself as it exits.
        /// </summary>
        private bool _healthCheckCANmsgThreadShouldStop = false;
        /// <summary>
        /// Creates the dependency map and the evaluator registry, and passes the working directory
        /// and the optional comms configurations to the base unchanged.
        /// </summary>
        public NorledorCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            _impactedNonStdParamters = new Dictionary<string, HashSet<string>>();
            _className = GetType().Name;
            // Only the CVERelatedEval name is registered. Any other CustomEvaluator named in
            // metadata makes ReadCustomEvalNonStdParameter return null.
            _customEvaluators = new Dictionary<string, ICustomEvaluator>()
            {
                {"CVERelatedEval", new VersionEvaluator() }
            };
        }

        /// <summary>
        /// Returns the cached value for each id that has Norledor properties, registers those ids
        /// in _canMsgFilter, then sends request frames. Ids without such properties are skipped.
        /// Any exception is logged and the values gathered so far are returned.
        /// </summary>
        public override List<Common.Models.ParameterValue> Read(List<string> ids)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument{ Name = "ParameterIds", Value = ids, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion
            List<ParameterValue> paramValues = new List<ParameterValue>();
            try
            {
                // Request lists. Ids containing Read are grouped by CAN id. For ids containing
                // Broadcast, only the first id per PGN is kept, so each PGN is requested once.
                Dictionary<string, List<string>> CanIDToParamIDs = new Dictionary<string, List<string>>();
                Dictionary<string, string> PGNToParamIDs = new Dictionary<string, string>();
                foreach (string id in ids)
                {
                    var props = GetProperties(id) as NorledorParameterProperties;
                    if(props != null)
                    {
                        // Read(id) runs before the id is added to _canMsgFilter, so a standard
                        // id's cache entry exists before OnMessageReceived can look it up. For
                        // standard ids the returned objects are the cache entries themselves, so
                        // frames received later update them in place.
                        paramValues.Add(Read(id, true));

                        // Broadcast is tested first, so an id containing both words is requested
                        // by PGN only.
                        if (id.Contains("Broadcast"))
                        {
                            if (!PGNToParamIDs.ContainsKey(props.PGN.ToString()))
                            {
                                PGNToParamIDs.Add(props.PGN.ToString(), id);
                            }
                        }
                        else if (id.Contains("Read"))
                        {
                            if (!CanIDToParamIDs.ContainsKey(props.CANId.ToString()))
                            {
                                CanIDToParamIDs.Add(props.CANId.ToString(), new List<string>() { id });
                            }
                            else
                            {
                                CanIDToParamIDs[props.CANId.ToString()].Add(id);
                            }

                        }
                        // Filter keys are the CAN id as decimal text, matching
                        // canMessage.Id.ToString() in OnMessageReceived and identifier.ToString()
                        // in WriteCANMessage. Each parameter id is listed once per key.
                        if (!_canMsgFilter.ContainsKey(props.CANId.ToString()))
                        {
                            _canMsgFilter.Add(props.CANId.ToString(), new List<string>() { id });
                        }
                        else
                        {
                            List<string> parameterIds;
                            if (_canMsgFilter.TryGetValue(props.CANId.ToString(), out parameterIds)
                                && !parameterIds.Contains(id))
                            {
                                _canMsgFilter[props.CANId.ToString()].Add(id);
                            }
                        }

                    }

                }
                
                // One request frame with an empty payload goes out for each grouped id. A CAN id
                // shared by several Read ids is therefore requested once for each of them.
                foreach (List<string> item in CanIDToParamIDs.Values)
                {
                    foreach(string id  in item)
                    {
                        ReadWriteParameter((int)GetProperties(id).CANId, 0, EmptyPayload);
                    }
                }

                foreach (string paramID in PGNToParamIDs.Values.ToList())
                {
                   
                    // Only Norledor properties carry PGN and SRC, so an id whose properties are of
                    // another type sends no PGN request.
                    var properties = GetProperties(paramID) as NorledorParameterProperties;
                    if (properties != null)
                    {
                        // Sending read PGN from our CAN source address
                        ReadParameter(properties.PGN, properties.SRC, 0xF1);
                    }

                }
            }
            catch(Exception e)
            {
                #region Logging
                msgPrefix = LogUtil.GetExceptionPrefix();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, msgPrefix, _className, CLASS_NAME, null, null, e), LogLevel.SEVERE);
                #endregion
            }

            #region Logging
            msgPrefix = LogUtil.GetReturnPrefix(false);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "List<ParameterValue>", Value = paramValues }, null), LogLevel.FINE);
            #endregion

            return paramValues;
        }
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument { Name = "parameterId", Value = id, Type = "string" } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }

            #endregion Logging
            if (String.IsNullOrEmpty(id))
            {
                //Eliminate processing of invalid requests
                throw new DiagnosticException { ErrorCode = 1 };
            }

            // NonStd_ ids are recomputed on every read; all other ids return the frame-fed cache
            // entry.
            if (id.StartsWith(NonStdParameterNamePrefix))
            {
                #region Logging
                msgPrefix = LogUtil.GetReturnPrefix(false);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "ParameterValue", Value = ReadNonStdParameter(id) }, null), LogLevel.FINE);
                #endregion Logging
                return ReadNonStdParameter(id);
            }
            else
            {
                #region Logging
                msgPrefix = LogUtil.GetReturnPrefix(false);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "ParameterValue", Value = ReadStdParameter(id) }, null), LogLevel.FINE);
                #endregion Logging
                return ReadStdParameter(id);
            }

        }
        /// <summary>
        /// Returns the cache entry for id. If none exists, it first seeds one with 0.0 of the
        /// parameter's data type, so callers get a placeholder until a matching frame is decoded
        /// into it. An id with no Norledor properties is not seeded, and if it also has no cache
        /// entry the indexer throws KeyNotFoundException.
        /// </summary>
        public ParameterValue ReadStdParameter(string id)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument { Name = "parameterId", Value = id, Type = "string" } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion Logging

            NorledorParameterProperties properties = GetProperties(id) as NorledorParameterProperties;
            if (properties != null )
            {
                if (!_parameterCache.ContainsKey(id))
                {

                    _parameterCache.Add(id, new ParameterValue(id, properties.DataType, 0.0));
                }
                
            }
            #region Logging
            msgPrefix = LogUtil.GetReturnPrefix(false);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "ParameterValue", Value = _parameterCache[id] }, null), LogLevel.FINE);
            #endregion Logging
            return _parameterCache[id];
        }

        /// <summary>
        /// Evaluates the parameter through its custom evaluator on every call and stores the result
        /// over any earlier value. Dependencies are registered only on the first evaluation, when
        /// the id has no cache entry yet. Every exception, including the one thrown for missing
        /// properties, leaves as a DiagnosticException with ErrorCode 0 and the stack trace as its
        /// description.
        /// </summary>
        public ParameterValue ReadNonStdParameter(string id)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument { Name = "parameterId", Value = id, Type = "string" } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion Logging

            try
            {
                NorledorParameterProperties properties = GetProperties(id) as NorledorParameterProperties;
                if (properties != null)
                {
                    // Calculate non standard parameters here.

                    //Handles the Custom Evaluator task && returns
                    var value = ReadCustomEvalNonStdParameter(properties);

                    
                    // A null result from ReadCustomEvalNonStdParameter is cached too, and
                    // OnMessageReceived skips null entries.
                    if (_parameterCache.ContainsKey(id))
                    {
                        _parameterCache[id] = value;
                    }

                    
                    else
                    {
                        // Registration runs only on this first read, before the value is cached,
                        // so later reads do not walk ExpParameters again.
                        PopulateImpactedNonStdParameters(properties);
                        _parameterCache.Add(id, value);
                    }

                    #region Logging
                    msgPrefix = LogUtil.GetReturnPrefix(false);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "ParameterValue", Value = _parameterCache[id] }, null), LogLevel.FINE);
                    #endregion Logging
                    return _parameterCache[id];
                }
                else
                {
                    #region Logging
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, LogUtil.GetErrorPrefix(), _className, CLASS_NAME, null, null, null), LogLevel.SEVERE);
                    #endregion Logging
                    throw new DiagnosticException { ErrorCode = 1, ErrorDesc = "Unable to retrieve EDIPropertyValue for " + id + "." };
                }
            }
            catch (Exception e)
            {
                #region Logging
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, LogUtil.GetExceptionPrefix(), _className, CLASS_NAME, null, null, e), LogLevel.SEVERE);
                #endregion Logging
                throw new DiagnosticException { ErrorCode = 0, ErrorDesc = e.StackTrace };
            }
        }

        /// <summary>
        /// Looks up the evaluator named by ReadExp.CustomEvaluator and lets it compute the value
        /// from the properties and this service. Returns null when there is no read expression, no
        /// name, or no evaluator by that name.
        /// </summary>
        private ParameterValue ReadCustomEvalNonStdParameter(NorledorParameterProperties properties)
        {
            if ((properties.ReadExp != null)
                && (!string.IsNullOrEmpty(properties.ReadExp.CustomEvaluator)))
            {
                if (_customEvaluators.ContainsKey(properties.ReadExp.CustomEvaluator))
                {
                    return _customEvaluators[properties.ReadExp.CustomEvaluator].Evaluate(properties, this);
                }
                else return null;
            }
            else return null;
        }

        /// <summary>
        /// Records properties.Id as a dependent of every source id in ReadExp.ExpParameters. Only
        /// the values of that collection are used as source ids. Nothing is recorded unless the
        /// read expression has a non-empty Exp, and the HashSet drops repeats.
        /// </summary>
        private void PopulateImpactedNonStdParameters(NorledorParameterProperties properties)
        {
            //this dictionary is for updating each Non-standard parameter
            if (properties.ReadExp != null) { 
            if ((properties.ReadExp != null) && (!string.IsNullOrEmpty(properties.ReadExp.Exp))) { 
                foreach (var paramId in properties.ReadExp.ExpParameters)
                {
                    if (!_impactedNonStdParamters.ContainsKey(paramId.Value))
                    {
                        _impactedNonStdParamters.Add(paramId.Value, new HashSet<string>());
                    }
                    _impactedNonStdParamters[paramId.Value].Add(properties.Id);
                }
            }
            }
        }

        /// <summary>
        /// Re-evaluates, through ReadNonStdParameter, each NonStd_ parameter registered against
        /// paramId; an id with no dependents does nothing. A failing evaluation throws out of the
        /// loop, leaving the later dependents unevaluated.
        /// </summary>
        private void UpdateImpactedNonStdParameters(string paramId)
        {
            if (_impactedNonStdParamters.ContainsKey(paramId))
            {
                foreach (var nonStdparamId in _impactedNonStdParamters[paramId])
                {
                    ReadNonStdParameter(nonStdparamId);
                }
            }
        }

        /// <summary>
        /// Decodes a received frame into every cached parameter registered for its identifier. The
        /// id list is copied first, so the loop works on a snapshot of the filter list. The cache
        /// indexer expects each listed id to have an entry, which Read(List) provides by reading
        /// before registering; null entries are skipped.
        /// </summary>
        protected override void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            CANMessageEx canMessage = args.Message;

            List<string> paramNames;
            if (_canMsgFilter.TryGetValue(canMessage.Id.ToString(), out paramNames))
            {
                var observers = new List<string>(paramNames);
                if (paramNames.Count > 0)
                {
                    observers.ForEach(item =>
                    {
                        var cacheValue = _parameterCache[item];
                        if (cacheValue != null)
                        {
                            UpdatePropertyCache(cacheValue, canMessage.Data);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Decodes the payload into cacheValue using the properties of its id.
        /// BuildCANParameterValue changes cacheValue in place and returns it, so the cache usually
        /// already holds the new value. The assignment stores it back only while the id is still
        /// cached, and a null result skips the store.
        /// </summary>
        private void UpdatePropertyCache(ParameterValue cacheValue, byte[] payload)
        {
            var properties = GetProperties(cacheValue.Id);
            if (properties != null)
            {
                var isUpdated = BuildCANParameterValue(cacheValue, properties, payload);
                if(isUpdated != null)
                {
                    if (_parameterCache.ContainsKey(isUpdated.Id))
                    {
                        _parameterCache[isUpdated.Id] = isUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Extracts the raw field with ExtractBitsAsInt32 from StartBit, BitLength and ByteOrder,
        /// then scales it as raw times ScalarMultiplier plus Offset. For example, raw 200 with
        /// multiplier 0.5 and offset -40 gives 60. The result is written into the passed
        /// parameterValue, which is also returned. Any exception is logged and null is returned.
        /// </summary>
        public ParameterValue BuildCANParameterValue(ParameterValue parameterValue, ParameterProperties properties, byte[] payload)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = "parameterValue", Value = parameterValue, Type = "ParameterValue" });
                args.Add(new Argument { Name = "properties", Value = properties, Type = "ParameterProperties" });
                args.Add(new Argument { Name = "payload", Value = payload, Type = "byte" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion Logging

            try
            {
                int val = ExtractBitsAsInt32(payload, properties.StartBit, properties.BitLength, properties.ByteOrder);

                double convertedValue = properties.ScalarMultiplier * val;
                convertedValue += properties.Offset;
                

                parameterValue.Value = convertedValue;

                
                #region Logging
                msgPrefix = LogUtil.GetReturnPrefix(false); 
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "ParameterValue", Value = parameterValue }, null), LogLevel.FINE);
                #endregion Logging
                return parameterValue;
            }
            catch (Exception e)
            {
                #region Logging
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.SEVERE, LogUtil.GetErrorPrefix(), _className, CLASS_NAME, null, null, e), LogLevel.SEVERE);
                #endregion Logging                
            }
            return null;
        }

        /// <summary>
        /// Checks whether a payload belongs to a multiplexed parameter's variant. canID is looked
        /// up as a parameter id, and its Mux.Index names the selector parameter, whose cached value
        /// is compared as Int64 with Mux.Value. Missing properties for either parameter give false.
        /// </summary>
        private bool IsDataApplicable(string canID, byte[] payload)
        {

            NorledorParameterProperties properties = GetProperties(canID) as NorledorParameterProperties;
            if (properties != null)
            {
                var muxIndex = (string)properties.Mux.Index;
                Int64 muxValue = Convert.ToInt64(properties.Mux.Value);
                NorledorParameterProperties muxProperties = GetProperties(muxIndex) as NorledorParameterProperties;

                if (muxProperties != null)
                {
                    
                    // Reading the selector seeds its cache entry and registers it for incoming
                    // frames, so the lookup below finds it.
                    if(!_parameterCache.ContainsKey(muxIndex))
                        {
                        Read(new List<string>() { muxIndex });
                        }
                    var mux = _parameterCache[muxIndex];
                    if (mux != null)
                    {
                       return (Convert.ToInt64(_parameterCache[muxIndex].Value)== muxValue);
                    }
                    else
                    {
                        UpdatePropertyCache(_parameterCache[muxIndex], payload);
                        var muxModified= _parameterCache[muxIndex];
                        if(muxModified != null)
                        {
                            return _parameterCache[muxIndex].Value.ToString() == MetadataService.TranslationMetadata.Get(muxProperties.Enumerations.FirstOrDefault(e => e.Key == muxValue).Mnemonic);
                        }
                        
            
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Supplies properties typed as NorledorParameterProperties, which the as-casts in this
        /// class expect. GetPropertiesfromCanID loads every parameter through it.
        /// </summary>
        protected override MetadataServices.Models.ParameterProperties ReadProperties(string paramId)
        {
            return MetadataService.SystemMetadata.GetParameterProperties<NorledorParameterProperties>(paramId);
        }

        /// <summary>
        /// Rebuilds the whole frame for identifier from the current cached values of every
        /// parameter registered to it, so writing one parameter also re-sends its neighbours. An
        /// identifier with no registered parameters sends nothing. Each value is placed with its
        /// own start bit and length, and later fields overwrite earlier ones where they overlap.
        /// </summary>
        protected override void WriteCANMessage(int identifier)
        {
            List<string> paramNames;
            if (_canMsgFilter.TryGetValue(identifier.ToString(), out paramNames))
            {
                var values = new List<string>(paramNames);
                if (values.Count > 0)
                {
                    // Working frame as text of '0' and '1' characters, most significant bit first,
                    // padded with '0' to 64 characters, one per bit of the 8-byte payload.
                    string payloadInString = ExpectedResponsePayloadForResetWrite.PadRight(64, '0');

                    //payload is 8 bytes or 64 bits
                    foreach (string val in values)
                    {
                        ParameterValue parameter;
                        parameter = _parameterCache[val];

                        if (parameter != null)
                        {
                            WriteBitsToPayloadString(ref payloadInString, parameter);
                            
                        }
                    }

                    // For the heartbeat frame, the five enable fields from the 1CFF0E2F property
                    // list are set to _healthCheckMsgFlag as 1 or 0, whatever the cache holds. A
                    // write through this path therefore carries the same enable bits as the
                    // heartbeat thread sends.
                    if (identifier == 0x1CFF69EF)
                    { 
                    if (hbMsgParamProperties == null)
                        hbMsgParamProperties = GetPropertiesfromCanID("1CFF0E2F");

                        if(hbMsgParamProperties!=null)
                        {
                            foreach (ParameterProperties p in hbMsgParamProperties)
                            {
                                if (p.Id == "DumpBrakeProgEngEnable_r" ||
                                    p.Id == "DumpBrakeProgTransmissionEnable_r" ||
                                    p.Id == "ElectricParkingBrakeProgEngEnable_r" ||
                                    p.Id == "ElectricParkingBrakeProgTransmissionEnable_r" ||
                                    p.Id == "ParkingBrake_r")
                                {
                                    WriteBitsToPayloadString(ref payloadInString, new ParameterValue() { Value = _healthCheckMsgFlag ? 1 : 0 ,  Id = p.Id});
                                }

                            }
                            
                        }
                    }
                    // Convert.ToInt64 with base 2 reads the first character as bit 63.
                    // BitConverter.GetBytes then lays the value out in the machine's byte order,
                    // lowest byte first on little-endian hosts.
                    byte[] payload = BitConverter.GetBytes(Convert.ToInt64(payloadInString, 2));
                    ReadWriteParameter(identifier, 0x1, payload);
                }
            }
        }

        /// <summary>
        /// Builds the heartbeat from every parameter whose CAN id is 1CFF0E2F and sends it on
        /// identifier 0x1CFF69EF. The five enable fields get 1 when useDiagnosticsSession is true
        /// and 0 otherwise. Other fields take their cached value, or 0 when uncached.
        /// </summary>
        public void SendHeartbeat(bool useDiagnosticsSession)
        {

            if (hbMsgParamProperties == null)
                hbMsgParamProperties = GetPropertiesfromCanID("1CFF0E2F");
            if (hbMsgParamProperties != null)
            {
                string payloadInString = ExpectedResponsePayloadForResetWrite.PadRight(64, '0');

                foreach (ParameterProperties p in hbMsgParamProperties)
                {
                    if (p.Id == "DumpBrakeProgEngEnable_r" ||
                        p.Id == "DumpBrakeProgTransmissionEnable_r" ||
                        p.Id == "ElectricParkingBrakeProgEngEnable_r" ||
                        p.Id == "ElectricParkingBrakeProgTransmissionEnable_r" ||
                        p.Id == "ParkingBrake_r")
                    {
                        WriteBitsToPayloadString(ref payloadInString, new ParameterValue() { Value = useDiagnosticsSession ? 1 : 0, Id = p.Id });
                    }
                    else if (_parameterCache.ContainsKey(p.Id))
                    {
                        // Cached values are used as they stand, including the 0.0 placeholder that
                        // ReadStdParameter seeds.
                        WriteBitsToPayloadString(ref payloadInString, _parameterCache[p.Id]);
                    }
                    else
                    {
                        WriteBitsToPayloadString(ref payloadInString, new ParameterValue() { Value = 0, Id = p.Id });
                    }
                }

                byte[] payload = BitConverter.GetBytes(Convert.ToInt64(payloadInString, 2));
                // Sent through Write rather than WriteCANMessage, so the frame holds only the
                // 1CFF0E2F parameters and none of those registered under 0x1CFF69EF in
                // _canMsgFilter.
                Write(0x1CFF69EF, 0x1, payload);
            }
        }
               
        /// <summary>
        /// Scans every parameter id in the system metadata and returns the properties of those
        /// whose CAN id matches, so the cost grows with the metadata; callers keep the result in
        /// hbMsgParamProperties. The argument must be uppercase hex without leading zeros, as
        /// ToString("X") produces: 0x0CF00400 must be passed as CF00400.
        /// </summary>
        protected List<MetadataServices.Models.ParameterProperties> GetPropertiesfromCanID(string CanID)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument { Name = "CanID", Value = CanID, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion Logging
            
            var propertyIds = new List<MetadataServices.Models.ParameterProperties>();
            foreach (string param in MetadataService.SystemMetadata.GetAllParameterIds())
            {
                var itemProperties = ReadProperties(param);

                // IDs are compared as hexadecimal text, the form the callers pass (e.g. "1CFF0E2F").
                if (itemProperties.CANId.ToString("X") == CanID)
                    propertyIds.Add(itemProperties);

            }
            #region Logging
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, LogUtil.GetReturnPrefix(false), _className, CLASS_NAME, null, new ReturnValue() { Type = "List<string>", Value = propertyIds }, null), LogLevel.FINE);
            #endregion Logging

            return propertyIds;
        }
       
        /// <summary>
        /// Clears the stop flag before the base opens, so a heartbeat thread started below keeps
        /// looping. Only on base success with the CCN network and system type MX_5TRANS does it
        /// send one heartbeat at once with the session bits set. It then starts a background thread
        /// that repeats the heartbeat every 1000 ms and does not keep the process alive.
        /// </summary>
        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument { Name = "Controller", Value = _controller, Type = "Controller" },
                                                new Argument { Name = "startTesterPresent", Value = startTesterPresent, Type = "bool" },
                                                new Argument { Name = "CancellationToken", Value = cancellationToken, Type = "CancellationToken" }};
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion Logging
            _healthCheckCANmsgThreadShouldStop = false;
            var ret = await base.OpenConnection(controller, startTesterPresent, cancellationToken);

            if (ret != null && ret.IsSuccess)
            {
                // _controller must be an ECU here, since the cast throws otherwise. The same test
                // in CloseConnection decides whether the heartbeat is stopped.
                if (((ECU)_controller).CANNetwork == "CCN" && _controller.SystemType == "MX_5TRANS")
                {
                    _healthCheckMsgFlag = true;
                    SendHeartbeat(_healthCheckMsgFlag);

                    // Start new thread
                    Thread healthCheckThread = new Thread(HealthCheckThreadMethod);
                    healthCheckThread.IsBackground = true;
                    healthCheckThread.Start();
                }
            }

            #region Logging
            msgPrefix = LogUtil.GetReturnPrefix(false);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "ICommsResult", Value = ret}, null), LogLevel.FINE);
            #endregion Logging
            return ret;
        }
        /// <summary>
        /// For the same CCN and MX_5TRANS controller, stops the heartbeat before the base closes
        /// the connection. Other controllers go straight to the base.
        /// </summary>
        public override void CloseConnection()
        {
            if (((ECU)_controller).CANNetwork == "CCN" && _controller.SystemType == "MX_5TRANS")
            {
                // Kill the thread
                Stopwatch stopwatch = new Stopwatch();
                _healthCheckMsgFlag = false;
                stopwatch.Start();
                // With the session flag cleared, the thread stops sending and clears its own flag
                // on its next pass; this waits for that, for at most 5000 ms.
                while (_healthCheckThreadFlag && (stopwatch.ElapsedMilliseconds < 5000))
                { 
                    Thread.Sleep(10);
                }
                stopwatch.Stop();
                // Sends one heartbeat with the enable bits cleared before the thread is told to
                // stop; the thread no longer sends, so this is the last heartbeat.
                SendHeartbeat(false);
                _healthCheckCANmsgThreadShouldStop = true;
                // The thread sleeps 1000 ms between passes, so it may still be asleep after this
                // 500 ms wait. On waking it sees the stop flag at the top of its loop and exits
                // without sending.
                Thread.Sleep(500);
            }
            base.CloseConnection();
        }
        /// <summary>
        /// Stores each new value in the existing cache entry, then rebuilds and sends the frame for
        /// that parameter's CAN id. Ids without properties are skipped and left out of the returned
        /// list. The entry must already exist, as Read creates it, or the indexer throws. Each
        /// entry sends its own frame, so two values on one CAN id send it twice, the first carrying
        /// only the first change.
        /// </summary>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            #region Logging
            string msgPrefix = LogUtil.GetMethodPrefix(Common.MsgLogger.EXECUTE);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                var args = new List<Argument> { new Argument { Name = "values", Value = values, Type = "Dictionary<string, ParameterValue>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, args, null, null), LogLevel.FINE);
            }
            #endregion Logging

            var paramNames = new List<string>();
            foreach (var property in values)
            {
                var properties = GetProperties(property.Key);
                if (properties != null)
                {
                    // Just update the Property Cache. Then parse all the property caches to generate the
                    // payload and send it.
                    _parameterCache[property.Key].Value = property.Value.Value;
                    WriteCANMessage((int)properties.CANId);
                    paramNames.Add(property.Key);
                }
            }

            #region Logging
            msgPrefix = LogUtil.GetReturnPrefix(false);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, msgPrefix, _className, CLASS_NAME, null, new ReturnValue() { Type = "List<string>", Value = paramNames }, null), LogLevel.FINE);
            #endregion Logging

            return paramNames;
        }

        /// <summary>
        /// Turns a physical value into its raw field and splices it into the 64-character bit
        /// string. Raw is (value - Offset) / ScalarMultiplier, rounded to an Int32 by Convert,
        /// written in binary and left-padded with '0' to BitLength. StartBit counts from bit 0 at
        /// the string's right end. Example: value 25, offset 5 and multiplier 0.5 give raw 40,
        /// 101000, padded to 00101000; with StartBit 8 it fills indexes 48 to 55. The raw value
        /// must be non-negative and fit in BitLength bits to keep that width.
        /// </summary>
        protected override void WriteBitsToPayloadString(ref string payload, ParameterValue parameterValue)
        {
            ParameterProperties properties = GetProperties(parameterValue.Id);
            if (properties != null)
            {
                string bitExpression = Convert.ToString((Convert.ToInt32((Convert.ToDouble(parameterValue.Value) - properties.Offset) / properties.ScalarMultiplier)), 2);
                bitExpression = bitExpression.PadLeft((int)properties.BitLength, '0');
                int startBit = 63 - properties.StartBit - properties.BitLength + 1;
                string modRow = payload.Substring(0, startBit) + bitExpression;
                payload = modRow + payload.Substring(modRow.Length);
            }
        }

        /// <summary>
        /// Each pass sends a heartbeat while _healthCheckMsgFlag is set, or clears
        /// _healthCheckThreadFlag when it is not, then sleeps 1000 ms. The stop flag is checked
        /// only before each pass, and the loop leaves it set on exit.
        /// </summary>
        private void HealthCheckThreadMethod()
        {
            while (!_healthCheckCANmsgThreadShouldStop)
            {
                if (_healthCheckMsgFlag)
                {
                    // Send and activate heartbeat CAN message
                    SendHeartbeat(_healthCheckMsgFlag);
                    _healthCheckThreadFlag = true;
                }
                else
                {
                    // This is the pass CloseConnection waits for. After it, the thread sends no
                    // heartbeat unless the session flag is set again.
                    _healthCheckThreadFlag = false;
                }
                Thread.Sleep(1000);

            }
            _healthCheckCANmsgThreadShouldStop = true;
        }
    }
}
