/*
 * Sends parameter writes and routine calls to the comm layer, checks proposed values against
 * metadata limits, and keeps pending unsaved values on cached parameters. Caller values are
 * converted to base units through UoMService before they are sent or stored. GetProperties is the
 * shared lookup behind WriteEx, Execute and CanWrite: it serves properties from the
 * ParameterProperties dictionary and falls back to ReadProperties, which reads system metadata.
 * WriteEx refreshes the cached parameter only after a successful write, while SetUnsavedValue and
 * ClearUnsavedValue change only the pending value and the display value. Most methods write a
 * verbose entry and exit log around their work.
 */
namespace BaseServices.Services
{
    using System;
    using System.Collections.Generic;

    using Applications.Core;

    using Common;
    using Common.Extensions;
    using Common.Models;

    using CommServices.Services.Comms;

    using MetadataServices.Models;

    using Models;

    public partial class DataService : IDataService
    {
        /// <summary>
        /// Writes one parameter and returns the comm layer's result, or a FAIL ParameterWriteResult
        /// when any step throws. A value that is already a ParameterValue is sent as is. Any other
        /// value is converted to base units using the parameter's unit mnemonic and family, then
        /// wrapped with the property data type. flags is only logged.
        /// </summary>
        public virtual IParameterOperationResult WriteEx(string id, object value, ReadWriteFlags flags)
        {
            string methodName = nameof(WriteEx);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args = new List<Argument>
                               {
                                   new Argument { Name = "id", Value = id, Type = ARGUMENT_TYPE_STRING },
                                   new Argument { Name = "value", Value = value, Type = ARGUMENT_TYPE_OBJECT },
                                   new Argument { Name = "flags", Value = flags, Type = ARGUMENT_TYPE_READWRITEFLAGS }
                               };
                string msg_ = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                MsgLogger.Instance.WriteLine(msg_, LogLevel.VERBOSE);
            }

