/*
 * Adapts the UDS data service for ELFA3 controllers by overriding routine execution, freeze-frame
 * reads, parameter reads and writes. Routine arguments are mapped onto the routine's input
 * definitions from the comm service before CommService.Execute runs. Reads can first read the
 * whole DIDs behind the requested ids through the base service and then read the ids themselves.
 * Writes open an extended session, convert values to base units, write through the UDS comm
 * service and refresh cached parameters that were written. Each override logs its entry when debug
 * logging is on, and most paths log their exit with the returned value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Models;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using ELFA3Services.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;

namespace ELFA3Services.Services
{
    /// <summary>
    /// ELFA3SystemService picks this data service for controllers whose SystemId is not "3.1".
    /// </summary>
    internal class ELFA3DataService : UDSDataService
    {
        /// <summary>
        /// Full name of the runtime declaring type, taken once in the constructor and passed as the
        /// class name in every log line this class writes.
        /// </summary>
        private string _className;

        public ELFA3DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
            _className = MethodBase.GetCurrentMethod().DeclaringType.ToString();
        }

        /// <summary>
        /// NoInlining keeps MethodBase.GetCurrentMethod() naming this method, because an inlined
        /// copy could report its caller instead. Every override here carries the attribute for the
        /// same reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>();
                argsList.Add(new Argument() { Name = "id", Value = id, Type = "String" });
                argsList.Add(new Argument() { Name = "args", Value = args, Type = "Dictionary<string, object>" });
                argsList.Add(new Argument() { Name = "SaveChangesNeeded", Value = SaveChangesNeeded, Type = "bool" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entering ", _className, methodName, argsList), LogLevel.DEBUG);
            }

            // Keyed by argument name, and each value carries the routine's argument Id and data
            // type. It stays empty when args is null, and the routine then runs with no
            // parameters.
            var parameterValues = new Dictionary<string, ParameterValue>();

            // Only the live comm service holds routine definitions; over the simulator the routine
            // runs with no arguments.
            var properties = (CommService as ELFA3CommService)?.GetRoutineProperties(id);

            if (properties != null)
            {
                if (args != null)
                {
                    foreach (var arg in args.Keys)
                    {
                        // Each key of args must match the Name of an input argument, and the
                        // ParameterValue takes that argument's Id rather than the name. For
                        // example, args {"Speed": 5} with an input named Speed whose Id is
                        // "R1.In0" gives key "Speed" holding Id "R1.In0" and Value 5.
                        var argsProps = properties.InputArgs.Find(e => e.Name == arg);
                        var pv = new ParameterValue()
                        {
                            Id = argsProps.Id,
                            Type = argsProps.Properties.DataType,
                            Value = args[arg]
                        };
                        parameterValues.Add(arg, pv);
                    }
                }
            }

            var resp = CommService.Execute(id, parameterValues);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = resp, Type = "RoutineResponse" }), LogLevel.DEBUG);

            return resp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<DTCFreezeFrameRecord> ReadFFData(DTCValue dTCValue)
        {

            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>();
                argsList.Add(new Argument() { Name = "dTCValue", Value = dTCValue, Type = "DTCValue" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entering ", _className, methodName, argsList), LogLevel.DEBUG);
            }

            // Freeze frames are read only through a comm service that implements IUDSCommService.
            // Any other comm service yields an empty list, never null.
            if (CommService is IUDSCommService UDSCommSvc)
            {
                var ffData = UDSCommSvc.ReadFreezeFrameData(dTCValue, 0xFF);
                var freezeFrameRecords = new List<DTCFreezeFrameRecord>();

                // A null result is returned as null with no exit log, so it stays distinct from an
                // empty list, which means no records.
                if (ffData == null)
                {
                    return null;
                }
                else if (ffData != null && ffData.Count > 0)
                {
                    foreach (var pair in ffData)
                    {
                        var ffValues = pair.Value;
                        var record = new DTCFreezeFrameRecord();

                        record.RecordId = pair.Key;
                        record.DataItems = new List<IParameter>();

                        foreach (var ffValue in ffValues)
                        {
                            // Each value becomes a standalone parameter built from its metadata
                            // properties. For example, record 1 holding two values becomes one
                            // DTCFreezeFrameRecord with RecordId 1 and two DataItems.
                            var ffProp = GetProperties(ffValue.Id);
                            var parameter = BuildDisposableParameter(ffProp, ffValue);
                            record.DataItems.Add(parameter);
                        }

                        freezeFrameRecords.Add(record);
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = freezeFrameRecords, Type = "List<DTCFreezeFrameRecord>" }), LogLevel.DEBUG);

                return freezeFrameRecords;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = new List<DTCFreezeFrameRecord>(), Type = "List<DTCFreezeFrameRecord>" }), LogLevel.DEBUG);

            return new List<DTCFreezeFrameRecord>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>();
                argsList.Add(new Argument() { Name = "ids", Value = ids, Type = "List<string>" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entering ", _className, methodName, argsList), LogLevel.DEBUG);
            }

            // Holds the distinct DIDs behind the requested ids, in first-seen order. For example,
            // A and B both in DID D1 plus C in D2 give [D1, D2]. Ids without properties add
            // nothing here but are still read below.
            var expandedReadDids = new List<string>();

            foreach (var id in ids)
            {
                var didProps = GetProperties(id);
                if (didProps != null && !expandedReadDids.Contains(didProps.DID))
                {
                    expandedReadDids.Add(didProps.DID);
                }
            }

            // The group returned by this DID read is dropped, so the call matters only for what
            // the base Read does with it. failedParameters is passed by ref to both reads, so both
            // can change it.
            base.Read(expandedReadDids, ref failedParameters, flags, updateCache, cancellationToken);

            var parameters = base.Read(ids, ref failedParameters, flags, updateCache, cancellationToken);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = parameters, Type = "IParameterGroup" }), LogLevel.DEBUG);

            return parameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {

            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>();
                argsList.Add(new Argument() { Name = "id", Value = id, Type = "String" });
                argsList.Add(new Argument() { Name = "Id", Value = id, Type = "String" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entering ", _className, methodName, argsList), LogLevel.DEBUG);
            }

            // Sequence result ids get their whole DID read first, but only while monitoring is not
            // active, and the result of that read is dropped.
            if (id.Contains("Sequence.Result."))
            {
                if (!flags.HasFlag(ReadWriteFlags.MonitoringActive))
                {
                    var diagProp = GetProperties(id);
                    if (diagProp != null)
                    {
                        base.Read(diagProp.DID, flags, true);
                    }                    
                }
            }

            // Both base reads pass true for updateCache whatever the caller supplied.
            var param = base.Read(id, flags, true);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = param, Type = "IParameter" }), LogLevel.DEBUG);

            return param;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {

            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>();
                argsList.Add(new Argument() { Name = "values", Value = values, Type = "Dictionary<string, object>" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Entering ", _className, methodName, argsList), LogLevel.DEBUG);
            }

            try
            {
                var converted = new Dictionary<string, ParameterValue>();

                // If SetSession returns false, nothing is converted or written, and every key
                // comes back as failed with no exit log.
                if (SetSession(Common.SessionType.Extended, 2000, 0, 1000))
                {
                    foreach (var key in values.Keys)
                    {
                        object value;
                        // Every key must have properties; a missing one throws, which the catch
                        // below turns into every key failed.
                        var props = GetProperties(key);

                        // A blank family is normalised to string.Empty. ConvertToBase turns the
                        // caller's value into the base unit for the parameter's mnemonic, and that
                        // converted value is what gets written and cached.
                        var family = String.IsNullOrWhiteSpace(props.UnitFamily) == false ? props.UnitFamily : string.Empty;
                        UoMService.ConvertToBase(values[key], props.UnitMnemonic, family, out value);
                        var pv = new ParameterValue()
                        {
                            Id = key,
                            Type = props.DataType,
                            Value = value
                        };
                        converted.Add(key, pv);
                    }

                    // This stays empty, meaning no key failed, when the comm service is not an
                    // IUDSCommService and nothing is written.
                    var resp = new List<string>();

                    if (base.CommService is IUDSCommService commService)
                    {
                        resp = commService.Write(converted);

                        // The returned list is read as the keys that failed. The cache takes
                        // the values of the keys written (a write where all succeeded included).
                        if (resp != null)
                        {
                            // For example, writing A and B with resp [B] updates only A's cached
                            // parameter, and only if A is already in the cache. A null resp leaves
                            // the cache untouched, and null is returned.
                            foreach (var key in converted.Keys)
                            {
                                if (!resp.Contains(key))
                                {
                                    IParameter parameter;
                                    if (ParametersCache.TryGetParameter(key, out parameter))
                                    {
                                        parameter.UpdateSelfFrom(base.BuildDisposableParameter(GetProperties(key), converted[key]));
                                    }
                                }
                            }
                        }
                    }

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = resp, Type = "List<string>" }), LogLevel.DEBUG);

                    return resp;
                }
                else
                {
                    // Returns the same shape as the exception path: every requested key, in
                    // dictionary key order.
                    var resp = new List<string>();
                    foreach (var id in values.Keys)
                    {
                        resp.Add(id);
                    }

                    return resp;
                }

            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Exiting ", _className, methodName, exception: e), LogLevel.ERROR);
            }

            // Only reached after an exception. Every key is reported back as failed.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Exiting ", _className, methodName, returnValue: new ReturnValue() { Value = new List<string>(), Type = "List<string>" }), LogLevel.ERROR);

            // A null values dictionary throws at values.Keys inside the try, so that case ends
            // here and yields an empty list rather than null.
            return values?.Keys.ToList() ?? new List<string>();
        }
    }
}
