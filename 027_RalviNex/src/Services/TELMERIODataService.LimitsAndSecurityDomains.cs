using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Common;
using Common.Models;
using EltaNia.Services;
using BaseServices.Models;
using RalviNex.Models;
using MetadataServices.Models;

namespace RalviNex.Services
{
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService
    {
        #region GetMinLimit & GetMaxLimit Overloads
        /// <summary>
        /// Gets the upper limit of a given parameter. The limit should evaluate to a constant value.
        /// If more than one upper limit exists for the parameter the smallest limit is returned 
        /// </summary>
        /// <param name="pID">ID of the Parameter for which smallest constant, parameter or expression upper limit is required.</param>
        /// <param name="upperLimitBlockingParameter">LimitRule out passed Parameter.</param>
        /// <param name="maxLimitValue">Return the value of the maximum limit value</param>
        /// <returns>Returns the limit rule with the smallest upper limit value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LimitRule getUpperrLimit(string pID, ref IParameter upperLimitBlockingParameter, ref double maxLimitValue)
        {
            string methodName = "getUpperrLimit";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "pID", Value = pID, Type = typeof(string).ToString()},
                    new Argument {Name = "upperLimitBlockingParameter", Value = upperLimitBlockingParameter, Type = typeof(IParameter).ToString()},
                    new Argument {Name = "maxLimitValue", Value = maxLimitValue, Type = typeof(double).ToString()}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }
            // Stays null when there are no upper-limit rules; maxLimitValue is then left as the
            // caller passed it.
            LimitRule maxLimitRule = null;
            try
            {
                List<LimitRule> limitRules = GetLimitRules(pID);
                bool firstUpperLimit = true;
                foreach (LimitRule ruleLimit in limitRules)
                {
                    if (ruleLimit.LimitType == LimitType.UPPER_LIMIT)
                    {
                        LimitRule limitRule = new LimitRule
                        {
                            Id = ruleLimit.Id,
                            LimitType = LimitType.UPPER_LIMIT,
                            Operand = ruleLimit.Operand
                        };
                        // Get Upper limit as a valid double
                        double upperlimit;
                        // An empty constant operand skips this branch and falls into the
                        // expression branch, where Split yields a single operand and operands[1]
                        // throws; that exception is caught inside getLimitExpressionResult, so the
                        // rule is skipped.
                        if ((ruleLimit.OperandType == RuleOperandType.CONSTANT) && (ruleLimit.Operand != ""))
                        {
                            // An operand that does not parse is skipped, so it never competes
                            // as a real upper limit.
                            if (!double.TryParse(ruleLimit.Operand, out upperlimit)) continue;
                            limitRule.OperandType = RuleOperandType.CONSTANT;
                        }
                        else if (ruleLimit.OperandType == RuleOperandType.PARAMETER)
                        {
                            IParameter operandParameter = Read(ruleLimit.Operand, ReadWriteFlags.CHECK_LIMITS, true);
                            upperlimit = operandParameter.RawValueAs<double>();
                            limitRule.OperandType = RuleOperandType.PARAMETER;
                            // This is overwritten by each PARAMETER rule in list order, so it
                            // holds the last parameter operand read, which need not be the operand
                            // of the rule returned.
                            upperLimitBlockingParameter = operandParameter;
                        }
                        else
                        {
                            var str = ruleLimit.Operand;
                            upperlimit = getLimitExpressionResult(str);
                            if (double.IsNaN(upperlimit)) continue;
                            limitRule.OperandType = RuleOperandType.EXPRESSION;
                        }
                        // The first upper limit seeds the minimum instead of a starting value such
                        // as double.MaxValue, so any first value, even 0 or -1, becomes the
                        // baseline. Example: limits 10, 4, 7 give 10, then 4, and 4 is kept.
                        if (firstUpperLimit)
                        {
                            maxLimitValue = upperlimit;
                            maxLimitRule = limitRule;
                            firstUpperLimit = false;
                        }
                        // The comparison is strict, so between equal limits the earlier rule is
                        // kept. A NaN expression result is skipped above, so it never becomes
                        // the seed.
                        if (upperlimit < maxLimitValue)
                        {
                            maxLimitValue = upperlimit;
                            maxLimitRule = limitRule;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading an operand is only logged; the best rule found before
                // the failure is still returned, with maxLimitValue matching it.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, CATCH, LogClassName, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(LimitRule).ToString(), Value = maxLimitRule }), Applications.Core.LogLevel.CONFIG);
            return maxLimitRule;
        }

        /// <summary>
        /// Gets the Minimum limit of a given parameter. The limit should evaluate to a constant value.
        /// If more than one lower limit exists for the parameter the biggest limit is returned 
        /// </summary>
        /// <param name="pID">ID of the Parameter for which biggest constant, parameter or expression lower limit is required.</param>
        /// <param name="blockingParameter">LimitRule out passed Parameter.</param>
        /// <param name="MinLimitValue">Return the value of the minimum limit value</param>
        /// <returns>Returns the limit rule with the biggest lower limit value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LimitRule getLowerLimit(string pID, ref IParameter blockingParameter, ref double MinLimitValue)
        {
            string methodName = "getLowerLimit";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "pID", Value = pID, Type = typeof(string).ToString()},
                    new Argument {Name = "blockingParameter", Value = blockingParameter, Type = typeof(IParameter).ToString()},
                    new Argument {Name = "MinLimitValue", Value = MinLimitValue, Type = typeof(double).ToString()}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }
            LimitRule minLimitRule = null;
            // Unlike getUpperrLimit, this clears the caller's blocking parameter first, so it is
            // null when no PARAMETER lower limit exists.
            blockingParameter = null;
            try
            {
                List<LimitRule> limitRules = GetLimitRules(pID);
                bool firstLowerLimit = true;
                foreach (LimitRule ruleLimit in limitRules)
                {
                    if (ruleLimit.LimitType == LimitType.LOWER_LIMIT)
                    {
                        LimitRule limitRule = new LimitRule
                        {
                            Id = ruleLimit.Id,
                            LimitType = LimitType.LOWER_LIMIT,
                            Operand = ruleLimit.Operand
                        };
                        // Get Lower limit as a valid double
                        double lowerlimit;
                        if ((ruleLimit.OperandType == RuleOperandType.CONSTANT) && (ruleLimit.Operand != ""))
                        {
                            // An operand that does not parse is skipped, so it never competes
                            // as a real lower limit.
                            if (!double.TryParse(ruleLimit.Operand, out lowerlimit)) continue;
                            limitRule.OperandType = RuleOperandType.CONSTANT;
                        }
                        else if (ruleLimit.OperandType == RuleOperandType.PARAMETER)
                        {
                            IParameter operandParameter = Read(ruleLimit.Operand, ReadWriteFlags.CHECK_LIMITS, true);
                            lowerlimit = operandParameter.RawValueAs<double>();
                            limitRule.OperandType = RuleOperandType.PARAMETER;
                            // When several PARAMETER rules exist, this holds the last one read,
                            // not necessarily the operand of the winning rule.
                            blockingParameter = operandParameter;
                        }
                        else
                        {
                            var str = ruleLimit.Operand;
                            lowerlimit = getLimitExpressionResult(str);
                            if (double.IsNaN(lowerlimit)) continue;
                            limitRule.OperandType = RuleOperandType.EXPRESSION;
                        }
                        // The first lower limit seeds the maximum. Example: limits -5, 2, 0 give
                        // -5, then 2, and 2 is kept.
                        if (firstLowerLimit)
                        {
                            MinLimitValue = lowerlimit;
                            minLimitRule = limitRule;
                            firstLowerLimit = false;
                        }
                        // The comparison is strict, so the earliest of equal lower limits is kept.
                        if (lowerlimit > MinLimitValue)
                        {
                            MinLimitValue = lowerlimit;
                            minLimitRule = limitRule;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A partial result survives an exception: the rule chosen so far is returned
                // together with MinLimitValue.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, CATCH, LogClassName, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(LimitRule).ToString(), Value = minLimitRule }), Applications.Core.LogLevel.CONFIG);
            return minLimitRule;
        }

        /// <summary>
        /// Gets the resultant value of the expression operand in Min/Max limits.
        /// </summary>
        /// <param name="operandExpression">Expression of two parameter IDs joined by one of the operators +, -, * or /.</param>
        /// <returns>Returns the value from evaluated expression.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double getLimitExpressionResult(string operandExpression)
        {
            string methodName = "getLimitExpressionResult";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "operandExpression", Value = operandExpression, Type = typeof(string).ToString()}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }
            // NaN is returned both when the expression fails to evaluate and when it contains no
            // known operator, so callers can tell it apart from a genuine limit.
            double resultantLimt = double.NaN;
            try
            {
                char[] mathOperators = new char[] { '+', '-', '/', '*' };
                // Split cuts at every operator, so only the first two operands are used. Example:
                // "A+B-C" gives "A", "B", "C", and the result is A+B with C ignored. A leading '-'
                // produces an empty first operand.
                string[] operands = operandExpression.Split(mathOperators);
                IParameter IPoperand1 = this.Read(operands[0], ReadWriteFlags.CHECK_LIMITS, true);
                IParameter IPoperand2 = this.Read(operands[1], ReadWriteFlags.CHECK_LIMITS, true);
                double operand1 = base.GetEffectiveValueAs<double>(IPoperand1);
                double operand2 = base.GetEffectiveValueAs<double>(IPoperand2);
                {
                    // The operator applied is the first one in the string, which matches the split
                    // between operands[0] and operands[1]. If no operator is present, IndexOfAny
                    // returns -1 and ElementAt throws, and the exception is caught and logged.
                    switch (operandExpression.ElementAt(operandExpression.IndexOfAny(mathOperators)))
                    {
                        case '+':
                            resultantLimt = operand1 + operand2;
                            break;
                        case '-':
                            resultantLimt = operand1 - operand2;
                            break;
                        case '*':
                            resultantLimt = operand1 * operand2;
                            break;
                        case '/':
                            // This is double division, so a zero divisor gives infinity or NaN
                            // instead of throwing.
                            resultantLimt = operand1 / operand2;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, CATCH, LogClassName, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(double).ToString(), Value = resultantLimt }), Applications.Core.LogLevel.CONFIG);
            return resultantLimt;
        }
        #endregion

        #region Authorized Access Methods

        /// <summary>
        /// Returns list of limit rules applied to a given parameter. Completely over writing the default DataService 
        /// Function, to return only limit rules whose access type is 'Authorized Only' or 'Always'.
        /// </summary>
        /// <param name="paramId">Parameter Id of MetaData service for which limit rules are to be gathered</param>
        /// <returns>List of Limit Rules</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<LimitRule> GetLimitRules(string paramId)
        {
            string methodName = "GetLimitRules";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "paramId", Value = paramId, Type = typeof(string).ToString()}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }
            List<LimitRule> limitRules = new List<LimitRule>();
            try
            {

                // The double cast through object compiles for any type, but it throws
                // InvalidCastException at run time when the properties are not TELMERIO ones; that
                // exception is caught below and an empty list is returned.
                TELMERIOParameterProperties properties = (TELMERIOParameterProperties)(object)(base.GetProperties(paramId));
                if ((null != properties) && (null != properties.Rules) && (properties.Rules.Count > 0))
                {
                    foreach (var rule in properties.Rules)
                    {
                        var ruleObj = this.GetRule(rule);
                        // Only rules with access type AUTHORIZED_ONLY or ALWAYS are kept; rules
                        // that GetRule cannot resolve, or that have any other access type, are
                        // silently dropped.
                        if (null != ruleObj && (ruleObj.RuleAccessType == RuleAccessType.AUTHORIZED_ONLY || ruleObj.RuleAccessType == RuleAccessType.ALWAYS))
                        {
                            if (ruleObj.Type == RuleType.LIMITS)
                            {
                                // The cast relies on every rule of type LIMITS being a LimitRule.
                                // If one is not, the exception is caught and the rules gathered so
                                // far are returned.
                                limitRules.Add((LimitRule)ruleObj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, CATCH, LogClassName, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(List<LimitRule>).ToString(), Value = limitRules }), Applications.Core.LogLevel.CONFIG);
            // This never returns null; on a missing parameter or any failure the list is empty or
            // partial, so the min/max callers then find no rule.
            return limitRules;
        }
        #endregion
        #region Security

        /// <summary>
        /// Returns true only when the domain appears in the enabled-password list; a null list
        /// counts as not enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsEnabled(SecurityDomain passwordType)
        {
            string methodName = "IsEnabled";

            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = typeof(SecurityDomain).ToString()},
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }

            bool bIsEnabled = false;

            List<SecurityDomain> lstEnabled = base.GetEnablePasswordList();
            if ((lstEnabled != null) && (lstEnabled.Contains(passwordType)))
            {
                bIsEnabled = true;
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(bool).ToString(), Value = bIsEnabled }), Applications.Core.LogLevel.CONFIG);

            return bIsEnabled;
        }