            try
            {
                // When metadata has no entry this is null; if value is not already a
                // ParameterValue, the property access below then throws and the catch returns the
                // FAIL result.
                var properties = this.GetProperties(id);
                if (!(value is ParameterValue parameterValue))
                {
                    // A null unit family is passed to the converter as an empty string rather than
                    // null.
                    var unitFamily = properties.UnitFamily ?? string.Empty;
                    this.UoMService.ConvertToBase(value, properties.UnitMnemonic, unitFamily, out var baseValue);
                    parameterValue = new ParameterValue() { Id = id, Type = properties.DataType, Value = baseValue };
                }

                var parameterOperationResult = this.CommService.WriteEx(id, parameterValue);

                // The cache is refreshed only when the comm layer reports OK. A null result or any
                // other status leaves the cached value untouched and is returned to the caller
                // unchanged.
                if (parameterOperationResult != null && parameterOperationResult.OperationStatus == Status.OK)
                {
                    // Update Cache
                    if (this.ParametersCache.TryGetParameter(id, out var param))
                    {
                        // Only a parameter already in the cache is updated; writing an id that is
                        // not cached does not add it.
                        param.UpdateSelfFrom(this.BuildDisposableParameter(properties, parameterValue));
                    }
                }

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = parameterOperationResult, Type = ARGUMENT_TYPE_IPARAMETER_OPERATION_RESULT }, null), LogLevel.VERBOSE);
                return parameterOperationResult;
            }
            catch (Exception ex_)
            {
                // The exception is logged and not rethrown, so control falls through to the FAIL
                // result below.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "1", this._className, methodName, null, null, ex_), LogLevel.ERROR);
            }

            // On this failure path the exit log records the id rather than the returned result.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = id, Type = ARGUMENT_TYPE_STRING }, null), LogLevel.VERBOSE);
            return new ParameterWriteResult(id, Status.FAIL, 0);
        }

        /// <summary>
        /// Runs routine id through the comm layer with each argument converted to base units, and
        /// returns the comm layer's response unchanged. SaveChangesNeeded is only logged. There is
        /// no try/catch here, so exceptions from property lookup, conversion or the comm call reach
        /// the caller.
        /// </summary>
        public virtual RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            string methodName = nameof(Execute);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args_ = new List<Argument>();
                args_.Add(new Argument { Name = "id", Value = id, Type = ARGUMENT_TYPE_STRING });
                args_.Add(new Argument { Name = "args", Value = args, Type = ARGUMENT_TYPE_DICTIONARY_STRING_OBJECT });
                args_.Add(new Argument { Name = "SaveChangesNeeded", Value = SaveChangesNeeded, Type = ARGUMENT_TYPE_BOOLEAN });

                string msg_ = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args_, null, null);

                MsgLogger.Instance.WriteLine(msg_, LogLevel.VERBOSE);
            }

            // Keyed by argument name; a null args sends an empty dictionary.
            var parameters = new Dictionary<string, ParameterValue>();

            if (args != null)
            {
                foreach (var pair in args)
                {
                    // If metadata has no entry for an argument name this is null, and the next
                    // line throws.
                    var properties = this.GetProperties(pair.Key);
                    var unitFamily = properties.UnitFamily ?? string.Empty;
                    this.UoMService.ConvertToBase(pair.Value, properties.UnitMnemonic, unitFamily, out var baseValue);
                    // Each value's Id is set to the routine id, while the argument name is kept
                    // only as the dictionary key.
                    var parameterValue = new ParameterValue() { Id = id, Type = properties.DataType, Value = baseValue };
                    parameters.Add(pair.Key, parameterValue);
                }
            }

            var routineResponse = this.CommService.Execute(id, parameters);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = routineResponse, Type = ARGUMENT_TYPE_ROUTINERESPONSE }, null), LogLevel.VERBOSE);
            return routineResponse;
        }

        /// <summary>
        /// Checks a proposed value against the parameter's numeric range or string length. A value
        /// that fails returns a blocking result naming the rule. A value that passes is stored as
        /// the parameter's unsaved value in Parameters and gets a non-blocking result.
        /// </summary>
        public virtual RuleEvaluationResult CanWrite(string id, object value)
        {
            string methodName = nameof(CanWrite);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = "id", Value = id, Type = ARGUMENT_TYPE_STRING });
                args.Add(new Argument { Name = "value", Value = value, Type = ARGUMENT_TYPE_OBJECT });

                string msg_ = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                MsgLogger.Instance.WriteLine(msg_, LogLevel.VERBOSE);
            }

            var prop = GetProperties(id);

            // A missing property set converts nothing and falls through to the non-blocking result.
            var unitFamily = prop?.UnitFamily ?? string.Empty;
            // Conversion runs even when prop is null, with a null mnemonic and an empty unit
            // family.
            this.UoMService.ConvertToBase(value, prop?.UnitMnemonic, unitFamily, out var baseValue);

            if (prop != null)
            {
                // Range checks apply to every data type except the three array types and STRING,
                // and only when the converted value's text parses as a double. A numeric value
                // that does not parse skips both checks and is accepted.
                if (prop.DataType != ValueDataType.CHAR_ARRAY &&
                    prop.DataType != ValueDataType.UBYTE_ARRAY &&
                    prop.DataType != ValueDataType.BYTE_ARRAY &&
                    prop.DataType != ValueDataType.STRING &&
                    double.TryParse(baseValue.ToString(), out var val))
                {
                    // The parsed number is passed through FormatDecimal with the display format
                    // before comparison, so limits are checked against the value as shown rather
                    // than the raw parse. Only a value strictly below Min blocks, so Min itself is
                    // allowed.
                    if (Convert.ToDouble(val.ToString().FormatDecimal(prop.DisplayFormat)) < prop.Min)
                    {
                        var ruleResult = new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = BlockingRuleType.MIN_INCLUSIVE };
                        MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = ruleResult, Type = ARGUMENT_TYPE_OPERATIONRESULT }, null), LogLevel.VERBOSE);
                        return ruleResult;
                    }
                    else if (Convert.ToDouble(val.ToString().FormatDecimal(prop.DisplayFormat)) > prop.Max)
                    {
                        var ruleResult = new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = BlockingRuleType.MAX_INCLUSIVE };
                        MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = ruleResult, Type = ARGUMENT_TYPE_OPERATIONRESULT }, null), LogLevel.VERBOSE);
                        return ruleResult;
                    }
                }
                else if (prop.DataType == ValueDataType.STRING)
                {
                    // The limit is BitLength / 8 characters with integer division, measured on the
                    // original value rather than the converted one. For example, BitLength 100
                    // gives 12, so a 13-character string blocks.
                    if (value.ToString().Length > (prop.BitLength / 8))
                    {
                        var ruleResult = new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = BlockingRuleType.MAX_STRING_LENGTH };
                        MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = ruleResult, Type = ARGUMENT_TYPE_OPERATIONRESULT }, null), LogLevel.VERBOSE);

                        return ruleResult;
                    }
                }

                // Update in memory value as well.
                ((Parameters.Find(id) as BaseServices.Models.Parameter)).UnsavedValue = new ParameterValue() { Id = prop.Id, Type = prop.DataType, Value = baseValue };
                ((Parameters.Find(id) as BaseServices.Models.Parameter)).HasUnsavedValue = true;
            }

            // Reached both by values that passed and by ids with no properties. Only passing
            // values were stored as unsaved above.
            var result = new RuleEvaluationResult { IsBlocking = false };
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = result, Type = ARGUMENT_TYPE_OPERATIONRESULT }, null), LogLevel.VERBOSE);
            return result;
        }

        /// <summary>
        /// Stores a pending value on a cached parameter and refreshes its display value. An id that
        /// is not in the cache is ignored without error.
        /// </summary>
        public void SetUnsavedValue(string id, object unsavedValue)
        {
            string methodName = nameof(SetUnsavedValue);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args = new List<Argument>
                               {
                                   new Argument { Name = "id", Value = id, Type = ARGUMENT_TYPE_STRING },
                                   new Argument { Name = "unsavedValue", Value = unsavedValue, Type = ARGUMENT_TYPE_OBJECT }
                               };
                string msg = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                MsgLogger.Instance.WriteLine(msg, LogLevel.VERBOSE);
            }

            if (this.ParametersCache.TryGetParameter(id, out var param))
            {
                object convertedValue = unsavedValue;
                // CHAR_ARRAY values are stored exactly as given; every other type is converted to
                // base units first.
                if (param.RawValue.Type != ValueDataType.CHAR_ARRAY)
                {
                    var unitFamily = param.Properties.UnitFamily ?? string.Empty;
                    this.UoMService.ConvertToBase(unsavedValue, param.Properties.UnitMnemonic, unitFamily, out convertedValue);
                }

                // Id, Type and Elements are copied from the current raw value, so only Value
                // differs from what the device last reported.
                var toSave = new ParameterValue()
                                 {
                                     Id = param.RawValue.Id,
                                     Type = param.RawValue.Type,
                                     Elements = param.RawValue.Elements,
                                     Value = convertedValue
                                 };

                param.SetUnsavedValue(toSave);
                // The explicit cast throws if the cached parameter is not a
                // BaseServices.Models.Parameter.
                this.UpdateDisplayValue((BaseServices.Models.Parameter)param);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, null, null), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Drops the pending value of a cached parameter and refreshes its display value. Uncached
        /// ids are ignored, and any exception is logged and not rethrown.
        /// </summary>
        public void ClearUnsavedValue(string id)
        {
            string methodName = nameof(ClearUnsavedValue);

            try
            {
                // EntryMethodLog
                if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
                {
                    var args = new List<Argument>();
                    args.Add(new Argument { Name = "id", Value = id, Type = ARGUMENT_TYPE_STRING });

                    string msg = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                    MsgLogger.Instance.WriteLine(msg, LogLevel.VERBOSE);
                }

                if (this.ParametersCache.TryGetParameter(id, out var param))
                {
                    param.ClearUnsavedValue();
                    this.UpdateDisplayValue((BaseServices.Models.Parameter)param);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "1", this._className, methodName, null, null, ex), LogLevel.VERBOSE);
            }

            // The exit log is written whether or not an exception was caught.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, null, null), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Returns a new empty list on each call; because it is virtual, a subclass can supply its
        /// own ids.
        /// </summary>
        public virtual List<string> GetKeyCycleTimeParameterDIDs()
        {
            return new List<string>();
        }

        /// <summary>
        /// Returns properties for paramId, reading metadata only on the first request for that id
        /// and reusing the stored entry afterwards.
        /// </summary>
        public ParameterProperties GetProperties(string paramId)
        {
            string methodName = nameof(GetProperties);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args = new List<Argument> { new Argument { Name = "paramId", Value = paramId, Type = ARGUMENT_TYPE_STRING } };
                string msg = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                MsgLogger.Instance.WriteLine(msg, LogLevel.VERBOSE);
            }

            // A cache hit returns at once, without an exit log entry.
            if (this.ParameterProperties.ContainsKey(paramId))
            {
                return this.ParameterProperties[paramId];
            }

            // A null result is not stored, so an unknown id queries metadata again on every call
            // and null is returned to the caller each time.
            var properties = this.ReadProperties(paramId);

            // Avoid null in results (fail fast if null ParameterProperties detected in cache/dictionary vs at usage).
            if (properties != null)
            {
                this.ParameterProperties.Add(paramId, properties);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = properties, Type = ARGUMENT_TYPE_PARAMETERPROPERTIES }, null), LogLevel.VERBOSE);
            return properties;
        }

        /// <summary>
        /// Reads one parameter's properties from system metadata with no caching of its own;
        /// GetProperties stores the result. Because it is virtual, a subclass can change the
        /// source.
        /// </summary>
        protected virtual ParameterProperties ReadProperties(string paramId)
        {
            string methodName = nameof(ReadProperties);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args = new List<Argument> { new Argument { Name = "paramId", Value = paramId, Type = ARGUMENT_TYPE_STRING } };
                string msg = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                MsgLogger.Instance.WriteLine(msg, LogLevel.VERBOSE);
            }

            var properties = this.MetadataService.SystemMetadata.GetParameterProperties<ParameterProperties>(paramId);
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = properties, Type = ARGUMENT_TYPE_PARAMETERPROPERTIES }, null), LogLevel.VERBOSE);
            return properties;
        }

        /// <summary>
        /// Delegates to the fuller overload, passing 0 and two ReadWriteStatus values set to OK,
        /// and forwards updateCache. Properties may be null at this point; only its Id is read
        /// null-safely for the log.
        /// </summary>
        protected IParameter BuildAndUpdateCachedParameter(ParameterProperties properties, ParameterValue value, bool updateCache = true)
        {
            string methodName = nameof(BuildAndUpdateCachedParameter);

            // EntryMethodLog
            if ((MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) == true)
            {
                var args = new List<Argument>
                               {
                                   new Argument { Name = "properties?.Id", Value = properties?.Id, Type = ARGUMENT_TYPE_STRING },
                                   new Argument { Name = "value", Value = value, Type = ARGUMENT_TYPE_PARAMETERVALUE },
                                   new Argument { Name = "updateCache", Value = updateCache, Type = ARGUMENT_TYPE_BOOLEAN }
                               };
                string msg = Conversions.BuildLogMsg(LogLevel.VERBOSE, "0", this._className, methodName, args, null, null);

                MsgLogger.Instance.WriteLine(msg, LogLevel.VERBOSE);
            }

            var parameter = this.BuildAndUpdateCachedParameter(
                properties,
                value,
                0,
                new ReadWriteStatus { Status = Status.OK },
                new ReadWriteStatus { Status = Status.OK },
                updateCache);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.VERBOSE, "1", this._className, methodName, null, new ReturnValue() { Value = parameter, Type = ARGUMENT_TYPE_IPARAMETER }, null), LogLevel.VERBOSE);
            return parameter;
        }
    }
}
