/*
 * Looks up rule definitions, prepares numeric values for rule checks, and writes parameter values
 * through CommService. Rules are looked up by id, deserialized from metadata JSON into a class
 * chosen by the metadata type, and kept in the shared Rules dictionary so later lookups skip the
 * metadata service. Evaluate and Build supply the numeric comparison and the float form of a
 * parameter value that rule checks work with. The three write methods share one flow: each input
 * becomes a ParameterValue, converted to base units unless it already is one, and is handed to
 * CommService. Only the ids that CommService reports as written are copied into their existing
 * ParametersCache entries, and failures are logged and turned into a return value rather than
 * thrown, except for one error code that the dictionary Write passes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
using BaseServices.Models;
using MetadataServices.Models;
using Common;
using Newtonsoft.Json;
using Common.Models;
using Common.Exceptions;

namespace BaseServices.Services
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Returns the value a parameter would have with pending edits applied: an unsaved value,
        /// when the parameter reports one, takes precedence over the raw value, so callers see a
        /// locally set value that has not yet been written. Being virtual, a derived class can
        /// override this choice. parameter must not be null, since it is dereferenced without a
        /// check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual ParameterValue GetDirtyValue(Parameter parameter)
        {
            string MethodName = nameof(GetDirtyValue);
            // The entry log builds an argument list, so that list is only assembled when DEBUG
            // messages can be logged. The same pattern opens every method here, while the exit
            // logs are written without this check.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = nameof(Parameter), Value = parameter, Type = nameof(Parameter) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            ParameterValue returnValue = null;
            if (parameter.HasUnsavedValue)
            {
                returnValue = parameter.UnsavedValue;
            }
            else
            {
                returnValue = parameter.RawValue;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Type = nameof(ParameterValue), Value = returnValue }), Applications.Core.LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Applies a RuleOperator to two doubles, read as toCompare &lt;op&gt; compareWith, so
        /// Evaluate(5, GreaterThan, 3) is true and Evaluate(3, GreaterThan, 5) is false. Equal uses
        /// exact double equality, so two values that differ only by rounding do not match.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected bool Evaluate(double toCompare, RuleOperator condition, double compareWith)
        {
            string MethodName = nameof(Evaluate);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(toCompare), Value = toCompare, Type = nameof(Double)},
                    new Argument { Name = nameof(condition), Value = condition, Type = nameof(RuleOperator)},
                    new Argument { Name = nameof(compareWith), Value = compareWith, Type = nameof(Double)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            bool returnValue = false;
            switch (condition)
            {
                case RuleOperator.Equal:
                    returnValue = toCompare == compareWith;
                    break;
                case RuleOperator.GreaterThan:
                    returnValue = toCompare > compareWith;
                    break;
                case RuleOperator.GreaterThanOrEqual:
                    returnValue = toCompare >= compareWith;
                    break;
                case RuleOperator.LowerThan:
                    returnValue = toCompare < compareWith;
                    break;
                case RuleOperator.LowerThanOrEqual:
                    returnValue = toCompare <= compareWith;
                    break;
                // Any operator without a case above is logged at ERROR and raised as
                // NotImplementedException, so callers must handle it or never pass such an
                // operator.
                default:
                    Exception ex = new NotImplementedException();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, $"Exit from {MethodName}", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
                    throw ex;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Type = nameof(Boolean), Value = returnValue }), Applications.Core.LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Resolves a rule by id with a cache in front of the metadata service. A hit in Rules is
        /// returned directly; a miss loads the RuleMetadata, deserializes its Rule JSON and stores
        /// the result. Only non-null rules are stored, so an id with no metadata, or with JSON that
        /// fails to parse, returns null and is looked up again on every call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual IRule GetRule(string ruleId)
        {
            string MethodName = nameof(GetRule);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = nameof(ruleId), Value = ruleId, Type = nameof(String)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            if (Rules.ContainsKey(ruleId))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Type = nameof(IRule), Value = Rules[ruleId] }), Applications.Core.LogLevel.DEBUG);
                return Rules[ruleId];
            }

            IRule returnValue = null;
            // Every failure from the metadata lookup or from deserialization, including a null
            // Type string, ends in the catch below and gives a null result instead of an
            // exception.
            try
            {
                RuleMetadata ruleMetadata = MetadataService.SystemMetadata.GetRuleMetadata(ruleId);
                if (ruleMetadata != null)
                {
                    // The metadata Type string selects the concrete class for deserialization. The
                    // metadata spells it as the rule types are named ("SimpleRule"), so case is
                    // ignored; any other type falls back to the general Rule model.
                    if (ruleMetadata.Type.Equals("SIMPLERULE", StringComparison.OrdinalIgnoreCase))
                    {
                        returnValue = JsonConvert.DeserializeObject<SimpleRule>(ruleMetadata.Rule);
                    }
                    else if (ruleMetadata.Type.Equals("LIMITRULE", StringComparison.OrdinalIgnoreCase))
                    {
                        returnValue = JsonConvert.DeserializeObject<LimitRule>(ruleMetadata.Rule);
                    }
                    else
                    {
                        // Types other than the two named ones deserialize into Common.Models.Rule,
                        // so an unknown type still yields a rule object rather than null.
                        returnValue = JsonConvert.DeserializeObject<Common.Models.Rule>(ruleMetadata.Rule);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error while getting the rule from the metadata service", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
                returnValue = null;
            }
            if (returnValue != null)
            {
                // This Add is reached only after ContainsKey returned false above, so within a
                // single call the key is new.
                Rules.Add(ruleId, returnValue);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Type = nameof(IRule), Value = returnValue }), Applications.Core.LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Converts a parameter value into the float-based form used for rules, choosing the target
        /// slot by data type: Complex elements go into StructureValue keyed by element Id, Array
        /// elements into MultiValue in order, and any other type into SingleValue. Each value is
        /// parsed from its ToString text with float.TryParse under the current culture, and entries
        /// that do not parse are dropped without error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private RuleParameterValue Build(ParameterValue parameterValue)
        {
            string MethodName = nameof(Build);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument> { new Argument { Name = nameof(parameterValue), Value = parameterValue, Type = nameof(ParameterValue) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            // The result starts empty, and the switch below fills at most one of its three slots.
            RuleParameterValue returnValue = new RuleParameterValue();

            switch (parameterValue.Type)
            {
                case ValueDataType.Complex:
                    for (int i = 0; i < parameterValue.Elements.Count; i++)
                    {
                        ParameterValue element = parameterValue.Elements[i];
                        if (float.TryParse(element.Value.ToString(), out float val))
                        {
                            returnValue.StructureValue.Add(element.Id, val);
                        }
                    }
                    break;
                case ValueDataType.Array:
                    for (int i = 0; i < parameterValue.Elements.Count; i++)
                    {
                        // Example: elements with values "1.5", "abc" and "2" give MultiValue [1.5,
                        // 2]. Skipped entries shift later ones, so an index in MultiValue may not
                        // match the same index in Elements.
                        if (float.TryParse(parameterValue.Elements[i].Value.ToString(), out float val))
                        {
                            returnValue.MultiValue.Add(val);
                        }
                    }
                    break;
                default:
                    // When a scalar does not parse, SingleValue is left as the new object set it.
                    if (float.TryParse(parameterValue.Value.ToString(), out float value))
                    {
                        returnValue.SingleValue = value;
                    }
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Type = nameof(RuleParameterValue), Value = returnValue }), Applications.Core.LogLevel.DEBUG);
            return returnValue;
        }

        /// <summary>
        /// Writes several parameters in one call, keyed by parameter id, and returns the ids that
        /// failed; flags is only logged. Example: writing A and B where CommService reports ["B"]
        /// updates the cache for A only and returns ["B"]. A null list from CommService means every
        /// id was written, and that null is returned as is.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            string MethodName = nameof(Write);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = nameof(values), Value = values, Type = nameof(Dictionary<string, object>) });
                arguments.Add(new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            try
            {
                Dictionary<string, ParameterValue> valuesDictionary = new Dictionary<string, ParameterValue>();
                foreach (var kvp in values)
                {
                    // GetProperties supplies the data type and unit of the parameter, which are
                    // needed both to build the ParameterValue and, after the write, to rebuild the
                    // cached parameter.
                    ParameterProperties props = GetProperties(kvp.Key);
                    ParameterValue ParameterValue = kvp.Value as ParameterValue;
                    // A caller-supplied ParameterValue is sent as it is, without unit conversion.
                    // Any other object is taken to be in the parameter's configured unit and
                    // converted to the base unit before sending.
                    if (ParameterValue == null)
                    {
                        // A null unit family is passed on as an empty string.
                        string family = props.UnitFamily != null ? props.UnitFamily : string.Empty;
                        UoMService.ConvertToBase(kvp.Value, props.UnitMnemonic, family, out object value);

                        ParameterValue = new ParameterValue() { Id = kvp.Key, Type = props.DataType, Value = value };
                    }
                    valuesDictionary.Add(kvp.Key, ParameterValue);
                }

                // CommService.Write returns the ids it could not write. An id missing from that
                // list, or a null list, counts as a success in the loop below.
                var returnValue = CommService.Write(valuesDictionary);
                foreach (var id in valuesDictionary.Keys)
                {
                    if (returnValue == null || !returnValue.Contains(id)) // Write is successful
                    {
                        // Only parameters already in ParametersCache are refreshed; a written id
                        // that is not cached is not added. The cached instance is updated in place
                        // from a temporary parameter built from the properties and the sent value,
                        // so the cache holds the base-unit value that was written without a new
                        // read.
                        if (ParametersCache.TryGetParameter(id, out IParameter pCached)) // update local cache
                        {
                            var pupdate = BuildDisposableParameter(GetProperties(id), valuesDictionary[id]);
                            pCached.UpdateSelfFrom(pupdate);
                        }
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Value = returnValue, Type = nameof(List<string>) }), Applications.Core.LogLevel.DEBUG);
                return returnValue;
            }
            catch (DiagnosticException ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error while writing parameters values", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
                // A DiagnosticException with error code 17 is passed on to the caller. Any other
                // exception is logged and the method then reports every value as failed.
                if (ex.ErrorCode == 17)
                {
                    // throw; rethrows the same exception with its original stack trace and skips
                    // the failed-id list below.
                    throw;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error while writing parameters values", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }

            // Reached after any caught exception: every requested id is reported as failed, even
            // ids the comm layer may already have written, and no cache entry is updated. If
            // values itself is null, the foreach above throws, the general catch logs it, and an
            // empty list is returned.
            List<string> failedIds = values?.Keys.ToList() ?? new List<string>();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Value = failedIds, Type = nameof(List<string>) }), Applications.Core.LogLevel.DEBUG);
            return failedIds;
        }

        /// <summary>
        /// Follows the same conversion and cache flow as the dictionary Write, but CommService
        /// returns one result per id with an OperationStatus, and that list is passed back to the
        /// caller. Any exception, including a DiagnosticException of any code, is logged and turns
        /// into an empty list, so an empty result can mean either that nothing was asked for or
        /// that the call failed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual List<IParameterOperationResult> WriteEx(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            string MethodName = nameof(Write);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = nameof(values), Value = values, Type = nameof(Dictionary<string, object>) });
                arguments.Add(new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            try
            {
                Dictionary<string, ParameterValue> valuesDictionary = new Dictionary<string, ParameterValue>();
                foreach (var kvp in values)
                {
                    ParameterProperties props = GetProperties(kvp.Key);
                    ParameterValue ParameterValue = kvp.Value as ParameterValue;
                    if (ParameterValue == null)
                    {
                        string family = props.UnitFamily != null ? props.UnitFamily : string.Empty;
                        UoMService.ConvertToBase(kvp.Value, props.UnitMnemonic, family, out object value);

                        ParameterValue = new ParameterValue() { Id = kvp.Key, Type = props.DataType, Value = value };
                    }
                    valuesDictionary.Add(kvp.Key, ParameterValue);
                }

                var returnValue = CommService.WriteEx(valuesDictionary);
                foreach (var id in valuesDictionary.Keys)
                {
                    // An id with no matching result, or with any status other than Status.OK, is
                    // treated as not written, and its cache entry is left unchanged. A null result
                    // list makes Find throw, which lands in the general catch.
                    IParameterOperationResult res = returnValue.Find(r => r.Id == id);
                    if (res != null && res.OperationStatus == Status.OK)
                    {
                        if (ParametersCache.TryGetParameter(id, out IParameter pCached)) // update local cache
                        {
                            var pupdate = BuildDisposableParameter(GetProperties(id), valuesDictionary[id]);
                            pCached.UpdateSelfFrom(pupdate);
                        }
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Value = returnValue, Type = nameof(List<IParameterOperationResult>) }), Applications.Core.LogLevel.DEBUG);
                return returnValue;
            }
            catch (DiagnosticException ex)
            {
                // Unlike the dictionary Write, no error code is rethrown here.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error while writing parameters values", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error while writing parameters values", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Value = new List<string>(), Type = nameof(List<IParameterOperationResult>) }), Applications.Core.LogLevel.DEBUG);
            return new List<IParameterOperationResult>();
        }

        /// <summary>
        /// Writes one parameter and returns an error string. An empty or whitespace string from
        /// CommService means success and refreshes the cached parameter, and a non-blank string is
        /// passed back unchanged. If anything throws, the id itself is returned, so callers should
        /// treat any non-blank result as a failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual string Write(string id, object value, ReadWriteFlags flags)
        {
            string MethodName = nameof(Write);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = nameof(id), Value = id, Type = nameof(String) });
                arguments.Add(new Argument { Name = nameof(value), Value = value, Type = nameof(Object) });
                arguments.Add(new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Enter into {MethodName}", _className, MethodName, arguments), Applications.Core.LogLevel.DEBUG);
            }

            try
            {
                ParameterProperties props = GetProperties(id);
                // As in the dictionary form, a ParameterValue is sent unconverted, while any other
                // value is converted to the base unit of the parameter.
                ParameterValue ParameterValue = value as ParameterValue;
                if (ParameterValue == null)
                {
                    string family = props.UnitFamily != null ? props.UnitFamily : string.Empty;
                    UoMService.ConvertToBase(value, props.UnitMnemonic, family, out object o);

                    ParameterValue = new ParameterValue() { Id = id, Type = props.DataType, Value = o };
                }
                    
                var returnValue = CommService.Write(id, ParameterValue);
                if (string.IsNullOrWhiteSpace(returnValue)) // no wirting error
                {
                    if (ParametersCache.TryGetParameter(id, out IParameter pCached)) // update local cache
                    {
                        // props fetched above is reused here instead of a second GetProperties
                        // call.
                        var pupdate = BuildDisposableParameter(props, ParameterValue);
                        pCached.UpdateSelfFrom(pupdate);
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Value = returnValue, Type = nameof(String) }), Applications.Core.LogLevel.DEBUG);
                return returnValue;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error while writing parameter value", _className, MethodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, $"Exit from {MethodName}", _className, MethodName, null, new ReturnValue { Value = id, Type = nameof(String) }), Applications.Core.LogLevel.DEBUG);
            return id;
        }
    }
}
