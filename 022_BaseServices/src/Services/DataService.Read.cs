/*
 * Implements the read side of the data service: it returns parameters from the parameter cache or,
 * through CommService, from a lower read path, and records every outcome back in the cache. Read
 * and ReadEx run the same sequence: check the read rules, try the cache when UseCached is set,
 * then call CommService. Both turn failures into parameters or results with a Failed status
 * instead of throwing. CheckReadRules and EvaluateSimpleRule decide whether a read is blocked, and
 * they call Read themselves to fetch the values a rule depends on.
 * InternalReadNonStandardParameter computes a parameter from an expression over other parameters,
 * each of which it fetches with Read. GetUncachedIds splits a batch of ids into those the cache
 * can answer and those that still need a read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using MetadataServices.Models;
using static Common.Models.Conversions;

namespace BaseServices.Services
{
    /// <inheritdoc cref="IDataService" />
    /// <summary>
    /// The data service.
    /// </summary>
    /// <seealso cref="BaseServices.Services.IDataService" />
    public partial class DataService : IDataService
    {
        #region methods

        // <summary>
        // Check the ParametersCache for each requested {did}; cached parameters are added to the group,
        // the ids not found in the cache are returned.
        // </summary>
        // <param name="dids">The requested parameter ids.</param>
        // <param name="flags">The read flags.</param>
        // <param name="parameterGroup">The group that receives the cached parameters.</param>
        // <param name="cancellationToken">The cancellation token.</param>
        // <returns>The ids that still have to be read.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetUncachedIds(List<string> dids, ReadWriteFlags flags, IParameterGroup
                parameterGroup, CancellationToken cancellationToken)
        {
            var msg = /*mh?∀R*/MethodBase.GetCurrentMethod().Name;
            // The argument list for the entry log is built only when verbose logging is enabled,
            // so ordinary calls do not pay for it; the exit log below is written without this
            // check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = /*mh?∀R*/"dids", Value = dids, Type = /*mh?∀R*/"List<string>" });
                args.Add(new Argument { Name = /*mh?∀R*/"flags", Value = flags, Type = /*mh?∀R*/"ReadWriteFlags" });
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Entry", _className, msg, args), LogLevel.Verbose);
            }

            List<string> uncachedIds = new List<string>();
            // Without UseCached the cache is not consulted at all: every id is returned and
            // parameterGroup is left unchanged.
            if (flags.HasFlag(ReadWriteFlags.UseCached))
            {
                // Each occurrence of an id is handled on its own, so a duplicated id that is
                // cached adds the same cached parameter to the group twice. An uncached duplicate
                // appears twice in the returned list.
                foreach (string did in dids)
                {
                    IParameter cachedParameter;
                    if (!ParametersCache.TryGetParameter(did, out cachedParameter))
                    {
                        uncachedIds.Add(did);
                    } 
                    else 
                    {
                        parameterGroup.Add(cachedParameter);
                    }
                    // Cancellation is checked after each id has been sorted. A cancelled token
                    // therefore throws after parameters for earlier ids may already have been
                    // added to parameterGroup, and the caller receives no list.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            else
            {
                uncachedIds.AddRange(dids);
            }
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = uncachedIds, Type = /*mh?∀R*/"List<string>" }), LogLevel.Verbose);
            return uncachedIds;
        }

        /// <summary>
        /// Reads a the selected parameter from the controller or local storage depending on the flags. Updates or
        /// creates a cached parameter from the results read.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="updateCache"></param>
        /// <returns>Parameter.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            var msg = /*mh?∀R*/MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = /*mh?∀R*/"id", Value = id, Type = /*mh?∀R*/"string" });
                args.Add(new Argument { Name = /*mh?∀R*/"flags", Value = flags, Type = /*mh?∀R*/"ReadWriteFlags" });
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Entry", _className, msg, args), LogLevel.Verbose);
            }

            try
            {
                string blockingRule = /*mh?∀R*/"";
                // CheckReadRules returns true when a read rule blocks this id. The reply is then
                // an Accessdenied parameter, built without contacting the controller, and it is
                // written to the cache only if updateCache is true.
                if (CheckReadRules(id, ref blockingRule))
                {
                    var parameter = BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus() { Status = Status.Accessdenied }, updateCache);
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit With Error", _className, msg, null, new ReturnValue { Value = parameter, Type = /*mh?∀R*/"IParameter" }), LogLevel.Error);
                    return parameter;
                }

                // A cache hit returns at once and writes no exit log; the cached parameter is
                // returned as it is.
                if (flags.HasFlag(ReadWriteFlags.UseCached) && ParametersCache.TryGetParameter(id, out IParameter cachedParameter))
                {
                    return cachedParameter;
                }

                // The second argument is true only when ForceReadFromController is not set and
                // flags is not zero. For example, flags = UseCached gives true, flags = 0 gives
                // false, and any value that includes ForceReadFromController gives false.
                ParameterValue pv = CommService.Read(id, !(flags.HasFlag(ReadWriteFlags.ForceReadFromController)) && flags != 0);
                if (pv != null)
                {
                    // A successful read builds the parameter from the returned value and honours
                    // updateCache.
                    var p = BuildAndUpdateCachedParameter(GetProperties(id), pv, updateCache);
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = p, Type = /*mh?∀R*/"IParameter" }), LogLevel.Verbose);
                    return p;
                }
                else
                {
                    // A null value produces a Failed parameter, and the cache is updated
                    // regardless of updateCache.
                    var p = BuildAndUpdateCachedParameter(GetProperties(id), pv, new ReadWriteStatus() { Status = Status.Failed }, true);
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = p, Type = /*mh?∀R*/"IParameter" }), LogLevel.Error);
                    return p;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the rule check or the cache lookup, also
                // yields a Failed parameter that is always written to the cache, so callers never
                // see the exception itself.
                var parameter = BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus() { Status = Status.Failed }, true);
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = parameter, Type = /*mh?∀R*/"IParameter" }, ex), LogLevel.Error);
                return parameter;
            }
        }

        /// <summary>
        /// Reads the ex.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="flags">The flags.</param>
        /// <returns>IParameterReadResult.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IParameterReadResult ReadEx(string id, ReadWriteFlags flags)
        {
            var msg = /*mh?∀R*/MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = /*mh?∀R*/"id", Value = id, Type = /*mh?∀R*/"string" });
                args.Add(new Argument { Name = /*mh?∀R*/"flags", Value = flags, Type = /*mh?∀R*/"ReadWriteFlags" });
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Entry", _className, msg, args), LogLevel.Verbose);
            }

            try
            {
                string blockingRule = /*mh?∀R*/"";
                // Unlike Read, a blocked read here stores a Failed status in the cache rather than
                // Accessdenied. The result returned to the caller carries Failed, error code 0 and
                // no value.
                if (CheckReadRules(id, ref blockingRule))
                {
                    var parameter = BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus() { Status = Status.Failed }, true);
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit With Error", _className, msg, null, new ReturnValue { Value = parameter, Type = /*mh?∀R*/"IParameter" }), LogLevel.Error);
                    return new ParameterReadResult(id, Status.Failed, 0, null);
                }

                // A cache hit is reported with the cached parameter's own read status and raw
                // value, and with error code 0.
                if (flags.HasFlag(ReadWriteFlags.UseCached) && ParametersCache.TryGetParameter(id, out IParameter cachedParameter))
                {
                    return new ParameterReadResult(id, cachedParameter.ReadStatus.Status, 0, cachedParameter.RawValue);
                }

                // The result of CommService.ReadEx is cast to the concrete ParameterReadResult, so
                // any other IParameterReadResult implementation would throw InvalidCastException
                // here. That exception falls into the catch block below.
                var pv = (ParameterReadResult)CommService.ReadEx(id, !(flags.HasFlag(ReadWriteFlags.ForceReadFromController)) && flags != 0);

                // A read counts as successful only when it returns a value. The cache is then
                // always updated, and the caller receives CommService's operation status and error
                // code unchanged.
                if (pv != null && pv.Value != null)
                {
                    var p = BuildAndUpdateCachedParameter(GetProperties(id), pv.Value, true);
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = p, Type = /*mh?∀R*/"IParameter" }), LogLevel.Verbose);
                    return new ParameterReadResult(id, pv.OperationStatus, pv.ErrorCode, pv.Value);
                }
                else
                {
                    // When no value came back, the cache is marked Failed, but the returned result
                    // still passes on the status and error code reported by CommService, with a
                    // null value.
                    var p = BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus() { Status = Status.Failed }, true);
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = p, Type = /*mh?∀R*/"IParameter" }), LogLevel.Error);
                    return new ParameterReadResult(id, pv.OperationStatus, pv.ErrorCode, null);
                }
            }
            catch (Exception ex)
            {
                var p = BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus() { Status = Status.Failed }, true);
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Value = p, Type = /*mh?∀R*/"IParameter" }, ex), LogLevel.Error);
                // The result of the exception path is taken from the parameter just built, so its
                // status is Failed and its value is whatever raw value that parameter holds.
                return new ParameterReadResult(id, p.ReadStatus.Status, 0, p.RawValue);
            }
        }

        /// <summary>
        /// Internals the read non standard parameter.
        /// </summary>
        /// <param name="parameterProperties">The parameter properties.</param>
        /// <param name="flags">The flags.</param>
        // <returns>IParameter.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter InternalReadNonStandardParameter(ParameterProperties
                parameterProperties, ReadWriteFlags flags)
        {
            var msg = /*mh?∀R*/MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var args = new List<Argument>
                {
                    new Argument {Name = /*mh?∀R*/"parameterProperties", Value = parameterProperties, Type = /*mh?∀R*/"ParameterProperties"},
                    new Argument {Name = /*mh?∀R*/"flags", Value = flags, Type = /*mh?∀R*/"ReadWriteFlags"}
                };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Entry", _className, msg, args), LogLevel.Verbose);
            }

            IParameter returnParameter = null;

            try
            {
                // A null return here means the parameter is unknown; callers must expect null both
                // here and in the two cases below.
                if (parameterProperties == null)
                {
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null,
                        new ReturnValue { Type = /*mh?∀R*/"IParameter", Value = returnParameter }), LogLevel.Error);
                    return returnParameter; // don't know this parameter so can't handle it
                }
                
                // If the parameter's own id is one of the inputs to its read expression, no value
                // is computed and null is returned.
                if (parameterProperties.ReadExp.ExpParameters.Values.Contains(parameterProperties.Id))
                {
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null,
                        new ReturnValue { Type = /*mh?∀R*/"IParameter", Value = returnParameter }), LogLevel.Verbose);
                    return returnParameter;
                }

                // need to evaluate the expression
                BaseServices.ExpressionEvaluator.Context ctx = new BaseServices.ExpressionEvaluator.Context();
                
                // Each input is read with the caller's flags, so UseCached and
                // ForceReadFromController apply to the inputs as well. Through Read, each input is
                // also subject to its own read rules.
                foreach (string parameterId in parameterProperties.ReadExp.ExpParameters.Values)
                {
                    Parameter pr = Read(parameterId, flags) as Parameter; // this will get each required dependent parameter
                    if (pr != null)
                    {
                        // Only inputs that were read successfully enter the context; a failed or
                        // blocked input is skipped silently rather than stopping the evaluation.
                        if (pr.ReadStatus.Status == Status.Success)
                        {
                            // A pending unsaved value takes precedence over the raw value, so the
                            // expression reflects edits that have not yet been written.
                            ParameterValue rv=/*mh?∀R*/pr.HasUnsavedValue ? pr.UnsavedValue : pr.RawValue;

                            var rpv = Build(rv);
                            ctx.AddParameter(parameterId, rpv);
                        }
                    }
                }

                // The expression is evaluated when it has no inputs, or when at least one input
                // was added to the context. For example, with two inputs where one fails, the
                // count is 1 and the expression is still evaluated, using only the input that was
                // read.
                if (parameterProperties.ReadExp.ExpParameters.Count== 0 || ctx.ParamterCount() > 0)
                {
                    double newValue = BaseServices.ExpressionEvaluator.ExpresionEvaluator.EvaluateExpression(ctx, parameterProperties.ReadExp.Exp);
                    // The computed double is wrapped as a value of the parameter's declared
                    // DataType and is always stored in the cache.
                    returnParameter = BuildAndUpdateCachedParameter(parameterProperties,
                        new ParameterValue(parameterProperties.Id, parameterProperties.DataType, newValue, null), true);
                }
            }
            catch (Exception ex)
            {
                // On an exception the error is logged and the method falls through, returning null
                // unless the parameter had already been built.
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null, null, ex), LogLevel.Error);
            }


            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"IParameter", Value = returnParameter }), LogLevel.Verbose);
            return returnParameter;
        }

        /// <summary>
        /// Checks the read rules.
        /// </summary>
        /// <param name="did">The did.</param>
        /// <param name="blockingRule">Blocking Rule that caused the rule to be false</param>
        /// <returns>True or False.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckReadRules(string did, ref string blockingRule)
        {
            var msg = /*mh?∀R*/MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var args = new List<Argument>
                {
                    new Argument {Name = /*mh?∀R*/"did", Value = did, Type = /*mh?∀R*/"string"},
                    new Argument {Name = /*mh?∀R*/"blockingRule", Value = blockingRule, Type = /*mh?∀R*/"string"}
                };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Entry", _className, msg, args), LogLevel.Verbose);
            }

            // The method returns true when the read is blocked and false when it is allowed; false
            // is also the result when an exception occurs.
            bool ret = false;

            try
            {
                var p = GetProperties(did);
                // A parameter with unknown properties, or with no rules, is never blocked.
                if (p != null && p.Rules != null && p.Rules.Count > 0)
                {
                    foreach (string ruleName in p.Rules)
                    {
                        // Rule names that GetRule cannot resolve are skipped. So are rules that
                        // are not Read rules of the SimpleRule type.
                        IRule rule = GetRule(ruleName);
                        if (rule != null)
                        {
                            if (rule.RuleAccessType == RuleAccessType.Read && rule.Type == RuleType.SimpleRule )
                            {
                                string BlockingValue = /*mh?∀R*/"";
                                // The rule's dependency is evaluated with UseCached, so a cached
                                // dependency value is used when one exists. The value reported in
                                // BlockingValue is only collected here and is not passed on to the
                                // caller.
                                if (EvaluateSimpleRule((SimpleRule)rule, ReadWriteFlags.UseCached, ref BlockingValue) )
                                {
                                    // The first rule that evaluates to true stops the scan, and
                                    // its name is reported through blockingRule; any later rules
                                    // are not evaluated.
                                    blockingRule = ruleName;
                                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = true }), LogLevel.Verbose);
                                    return true;
                                }
                            }
                        }
                    }
                }

                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = ret }), LogLevel.Verbose);
            }
            catch (Exception ex)
            {
                // Exceptions are written at Verbose level even though the message itself is built
                // as an Error, and the read is then allowed.
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = ret }, ex), LogLevel.Verbose);
            }

            return ret;
        }

        /// <summary>
        /// Evaluates the rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="BlockingValue">Value at the blocking rule'</param>
        /// <returns>True or False.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool EvaluateSimpleRule(Common.Models.SimpleRule
            rule, ReadWriteFlags flags, ref string BlockingValue)
        {
            var msg = /*mh?∀R*/MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var args = new List<Argument>
                {
                    new Argument {Name = /*mh?∀R*/"rule", Value = rule, Type = /*mh?∀R*/"Common.Models.SimpleRule"},
                    new Argument {Name = /*mh?∀R*/"flags", Value = flags, Type = /*mh?∀R*/"ReadWriteFlags"}
                };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Entry", _className, msg, args), LogLevel.Verbose);
            }
            bool ret = false;
            try
            {
                // The dependency is read through Read, which applies the dependency's own read
                // rules first. Rules can therefore chain from one parameter to another.
                IParameter p = Read(rule.DependencyParameterId, flags);

                if(p == null)
                {
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = ret }), LogLevel.Error);
                    return ret;
                }
                // A dependency whose read failed counts as a true result, so a read that depends
                // on it is blocked. The log entry on this path records false, but the method
                // returns true.
                if (p.ReadStatus.Status == Status.Failed)
                {
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = ret }), LogLevel.Error);
                    return true;
                }
                // Any other non-success status, such as Accessdenied, counts as not blocking.
                if (p.ReadStatus.Status != Status.Success)
                {
                    MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = ret }), LogLevel.Error);
                    return ret;
                }

                // The left-hand value is the dependency's current dirty value, converted to
                // double. A value that cannot be converted throws, and the exception path returns
                // false.
                double x=GetDirtyValue((Parameter)p).ValueAs<double>();

                // When the operand is a parameter, it is read with the same flags. If it is null
                // or its read did not succeed, the result stays false.
                if (rule.OperandType == RuleOperandType.Parameter)
                {
                    IParameter op = Read(rule.Operand, flags);

                    if(op != null)
                    {
                        if (op.ReadStatus.Status == Status.Success)
                        {
                            double y = GetDirtyValue((Parameter)op).ValueAs<double>();
                            ret = Evaluate(x, rule.Operator, y);
                            if (ret== true)
                            {
                                // BlockingValue is set only when the comparison is true, and it
                                // holds the operand's value rather than the dependency's.
                                BlockingValue = y.ToString();
                            }
                                 
                        }
                    }
                }
                else
                {
                    double y;
                    // A literal operand is parsed with double.TryParse, which uses the current
                    // culture. A string that cannot be parsed leaves the result false. For
                    // example, the operand "5" parses to 5.0, and if Evaluate then returns true,
                    // BlockingValue becomes "5".
                    if (double.TryParse(rule.Operand, out y) == true)
                    {
                        ret = Evaluate(x, rule.Operator, y);
                        if (ret==true)
                        {
                            BlockingValue = y.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, /*mh?∀R*/"Exit with Error", _className, msg, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Verbose, /*mh?∀R*/"Exit", _className, msg, null, new ReturnValue { Type = /*mh?∀R*/"bool", Value = ret }), LogLevel.Verbose);
            return ret;
        }

        #endregion methods
    }
}
