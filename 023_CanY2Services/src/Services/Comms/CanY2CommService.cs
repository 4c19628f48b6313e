/*
 * Keeps a cache of parameter values taken from received CAN frames and serves reads from it. Read
 * with a list of ids registers each id under its CAN id in the message filter, returns the current
 * cached values, and then asks for each distinct CAN message to start. Standard parameters begin
 * as 0.0 placeholders, and OnMessageReceived later updates them: it checks the mux bytes, extracts
 * the bits, and applies scale and offset. Non-standard parameters are computed from expressions
 * over other parameters or by a custom evaluator. A dependency map lets each decoded input trigger
 * recomputation of the parameters that use it. A standard id must already be in the cache before
 * frames can update it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Applications.Core;
using BaseServices.ExpressionEvaluator;
using Checksums;
using Common;
using CommServices;
using CommServices.Helper.ExpressionEvaluator;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Protocols.CAN;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using Common.Exceptions;
using Common.Models;
using Common.RetMsgs;
using CanY2Services.Models;
using MetadataServices.Models;

namespace CanY2Services.Services.Comms;

public class CanY2CommService : RawCANCommService
{
    //the memory cache of impacted parameters in CAN message.
    protected readonly Dictionary<string, HashSet<string>> _impactedNonStdParamters;

    /// <summary>
    /// Class label passed to every log message this service builds; assigned once in the
    /// constructor.
    /// </summary>
    private string _className;
    //the memory cache of parameter value
    protected Dictionary<string, ParameterValue> _parameterCache;

    /// <summary>
    /// Maps a ReadExp.CustomEvaluator name to its evaluator; it holds a single VersionEvaluator
    /// entry. When a parameter names a key found here, ReadParameterValue hands the properties and
    /// this service to the evaluator instead of evaluating an expression.
    /// </summary>
    private readonly Dictionary<string, ICustomEvaluator> _customEvaluators =
        new Dictionary<string, ICustomEvaluator> {
            { SecureLoader.GetString(348), new VersionEvaluator() }
        };

    /// <summary>
    /// Init the instance of CanY2CommService.
    /// </summary>
    /// <param name="workingDir">the working directory path.</param>
    /// <param name="commsConfigurations">the communication configurtations.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CanY2CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
    {
        // Keyed by the id of an input parameter; each set holds the non-standard ids whose ReadExp
        // references that input. The HashSet keeps a dependent from being listed twice under the
        // same input.
        _impactedNonStdParamters = new Dictionary<string, HashSet<string>>();
        _className = SecureLoader.GetString(1932);
        // One ParameterValue per id. BuildCANParameterValue changes standard entries in place,
        // while ReadNonStdParameter replaces non-standard entries with a new object on each
        // recompute.
        _parameterCache = new Dictionary<string, ParameterValue>();
    }

    /// <summary>
    /// Reads the ids.
    /// </summary>
    /// <param name="ids">The ids.</param>
    /// <returns>
    /// Return the parameters with value.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override List<ParameterValue> Read(List<string> ids)
    {
        string methodName = SecureLoader.GetString(1968);
        // Builds the argument list only when trace logging is enabled, so untraced calls skip that
        // work.
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = SecureLoader.GetString(1980), Value = ids, Type = SecureLoader.GetString(1990) });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(60), _className, methodName, arguments, null, null), LogLevel.Trace);
        }
        // Collects one value per readable id; partial results are still returned when some ids
        // fail.
        List<ParameterValue> parameters = new List<ParameterValue>();
        try
        {
            // Groups ids by CAN id string; only the keys are used later, so each distinct message
            // is started once.
            Dictionary<string, List<string>> parameterDict = new Dictionary<string, List<string>>();
            foreach (string id in ids)
            {
                // Ids without CanY2ParameterProperties are skipped silently: they get no filter
                // entry and no value in the result.
                CanY2ParameterProperties properties = GetProperties(id) as CanY2ParameterProperties;
                if (properties != null)
                {
                    // CAN ids are kept as decimal strings, which matches message.Id.ToString() in
                    // OnMessageReceived.
                    string canId = properties.CANId.ToString();
                    // Registers the id under its CAN id so received frames decode it, without
                    // duplicates. Example: reading ["A","A"] where A has CAN id 291 leaves
                    // filter["291"] = ["A"].
                    if (!_canMsgFilter.ContainsKey(properties.CANId.ToString()))
                    {
                        _canMsgFilter.Add(properties.CANId.ToString(), new List<string> { id });
                    }
                    else
                    {
                        List<string> propIds;
                        if (_canMsgFilter.TryGetValue(properties.CANId.ToString(), out propIds))
                        {
                            if (!propIds.Contains(id))
                            {
                                _canMsgFilter[properties.CANId.ToString()].Add(id);
                            }
                        }
                    }

                    if (!parameterDict.ContainsKey(canId))
                    {
                        parameterDict.Add(canId, new List<string>());
                    }
                    // Unlike the filter, this list may hold repeated ids, but only the dictionary
                    // keys are used.
                    parameterDict[canId].Add(id);

                    // A try around each id means one failing read is logged and skipped while the
                    // other ids still return.
                    try
                    {
                        // For a standard id this is the cached value, which stays the 0.0
                        // placeholder until a matching frame arrives.
                        parameters.Add(Read(id));
                    }
                    catch (Exception ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, SecureLoader.GetString(2018), _className, methodName, null, null, ex), LogLevel.Error);
                    }
                }
            }

            // Runs after the loop, so every id is already in the filter when the start requests go
            // out.
            RequestCyclicParameters(parameterDict.Keys.ToList());
        }
        catch (Exception ex)
        {
            // Failures in filter updates or start requests are logged, and the list built so far
            // is still returned.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, SecureLoader.GetString(2018), _className, methodName, null, null, ex), LogLevel.Error);
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
        {
            Type = SecureLoader.GetString(2094),
            Value = parameters
        }, null), LogLevel.Trace);

        return parameters;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RequestCyclicParameters(List<string> canIds)
    {
        // Keys came from int CANId.ToString(), so int.Parse gets back the same number, e.g. "291"
        // to 291. Each request uses the Normal message type and an empty payload.
        foreach (string canId in canIds)
        {
            //Request start the messages.
            ReadWriteParameter(int.Parse(canId), (byte)MessageType.Normal, EmptyPayload);
        }
    }

    /// <summary>
    /// Reads the specified identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="useCachedIfAvailable">if set to <c>true</c> [use cached if available].</param>
    /// <returns>
    /// Return the parameter with value.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
    {
        // A null or empty id is rejected with InvalidParameterKey before any metadata lookup.
        if (string.IsNullOrEmpty(id))
        {
            throw new DiagnosticException
            {
                ErrorCode = DiagnosticError.InvalidParameterKey
            };
        }
        // Ids with this prefix are computed parameters; every other id is served from the
        // frame-decoded cache.
        if (id.StartsWith(SecureLoader.GetString(2138)))
        {
            return ReadNonStdParameter(id);
        }
        return ReadStdParameter(id);
    }

    /// <summary>
    /// Reads the std parameter.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>
    /// Return the parameters with value.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ParameterValue ReadStdParameter(string id)
    {
        // A standard read never touches the bus; it only returns or creates the cache entry.
        CanY2ParameterProperties properties = GetProperties(id) as CanY2ParameterProperties;
        if (properties != null)
        {
            // The first read creates a placeholder with value 0.0 and the parameter's data type.
            // UpdateCacheWithRawValue only updates ids already present here.
            if (!_parameterCache.ContainsKey(id))
            {
                _parameterCache.Add(id, new ParameterValue(id, properties.DataType, 0.0, null));
            }
            return _parameterCache[id];
        }
        // Raised when the id has no metadata or its metadata is not CanY2ParameterProperties; the
        // description includes the id.
        throw new DiagnosticException
        {
            ErrorCode = DiagnosticError.InvalidParameterKey,
            ErrorDesc = SecureLoader.GetString(2148) + id + SecureLoader.GetString(310)
        };
    }
    /// <summary>
    /// Reads the non std parameter.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>
    /// Return the parameters with value.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ParameterValue ReadNonStdParameter(string id)
    {
        // Every exception in this method is rethrown as InitProtocolFailed with the original stack
        // trace as its description. This includes the InvalidParameterKey thrown below.
        try
        {
            CanY2ParameterProperties properties = GetProperties(id) as CanY2ParameterProperties;
            if (properties != null)
            {
                // Recomputed on every call from the current values of its inputs. The result may
                // be null when no evaluator or expression applies, and a null result is cached as
                // it is.
                ParameterValue value = ReadParameterValue(properties);

                if (_parameterCache.ContainsKey(id))
                {
                    _parameterCache[id] = value;
                }
                else
                {
                    // On the first computation only, the inputs are recorded, so later frames for
                    // any input trigger UpdateCacheWithComputedValue to recompute this id.
                    BuildImpactedNonStdParamterCache(properties);
                    _parameterCache.Add(id, value);
                }
                return _parameterCache[id];
            }
            throw new DiagnosticException
            {
                ErrorCode = DiagnosticError.InvalidParameterKey,
                ErrorDesc = SecureLoader.GetString(2148) + id + SecureLoader.GetString(310)
            };
        }
        catch (Exception ex)
        {
            throw new DiagnosticException
            {
                ErrorCode = DiagnosticError.InitProtocolFailed,
                ErrorDesc = ex.StackTrace
            };
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void BuildImpactedNonStdParamterCache(CanY2ParameterProperties properties)
    {
        // Only parameters with a non-empty Exp register dependencies; a parameter that uses only a
        // custom evaluator registers none.
        if (properties.ReadExp != null && !string.IsNullOrEmpty(properties.ReadExp.Exp))
        {
            // ExpParameters maps a variable name (Key) to an input id (Value). Example: N1 with
            // entry x to P1 adds N1 to the set under P1.
            foreach (var expression in properties.ReadExp.ExpParameters)
            {
                if (!_impactedNonStdParamters.ContainsKey(expression.Value))
                {
                    _impactedNonStdParamters.Add(expression.Value, new HashSet<string>());
                }
                _impactedNonStdParamters[expression.Value].Add(properties.Id);
            }
        }
    }

    /// <summary>
    /// Reads the value of the parameter.
    /// </summary>
    /// <param name="properties">The properties.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private ParameterValue ReadParameterValue(CanY2ParameterProperties properties)
    {
        string methodName = SecureLoader.GetString(2212);

        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = SecureLoader.GetString(244), Value = properties, Type = SecureLoader.GetString(2252) });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(60), _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        // A custom evaluator name takes precedence over Exp when both are set.
        if (properties.ReadExp != null && !string.IsNullOrEmpty(properties.ReadExp.CustomEvaluator))
        {
            if (_customEvaluators.ContainsKey(properties.ReadExp.CustomEvaluator))
            {
                return _customEvaluators[properties.ReadExp.CustomEvaluator]
                    .Evaluate(properties, this);
            }
            // An unknown evaluator name is logged and gives null instead of throwing.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, null, null), LogLevel.Trace);
            return null;
        }
        if (properties.ReadExp != null && !string.IsNullOrEmpty(properties.ReadExp.Exp))
        {
            Context context = new Context();
            // Each input is fetched through Read, so an input may itself be a computed parameter.
            // Standard inputs read 0.0 until their first frame arrives.
            foreach (var expression in properties.ReadExp.ExpParameters)
            {
                string key = expression.Key;
                string addressHash = expression.Value;

                // The input value is unboxed as double and then narrowed to float, because
                // SingleValue is a float.
                double expressionValue = (double)Read(addressHash).Value;
                context.AddParameter(key, new BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions.RuleParameterValue
                {
                    SingleValue = (float)expressionValue
                });
            }

            double rawValue = EvaluateExpression(context, properties);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
            {
                Type = SecureLoader.GetString(316),
                Value = BuildNonStdParameterValue(properties, rawValue)
            }, null), LogLevel.Trace);
            return BuildNonStdParameterValue(properties, rawValue);
        }

        // A parameter with neither an evaluator nor an expression gives null.
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, null, null), LogLevel.Trace);

        return null;
    }

    /// <summary>
    /// Builds the parameter of the non standard.
    /// </summary>
    /// <param name="properties">The properties.</param>
    /// <param name="rawValue">The value.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private ParameterValue BuildNonStdParameterValue(CanY2ParameterProperties properties, double rawValue)
    {
        string methodName = SecureLoader.GetString(2304);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = SecureLoader.GetString(244), Value = properties, Type = SecureLoader.GetString(1990) });
            arguments.Add(new Argument { Name = SecureLoader.GetString(2358), Value = rawValue, Type = SecureLoader.GetString(1990) });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(60), _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        if (properties != null)
        {
            // Builds a new object on each call, with Id and Type from the metadata and the
            // evaluated number as the value.
            ParameterValue parameter = new ParameterValue(null)
            {
                Value = rawValue,
                Id = properties.Id,
                Type = properties.DataType
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
            {
                Type = SecureLoader.GetString(316),
                Value = parameter
            }, null), LogLevel.Trace);
            return parameter;
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(2378), _className, methodName, null, null, null), LogLevel.Trace);
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private double EvaluateExpression(Context context, CanY2ParameterProperties parameterProperties)
    {
        var methodName = SecureLoader.GetString(2444);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = SecureLoader.GetString(2484), Value = context, Type = SecureLoader.GetString(2502) });
            arguments.Add(new Argument { Name = SecureLoader.GetString(2520), Value = parameterProperties, Type = SecureLoader.GetString(2252) });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(60), _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        // Stays 0.0 when no conditional segment matches and no plain segment is present.
        double result = 0.0;
        ExpressionBuilder builder = new ExpressionBuilder();
        // Splits Exp on '}' into segments. List.Remove drops only the first empty string; for
        // example, "a}b}" becomes ["a","b",""] and then ["a","b"].
        List<string> checkStates = parameterProperties.ReadExp.Exp.Split('}').ToList<string>();
        checkStates.Remove("");

        foreach (string checkState in checkStates)
        {
            // A segment with a comma reads as "condition, value"; a segment without one is a plain
            // expression whose result is assigned.
            if (checkState.Contains(','))
            {
                // The text before the comma, without the leading prefix character, is the condition.
                string str = checkState.StartsWith(SecureLoader.GetString(2562)) ? checkState.Substring(1, checkState.IndexOf(',') - 1) : checkState.Substring(0, checkState.IndexOf(','));
                Expression expression = builder.Parse(str);
                // A condition counts as true only when it evaluates to exactly 1. Segments are
                // processed in order, so a later match overwrites an earlier one.
                if (expression.Evaluate(context) == 1f)
                {
                    // The value is parsed from two characters after the comma. Example: "x>5, 10"
                    // has its comma at index 3, so the condition is "x>5" and "10" is parsed from
                    // index 5. The invariant culture keeps '.' as the decimal point under any
                    // locale.
                    result = float.Parse(checkState.Substring(checkState.IndexOf(',') + 2), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }
            }
            else
            {
                // When the prefix is present, only the first character is dropped before parsing.
                var state = checkState.StartsWith(SecureLoader.GetString(2562)) ? checkState.Substring(1, checkState.Length - 1) : checkState.Substring(0, checkState.Length);
                // The plain expression's result overwrites anything earlier segments set.
                result = builder.Parse(state).Evaluate(context);
            }
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
        {
            Type = SecureLoader.GetString(2568),
            Value = result
        }, null), LogLevel.Trace);
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ParameterProperties ReadProperties(string paramId)
    {
        // Loads metadata typed as CanY2ParameterProperties, the type that the casts in this class
        // need to reach Mux and ReadExp.
        return MetadataService.SystemMetadata.GetParameterProperties<CanY2ParameterProperties>(paramId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnMessageReceived(object sender, MessageReceivedEventArgs args)
    {
        CANMessageEx message = args.Message;

        // No filter means no id has been registered, so the frame is ignored.
        if (_canMsgFilter == null) return;

        List<string> propIds;
        // Looks up the frame by the decimal string of its id, matching the keys written in Read.
        if (_canMsgFilter.TryGetValue(message.Id.ToString(), out propIds))
        {
            // Loops over a snapshot, so ids added to the stored list during the loop do not break
            // the enumeration.
            List<string> copiedPropIds = new List<string>(propIds);
            foreach (string canPropId in copiedPropIds)
            {
                // The raw value is decoded first, so dependent computed parameters are evaluated
                // from the new value.
                UpdateCacheWithRawValue(canPropId, message.Data);
                UpdateCacheWithComputedValue(canPropId);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCacheWithComputedValue(string id)
    {
        // Only ids that serve as an input to some computed parameter trigger work. Each dependent
        // is re-read, which replaces its cache entry.
        if (_impactedNonStdParamters.ContainsKey(id))
        {
            foreach (string key in _impactedNonStdParamters[id])
            {
                ReadNonStdParameter(key);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCacheWithRawValue(string id, byte[] data)
    {
        // The frame updates this id only if every mux condition passes and the id was already read
        // at least once; otherwise it is ignored.
        CanY2ParameterProperties properties = GetProperties(id) as CanY2ParameterProperties;
        if (properties != null && ValidateMuxCondition(properties, data) && _parameterCache.ContainsKey(id))
        {
            ParameterValue value = BuildCANParameterValue(_parameterCache[id], properties, data);
            // A null from a failed decode leaves the cache unchanged.
            if (value != null && _parameterCache.ContainsKey(value.Id))
            {
                _parameterCache[value.Id] = value;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ParameterValue BuildCANParameterValue(ParameterValue parameterValue, CanY2ParameterProperties properties, byte[] payload)
    {
        string methodName = SecureLoader.GetString(2584);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = SecureLoader.GetString(2632), Value = parameterValue, Type = SecureLoader.GetString(316) });
            arguments.Add(new Argument { Name = SecureLoader.GetString(244), Value = properties, Type = SecureLoader.GetString(2252) });
            arguments.Add(new Argument { Name = SecureLoader.GetString(2664), Value = payload, Type = SecureLoader.GetString(2682) });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(60), _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        try
        {
            if (parameterValue != null)
            {
                // Value = ScalarMultiplier × raw bits + Offset. Example: raw 200, multiplier 0.5
                // and offset -40 give 60. The cached object is changed in place.
                int rawValue = ExtractBitsAsInt32(payload, properties.StartBit, properties.BitLength, properties.ByteOrder);
                double result = properties.ScalarMultiplier * rawValue;
                result += properties.Offset;
                parameterValue.Value = result;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
            {
                Type = SecureLoader.GetString(316),
                Value = parameterValue
            }, null), LogLevel.Trace);
            return parameterValue;
        }
        catch (Exception ex)
        {
            // A decode failure is logged, and the method returns null so the caller keeps the
            // previous value.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(2698), _className, methodName, null, null, ex), LogLevel.Error);
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ValidateMuxCondition(CanY2ParameterProperties properties, byte[] payload)
    {
        var methodName = SecureLoader.GetString(2792);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = SecureLoader.GetString(244), Value = properties, Type = SecureLoader.GetString(2252) });
            arguments.Add(new Argument { Name = SecureLoader.GetString(2664), Value = payload, Type = SecureLoader.GetString(2682) });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(60), _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        // A missing or empty Mux list passes. Otherwise every listed payload byte must equal its
        // value. Example: Mux [{Index 0, Value 3}] passes when payload[0] is 3 and fails when it
        // is 4.
        if (properties.Mux?.Count > 0)
        {
            foreach (MuxInfo muxInfo in properties.Mux)
            {
                // A Value that cannot be converted to a byte, or an Index past the end of the
                // payload, throws instead of returning false.
                if (Convert.ToByte(muxInfo.Value) != payload[Convert.ToInt32(muxInfo.Index)])
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
                    {
                        Type = SecureLoader.GetString(2836),
                        Value = false
                    }, null), LogLevel.Trace);
                    return false;
                }
            }
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, SecureLoader.GetString(80), _className, methodName, null, new ReturnValue
        {
            Type = SecureLoader.GetString(2836),
            Value = true
        }, null), LogLevel.Trace);
        return true;
    }
}
