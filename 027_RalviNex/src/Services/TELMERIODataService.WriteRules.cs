using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Applications.Core;
using Common;
using Common.Models;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.DataServices;
using EltaNia.Models;
using EltaNia.Models.Rules;
using MetadataServices.Models;
using RalviNex.Models;
using RalviNex.Helper;
using Status = Common.Status;
using DiagnosticFrameworkStateMachine.Core.Base;
using DiagnosticFrameworkStateMachine.Core.States.Engineering;

namespace RalviNex.Services
{
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService
    {
        /// <summary>
        /// Writes data to the specified DID and returns the result.
        /// </summary>
        /// <param name="did">DID to write data.</param>
        /// <param name="value">Value to be written</param>
        /// <param name="flags">Flags specifying additional information or context. Specific to used diagnostic subsystem.</param>
        /// <returns>Parameter opertaion result</returns>
        public override IParameterOperationResult WriteEx(string did, object value, ReadWriteFlags flags)
        {
            string FuncName = nameof(WriteEx);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "DID", Value = (object)did, Type = nameof(String) },
                        new Argument          { Name = "value", Value = value, Type = nameof(Object) },
                        new Argument          { Name = "flags", Value = flags, Type = nameof(ReadWriteFlags) },
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            IParameterOperationResult writeResult = null;
            try
            {
                bool blocked = false;
                Status status = Status.PASS;
                string blockRule = null;
                string blockingValue = null;

                // Evaluate if the write for this parameter will be blocked due to TIS, Service or Control rule 
                if (flags.HasFlag(ReadWriteFlags.AccessControl) || flags.HasFlag(ReadWriteFlags.Force))
                {
                    // Missing Control access and a blocking TIS read rule both report
                    // TIS_RULE_BLOCK. Service rules are evaluated only when both of these checks
                    // pass.
                    if (!AccessTo(SecurityDomain.Control) || IsTISReadRulesBlocking(did))
                    {
                        blocked = true;
                        status = Status.TIS_RULE_BLOCK;
                    }
                    else if (flags.HasFlag(ReadWriteFlags.AccessControl))
                    {
                        // Check service write rules
                        if (CheckServiceWriteRules(did, ref blockRule, ref blockingValue))
                        {
                            blocked = true;
                            status = Status.SERVICE_RULE_BLOCK;
                        }
                    }
                }

                if (blocked)
                {
                    // This cast throws if the id is not in the cache or is not a Parameter. The
                    // catch below then logs the error and the method returns null instead of a
                    // result.
                    var param = (Parameter)ParametersCache[did];
                    // The cached raw value and read status are kept unchanged and only the write
                    // status is replaced. A blocked write therefore shows up in the cache without
                    // altering the last read value.
                    BuildAndUpdateCachedParameter(param.Properties, param.RawValue, param.ReadStatus, 
                        new ReadWriteStatus { Status = status }, updateCache: true);
                    // A blocked write still returns a result, carrying the block status and the
                    // code 127, so callers can tell a rule block from a failed write.
                    writeResult = new ParameterWriteResult(did, status, 127);
                }
                else
                {
                    // Non-standard parameters are recognised only by the label prefix; every other
                    // id goes to the base write. Only unblocked writes reach this point.
                    writeResult = did.StartsWith(NonStdParameterHelper.NON_STD_PARAM_LABEL) 
                    ? NonStdHelper.WriteNonStdParameterEx(did, value, flags) 
                    : base.WriteEx(did, value, flags);
                }
                
                // If writeResult is null here, the dereference throws and the catch logs it as an
                // error.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, 
                    returnValue: new ReturnValue(){Type = nameof(String), Value = writeResult.Id}),
                    LogLevel.DEBUG);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.XML_DETAIL_LONG, LogClassName, FuncName, exception: e), LogLevel.ERROR);
            }
            // This is null whenever an exception was caught, including one thrown by the base or
            // non-standard write.
            return writeResult;
        }

        /// <summary>
        /// Writes the given value to the specified id.
        /// </summary>
        /// <param name="id">The ID of the writable item.</param>
        /// <param name="value">The value to be written.</param>
        /// <param name="flags">The flags associated with the write operation.</param>
        /// <returns>The result of the write operation.</returns>
        public override string Write(string id, object value, ReadWriteFlags flags)
        {
            string FuncName = nameof(Write);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "id", Value = (object)id, Type = nameof(String) },
                        new Argument          { Name = "value", Value = value, Type = nameof(Object) },
                        new Argument          { Name = "flags", Value = flags, Type = nameof(ReadWriteFlags) },
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            string Result = null;
            // Check write rule and do the following:
            // 1. If write is blocked by rule, set the flag in cache.
            // 2. If write is allowed by rule, call base.Write() (or the non-std parameter write)
            var IsWriteBlocked = CheckWriteRules(id);
            // This returns null if an exception is caught inside CheckWriteRules, and the property
            // access then throws. Write has no catch of its own, so the exception reaches the
            // caller.
            if (IsWriteBlocked.IsBlocking)
            {
                var TELMERIOParam = (Parameter)ParametersCache[id];
                // Every kind of block is recorded in the cache as SERVICE_RULE_BLOCK, including
                // Control and Control-TIS blocks.
                BuildAndUpdateCachedParameter(TELMERIOParam.Properties, TELMERIOParam.RawValue, TELMERIOParam.ReadStatus, new ReadWriteStatus { Status = Status.SERVICE_RULE_BLOCK }, updateCache: true);
                // A blocked write returns the id itself, the same shape as a successful write, so
                // callers must check the cached write status to tell the two apart.
                Result = id;
            }
            else if (id.StartsWith(NonStdParameterHelper.NON_STD_PARAM_LABEL))
            {
                Result = WriteNonStdParameter(id, value, flags);
            }
            else
            {
                Result = base.Write(id, value, flags);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, 
                returnValue: new ReturnValue(){Type = nameof(String), Value = Result}), 
                LogLevel.DEBUG);
            return Result;
        }

        /// <summary>
        /// Determines whether a write operation on the specified ECU ID and value can be performed.
        /// </summary>
        /// <param name="id">The ECU ID.</param>
        /// <param name="value">The value to be checked.</param>
        /// <returns>A <see cref="RuleEvaluationResult"/> object that represents the result of the write operation check.</returns>
        public override RuleEvaluationResult CanWrite(string id, object value)
        {
            string FuncName = nameof(CanWrite);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "id", Value = (object)id, Type = nameof(String) },
                        new Argument          { Name = "value", Value = value, Type = nameof(Object) },
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            var outputValue = value;
            var properties = GetProperties(id);
            // Enum values are not converted, because they are labels rather than measured
            // quantities. Limit rules are compared in base units, so a value entered in a display
            // unit is converted first.
            if (properties != null && properties.DataType != ValueDataType.ENUM)
            {
                // Null is passed as an empty family, so the conversion always receives a string.
                string unitFamily = properties.UnitFamily != null ? properties.UnitFamily : string.Empty;
                UoMService.ConvertToBase(value, properties.UnitMnemonic, unitFamily, out outputValue);
            }
            
            // Limits are checked against the converted value, but base.CanWrite below receives the
            // original value.
            RuleEvaluationResult evaluationResult = ValidateParameterLimitRules(id, outputValue.ToString());
            var uiProperty = (TELMERIOParameterProperties)GetProperties(id);
            var complexRules = new List<ComplexRule>();
            // Complex rules are evaluated only when the limit check passed. A limit block is
            // returned as is.
            if (uiProperty != null && uiProperty.Rules != null && !evaluationResult.IsBlocking)
            {
                foreach (var ruleId in uiProperty.Rules)
                {
                    var rule = this.GetRule(ruleId) as ComplexRule;
                    // Only runtime complex rules that target this same parameter are considered.
                    // Rules owned by other parameters are ignored here.
                    if (rule != null && rule.ParameterId == id && rule.IsRuntimeRule == true)
                    {
                        complexRules.Add(rule);
                    }
                }

                if (complexRules.Count > 0)
                {
                    foreach (var rule in complexRules)
                    {
                        // Get user edited value
                        var currentValue = -1.0;

                        // For enums, the displayed label is mapped back to its numeric key by a
                        // runtime read with readback. If several keys share the label, the last
                        // one wins.
                        if (this.ReadProperties(id).DataType == ValueDataType.ENUM)
                        {
                            var readResult = Read(id, flags: ReadWriteFlags.Runtime, updateCache: true);
                            foreach (var key in readResult.PossibleEnumerations.Where(pe => pe.Value == value.ToString()).Select(x => x.Key))
                            {
                                currentValue = key;
                            }
                        }
                        else
                        {
                            double.TryParse(outputValue.ToString(), out currentValue);
                        }

                        // Update the userEditedValue of parameter (to be used to calculate which rule to trigger)
                        rule.UserEditedValue = currentValue;

                        // Calculate the complex rule
                        RuleEvaluationResult ruleEvaluationResult = EvaluateComplexRule(rule, useCached: ReadWriteFlags.Runtime);
                        if (ruleEvaluationResult.IsBlocking)
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(ZenvivanRuleEvaluationResult), Value = ruleEvaluationResult}), LogLevel.DEBUG);
                            // The first blocking complex rule is returned at once, and
                            // base.CanWrite is not consulted.
                            return ruleEvaluationResult;
                        }
                    }
                }
            }

            // base.CanWrite runs only when the limit and complex rules all passed.
            if (!evaluationResult.IsBlocking)
            {
                evaluationResult = base.CanWrite(id, value);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(ZenvivanRuleEvaluationResult), Value = evaluationResult}), LogLevel.DEBUG);
            return evaluationResult;  // Return default service rule evaluation result
        }

        /// <summary>
        /// Reads the properties of a given parameter ID.
        /// </summary>
        /// <param name="paramId">The ID of the parameter.</param>
        /// <returns>The properties of the parameter.</returns>
        protected override ParameterProperties ReadProperties(string paramId)
        {
            string FuncName = nameof(ReadProperties);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "paramId", Value = paramId, Type = nameof(String) },
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }
            // Properties are typed as TELMERIOParameterProperties, which the casts elsewhere in this
            // class rely on.
            var properties = MetadataService.SystemMetadata.GetParameterProperties<TELMERIOParameterProperties>(paramId);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, 
                returnValue: new ReturnValue(){Type = nameof(ParameterProperties), Value = properties}), LogLevel.DEBUG);
            return properties;
        }

        /// <summary>
        /// Checks the write rules for a given parameter ID.
        /// </summary>
        /// <param name="paramID">The ID of the parameter to check.</param>
        /// <returns>The rule evaluation result.</returns>
        public override RuleEvaluationResult CheckWriteRules(string paramID)
        {
            string FuncName = nameof(CheckWriteRules);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "paramID", Value = paramID, Type = nameof(String) }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            RuleEvaluationResult ruleEvaluationResult = null;
            try
            {
                /// If the user does not have Control security domain access set the write as blocked
                /// with blocking rule type as Control
                /// Note: Security access to >Control domain> will be used to evaluate rule with RuleAccessType.CONTROL
                if (!AccessTo(SecurityDomain.Control))
                {
                    ruleEvaluationResult = new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = BlockingRuleType.CONTROL };
                }
                else if (IsControlTISWriteBlocking(paramID))
                {
                    ruleEvaluationResult = new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = BlockingRuleType.CONTROL_TIS };
                }
                else
                {
                    // Defaults are empty strings, so a non-blocking service check still leaves
                    // valid strings for the result.
                    var ruleID = "";
                    var value = "";
                    if (CheckServiceWriteRules(paramID, ref ruleID, ref value))
                    {
                        var rule = this.GetRule(ruleID);
                        // Only service blocks carry the rule and its limiting value, through the
                        // derived result type.
                        ruleEvaluationResult = new ZenvivanRuleEvaluationResult { IsBlocking = true, BlockingRule = rule, BlockingRuleType = BlockingRuleType.SERVICE, BlockingRuleID = ruleID, LimitingValue = value };
                    }
                    else
                    {
                        ruleEvaluationResult = new RuleEvaluationResult { IsBlocking = false };
                    }
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.XML_DETAIL_LONG, LogClassName, FuncName, exception: e), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(ZenvivanRuleEvaluationResult), Value = ruleEvaluationResult}), LogLevel.DEBUG);
            // This is null if an exception was thrown before a result was assigned.
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Checks the service write rules for a given parameter ID, blocking rule, and blocking candidate.
        /// </summary>
        /// <param name="pid">The parameter ID.</param>
        /// <param name="blockingRule">The blocking rule.</param>
        /// <param name="BlockingValue">The blocking candidate.</param>
        /// <returns>True if a service rule blocks the write, false otherwise.</returns>
        protected override bool CheckServiceWriteRules(string pid, ref string blockingRule, ref string BlockingValue)
        {
            string FuncName = nameof(CheckServiceWriteRules);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "pid", Value = (object)pid, Type = nameof(String) },
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            bool blocking = false;

            var p = (TELMERIOParameterProperties)GetProperties(pid);
            var ruleIDs = p?.Rules;
            // A parameter with no properties or no rules never blocks.
            if (p != null && p.Rules != null && p.Rules.Count > 0)
            {
                foreach (var rId in ruleIDs)
                {
                    var rule = this.GetRule(rId);
                    // Only rules with SERVICE access are evaluated here, in list order. The first
                    // simple rule that blocks wins.
                    if (rule != null && rule.RuleAccessType == RuleAccessType.SERVICE && rule.Type == RuleType.SIMPLE)
                    {
                        bool temp = EvaluateSimpleRule((SimpleRule)rule, ReadWriteFlags.Runtime, ref BlockingValue);
                        if (temp)
                        {
                            blockingRule = rId;
                            blocking = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (rule != null && rule.RuleAccessType == RuleAccessType.SERVICE && rule.Type == RuleType.COMPLEX)
                        {
                            var res = this.EvaluateComplexRule((ComplexRule)rule, ReadWriteFlags.Runtime);
                            if (res.IsBlocking)
                            {
                                blockingRule = rId;
                                blocking = true;
                                break;
                            }
                            else
                            {
                                blocking = false;
                                continue;
                            }
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(Boolean), Value = blocking}), LogLevel.DEBUG);
            return blocking;
        }

        /// <summary>
        /// Evaluates a simple rule based on the specified flags.
        /// </summary>
        /// <param name="rule">The simple rule to evaluate.</param>
        /// <param name="flags">The flags to consider during evaluation.</param>
        /// <returns>True if the rule is blocked, false otherwise.</returns>
        protected override bool EvaluateSimpleRule(SimpleRule rule, ReadWriteFlags flags, ref string BlockingValue)
        {
            string FuncName = nameof(EvaluateSimpleRule);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                       {
                           new Argument          { Name = "rule", Value = rule, Type = nameof(SimpleRule) },
                           new Argument          { Name = "flags", Value = flags, Type = nameof(ReadWriteFlags) },
                       };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            bool blocked = false;
            try
            {
                // Handle the rules depending on TIS write rules
                if (IsTISReadRulesBlocking(rule.DependencyParameterId))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.XML_DETAIL_LONG, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(Boolean), Value = blocked}), LogLevel.ERROR);
                    return blocked;
                }
                blocked = base.EvaluateSimpleRule(rule, flags, ref BlockingValue);
            }
            catch (Exception e)
            {
                // A rule that cannot be evaluated blocks, as a failed dependency read does.
                blocked = true;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.XML_DETAIL_LONG, LogClassName, FuncName, exception: e), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(Boolean), Value = blocked}), LogLevel.DEBUG);
            return blocked;
        }

        /// <summary>
        /// Filters out the parameter IDs for which read is blocked based on the given criteria.
        /// </summary>
        /// <param name="ids">The list of parameter IDs to filter.</param>
        /// <param name="failedParameters">The list of failed parameter IDs.</param>
        /// <param name="flags">The read/write flags.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The list of parameter IDs with blocked reads.</returns>
        private List<string> FilterReadBlockedParameters(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, CancellationToken cancellationToken = default(CancellationToken))
        {
            string FuncName = nameof(FilterReadBlockedParameters);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var InputParams = new List<Argument>
                    {
                        new Argument          { Name = "ids", Value = ids, Type = nameof(List<string>) },
                        new Argument          { Name = "flags", Value = flags, Type = nameof(ReadWriteFlags) },
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_SHORT, LogClassName, FuncName, InputParams), LogLevel.DEBUG);
            }

            var result = new List<string>();
            foreach (var parameterId in ids)
            {
                // Cancellation is checked before each id, so a cancelled call throws rather than
                // returning a partial list.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Filter only TELMERIO parameters
                var prop = GetProperties(parameterId) as TELMERIOParameterProperties;
                if (prop != null)
                {
                    // Filter TIS blocked parameters
                    if (ShouldReadParameter(parameterId, flags, failedParameters))
                    {
                        result.Add(parameterId);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.XML_DETAIL_MEDIUM, LogClassName, FuncName, returnValue: new ReturnValue(){Type = nameof(List<string>), Value = result}), LogLevel.DEBUG);
            return result;
        }
    }
}