        /// <summary>
        /// A domain is valid only when it is enabled and not locked. If either list is null, the
        /// result is false even for an enabled domain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsValid(SecurityDomain passwordType)
        {
            string methodName = "IsValid";
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = typeof(SecurityDomain).ToString()},
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }
            bool bIsEnabled = false;

            List<SecurityDomain> enabledSecurityDomains = base.GetEnablePasswordList();
            List<SecurityDomain> lockedSecurityDomains = base.GetLockedToolSecurityDomains();

            if ((enabledSecurityDomains != null) && (lockedSecurityDomains != null) && (enabledSecurityDomains.Contains(passwordType) && !(lockedSecurityDomains.Contains(passwordType))))
            {
                bIsEnabled = true;
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(bool).ToString(), Value = bIsEnabled }), Applications.Core.LogLevel.CONFIG);
            return bIsEnabled;
        }


        /// <summary>
        /// This is the plain negation of IsEnabled and ignores whether the domain is locked, so a
        /// locked domain can be neither disabled nor valid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsDisabled(SecurityDomain passwordType)
        {
            string methodName = "IsDisabled";

            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.CONFIG))
            {
                var logList = new List<Argument>
                {
                    new Argument {Name = "passwordType", Value = passwordType, Type = typeof(SecurityDomain).ToString()},
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, ENTRY, LogClassName, methodName, logList), Applications.Core.LogLevel.CONFIG);
            }

            bool bIsDisabled = false;
            if (!IsEnabled(passwordType))
            {
                bIsDisabled = true;
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.CONFIG, EXIT, LogClassName, methodName, null, new ReturnValue { Type = typeof(bool).ToString(), Value = bIsDisabled }), Applications.Core.LogLevel.CONFIG);

            return bIsDisabled;
        }
        #endregion
    }
}
