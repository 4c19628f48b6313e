/*
 * Decides whether a parameter may be read, reads and caches non-standard parameters, writes
 * non-standard parameters through NonStdHelper, and evaluates the TIS and service rules that can
 * block reads or control writes. ShouldReadParameter is the read gate. It calls
 * IsTISReadRulesBlocking and then, only for the Service flag, IsServiceReadRulesBlocking, and adds
 * the id to a list supplied by the caller when either one blocks. Each method gets the parameter's
 * properties from GetProperties and casts them to TELMERIOParameterProperties. Some checks read
 * other parameters through Read with the MetaData flag and compare the value with 0 or 1.
 * Arguments are logged at start only when verbose logging is enabled.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Helpers;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.DataServices;
using Common;
using Common.Models;
using MetadataServices.Models;
using RalviNex.Helper;
using RalviNex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalviNex.Services
{
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService, IDataService, IUDSReflashDataService, IEcuCalibrationDataService
    {
        #region Private Methods
        #region Read/Write
        /// <summary>
        /// Returns false and appends id to failedParameters when the flags include TIS or Service
        /// and a TIS or service rule blocks. Every other flag combination returns true without
        /// checking any rule. For example, TIS|Service checks the TIS rules first, then the service
        /// rules, and stops at the first one that blocks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldReadParameter(string id, ReadWriteFlags flags, List<string> failedParameters)
        {
            const string methodName = nameof(ShouldReadParameter);

            // The argument list is built only when verbose output will actually be written, so
            // ordinary calls do not allocate it.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(id), Value = id, Type = nameof(String)},
                    new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) },
                    new Argument() { Name = nameof(failedParameters), Value = failedParameters, Type = nameof(List<string>) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            //If the diag mode is standard we check the properties of the parameter. Otherwise we return true.
            if (flags.HasFlag(ReadWriteFlags.TIS) || flags.HasFlag(ReadWriteFlags.Service))
            {
                //Check the TIS if it is specified.
                if (IsTISReadRulesBlocking(id))
                {
                    // failedParameters must be non-null whenever a TIS or Service flag is set,
                    // because a blocked id is added to it here.
                    failedParameters.Add(id);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "ReadRuleTISBlocking", LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = false }), LogLevel.Verbose);
                    return false;
                }
                //Check all the rules that apply to read the parameter. 
                //Don't check the rules for MetaData. The rules specified for the parameter are to only restrict the HMI
                string blockingRule = string.Empty;
                // Service rules are evaluated only when the Service flag is present. A TIS-only
                // call is decided by the TIS check above. The rule id written into blockingRule is
                // not passed out of this method.
                if (flags.HasFlag(ReadWriteFlags.Service) && IsServiceReadRulesBlocking(id, ref blockingRule))
                {
                    failedParameters.Add(id);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "ServiceReadRuleblocking", LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = false }), LogLevel.Verbose);
                    return false;
                }
            }
            else if (flags == ReadWriteFlags.None || flags.HasFlag(ReadWriteFlags.HMI))
            {
                // Reached for None, or for HMI without TIS or Service. HMI|Service would already
                // have taken the first branch, because that test matches any flag set containing
                // TIS or Service.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = true }), LogLevel.Verbose);
                return true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = true }), LogLevel.Verbose);
            return true;
        }

        /// <summary>
        /// Returns null when the properties mark the read expression as "NotSupported", when the
        /// base read returns null, or when any exception is thrown, which is logged. Otherwise it
        /// returns the parameter read by the base class and stores it in the cache through
        /// AddOrUpdateCache.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IParameter ReadNonStandardParameter(string parameterID, ReadWriteFlags flags)
        {
            const string methodName = nameof(ReadNonStandardParameter);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(parameterID), Value = parameterID, Type = nameof(String)},
                    new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            IParameter p = null;
            try
            {
                // A properties object of another type throws InvalidCastException, and a null one
                // throws NullReferenceException at the ReadExp access. The catch below handles
                // both, so the caller gets null.
                TELMERIOParameterProperties properties = (TELMERIOParameterProperties)GetProperties(parameterID);

                if (properties.ReadExp.Exp == "NotSupported")
                {
                    // This early return skips the completion log entry written at the end of the
                    // method.
                    return null;
                }

                p = base.InternalReadNonStandardParameter(properties, flags);

                if (p != null)
                {
                    // Only a successful, non-null read is cached. A null result leaves any
                    // existing cache entry untouched.
                    AddOrUpdateCache(p, (byte)0);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MessageType.Exception, LogClassName, methodName, exception: ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = nameof(IParameter), Value = p }), LogLevel.Verbose);
            return p;
        }

        /// <summary>
        /// Writes each requested id and value through NonStdHelper and returns the keys that
        /// failed. An empty list means every write reported no error. A null dictionary throws at
        /// Keys, which the outer catch logs, and an empty list is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> WriteNonStdParameters(Dictionary<string, object> nonStdWriteRequests, ReadWriteFlags flags)
        {
            const string methodName = nameof(WriteNonStdParameters);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(nonStdWriteRequests), Value = nonStdWriteRequests, Type = nameof(Dictionary<string,object>)},
                    new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            List<string> failedParameters = new List<string>();
            try
            {
                foreach (string key in nonStdWriteRequests.Keys)
                {
                    // Each key has its own try, so an exception on one key marks only that key as
                    // failed and the loop goes on. For example, with {A: 1, B: 2}, if A's helper
                    // call returns "err" and B's returns an empty string, the result is ["A"].
                    try
                    {
                        TELMERIOParameterProperties properties = (TELMERIOParameterProperties)GetProperties(key);

                        string error = NonStdHelper.WriteNonStdParameter(properties, nonStdWriteRequests[key], flags);
                        // A null, empty or whitespace error string from the helper counts as
                        // success. Any other text counts as a failure.
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            failedParameters.Add(key);
                        }
                    }
                    catch (Exception ex)
                    {
                        failedParameters.Add(key);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MessageType.Exception, LogClassName, methodName, exception: ex), LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MessageType.Exception, LogClassName, methodName, exception: ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = nameof(List<string>), Value = failedParameters }), LogLevel.Verbose);
            return failedParameters;
        }

        /// <summary>
        /// Single-parameter form of the batch write. It has no try/catch, so a failed cast or an
        /// exception from the helper goes to the caller. The value is passed to the helper but is
        /// not among the logged arguments. The returned error string follows the same rule as in
        /// the batch write, where blank means success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string WriteNonStdParameter(string id, object value, ReadWriteFlags flags)
        {
            const string methodName = nameof(WriteNonStdParameter);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(id), Value = id, Type = nameof(String)},
                    new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            TELMERIOParameterProperties properties = (TELMERIOParameterProperties)GetProperties(id);
            string error = NonStdHelper.WriteNonStdParameter(properties, value, flags);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = nameof(String), Value = error }), LogLevel.Verbose);
            return error;
        }
        #endregion

        #region Rules
        /// <summary>
        /// Not blocking when no properties exist or the UsesTIS list is null or empty. Otherwise it
        /// starts out blocking and becomes non-blocking once any entry qualifies. The loop does not
        /// break, so it checks every entry, and a later entry can never switch the result back to
        /// blocking. For example, with a first entry that is unsupported and a second supported
        /// entry with a blank EnableParameter, the result is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool IsTISReadRulesBlocking(string id)
        {
            const string methodName = nameof(IsTISReadRulesBlocking);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(id), Value = id, Type = nameof(String)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            TELMERIOParameterProperties properties = (TELMERIOParameterProperties)GetProperties(id);
            if (properties == null || properties.UsesTIS == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "TISRuleBlocking", LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = false }), LogLevel.Verbose);
                return false;
            }
            if (properties.UsesTIS.Count == 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "NoTISRuleBlocking", LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = false }), LogLevel.Verbose);
                return false;
            }

            bool tisReadRuleBlocking = true;
            foreach (FTIS tis in properties.UsesTIS)
            {
                // Contains is a substring test on the string, so any EnableParameter that includes
                // the id as text takes this branch. Entries in this branch need only
                // IsTISSupported. Entries that name other enable parameters must pass
                // IsTISSupportedAndEnabled instead.
                if (String.IsNullOrWhiteSpace(tis.EnableParameter) || tis.EnableParameter.Contains(id))
                {
                    if (IsTISSupported(tis))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "ReadRuleTISBlocking", LogClassName, methodName), LogLevel.Verbose);
                        tisReadRuleBlocking = false;
                    }
                }
                else if (IsTISSupportedAndEnabled(tis))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "ReadRuleTISSupportedAndEnabled", LogClassName, methodName), LogLevel.Verbose);
                    tisReadRuleBlocking = false;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = tisReadRuleBlocking }), LogLevel.Verbose);
            return tisReadRuleBlocking;
        }

        /// <summary>
        /// Returns true when ControlTIS names an EnableParameter and that TIS is not supported, or
        /// when the user-selectable parameter reads successfully with a value of 0. It returns
        /// false when there is no ControlTIS or no user-selectable parameter, when the read fails,
        /// or when the value is anything other than 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool IsControlTISWriteBlocking(string id)
        {
            const string methodName = nameof(IsControlTISWriteBlocking);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(id), Value = id, Type = nameof(String)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            TELMERIOParameterProperties properties = (TELMERIOParameterProperties)GetProperties(id);
            // The null-conditional covers both a null properties object and a null ControlTIS. A
            // properties object of the wrong type still throws from the cast, and that exception
            // is not caught here.
            if (properties?.ControlTIS == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "ControlTISBlockingFailed", LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = false }), LogLevel.Verbose);
                return false;
            }
            if (!String.IsNullOrEmpty(properties.ControlTIS.EnableParameter) && !IsTISSupported(properties.ControlTIS))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "ControlTISBlockingFailed", LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = false }), LogLevel.Verbose);
                return true;
            }

            bool controlTisWriteBlocking = false;
            if (!String.IsNullOrEmpty(properties.ControlTIS.UserSelectableParameter))
            {
                IParameter parameter = Read(properties.ControlTIS.UserSelectableParameter, ReadWriteFlags.MetaData, true);
                // Traced: a successful read with raw value 0 blocks the write. A value of 1, or a
                // failed or null read, leaves it allowed.
                if (parameter != null && parameter.ReadStatus?.Status == Status.Success && parameter.RawValue.ValueAs<int>() == 0)//0 = disable
                {
                    controlTisWriteBlocking = true;
                }
            }

            // This return writes no completion log entry, unlike the early returns above.
            return controlTisWriteBlocking;
        }

        /// <summary>
        /// Walks properties.Rules in order and stops at the first rule that blocks, writing its Id
        /// into blockingRule. Rule ids for which GetRule returns null are skipped. Missing
        /// properties, a null rule list, or an exception, which is logged, all give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsServiceReadRulesBlocking(string id, ref string blockingRule)
        {
            const string methodName = nameof(IsServiceReadRulesBlocking);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(id), Value = id, Type = nameof(String)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName, arguments), LogLevel.Verbose);
            }

            bool serviceReadRulesBlocking = false;
            try
            {
                TELMERIOParameterProperties properties = (TELMERIOParameterProperties)GetProperties(id);
                if (properties == null || properties.Rules == null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = serviceReadRulesBlocking }), LogLevel.Verbose);
                    return serviceReadRulesBlocking;
                }

                //We need to figure out what rules are to be checked now
                foreach (string ruleId in properties.Rules)
                {
                    IRule rule = GetRule(ruleId);

                    if (rule != null)
                    {
                        // Only SimpleRules whose access type is All or Service are evaluated here.
                        // Service-only rules of other types pass through without blocking.
                        if (rule.RuleAccessType == Common.RuleAccessType.All || rule.RuleAccessType == Common.RuleAccessType.Service)
                        {
                            if (rule.Type == RuleType.SimpleRule)
                            {
                                string error = "";
                                // EvaluateSimpleRule is called with the Service flag. A false
                                // result means this rule does not block, so the loop moves on to
                                // the next rule. A true result makes this rule the blocking one.
                                // The error text it fills in is discarded.
                                if (!EvaluateSimpleRule((SimpleRule)rule, ReadWriteFlags.Service, ref error))
                                {
                                    continue;
                                }
                                blockingRule = rule.Id;
                                serviceReadRulesBlocking = true;
                                break;
                            }
                        }
                    }

                    // This test is separate from the one above. Only a ParameterActionRule with
                    // access type All blocks, while a Service-only ParameterActionRule does not.
                    if (rule != null && rule.RuleAccessType == Common.RuleAccessType.All && rule.Type == RuleType.ParameterActionRule)
                    {
                        //We don't want to read the parameter but we are also not going to write it since that would mean we would read it.
                        //Action rules are UI typically.
                        blockingRule = rule.Id;
                        serviceReadRulesBlocking = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, MessageType.Exception, LogClassName, methodName, exception: ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = "Boolean", Value = serviceReadRulesBlocking }), LogLevel.Verbose);
            return serviceReadRulesBlocking;
        }
        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads "RTCTIS01_EnableTIS" as metadata and returns true only when its dirty value, taken
        /// as a double, equals exactly 1. If the read returns null or does not succeed, the default
        /// of 1 applies and the result is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ISRTCTISEnabled()
        {
            const string methodName = nameof(ISRTCTISEnabled);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Start, LogClassName, methodName), LogLevel.Verbose);
            }

            IParameter enableTISParameter = Read("RTCTIS01_EnableTIS", ReadWriteFlags.MetaData, true);
            // Default used when the read fails, so an unreadable setting counts as enabled.
            double isTISEnable = 1;

            if (enableTISParameter != null && enableTISParameter.ReadStatus.Status == Status.Success)
            {
                // GetDirtyValue is given the parameter cast to Parameter. Any other IParameter
                // implementation would throw InvalidCastException here.
                isTISEnable = GetDirtyValue((Parameter)enableTISParameter).ValueAs<double>();
            }

            bool retVal;
            // An exact comparison: 0 or 2 gives false, 1 gives true, and a value such as 0.999
            // also gives false.
            if (isTISEnable == 1)
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, MessageType.Complete, LogClassName, methodName, returnValue: new ReturnValue() { Type = nameof(Boolean), Value = retVal }), LogLevel.Verbose);
            return retVal;
        }
        #endregion
    }
}
