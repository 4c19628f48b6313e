/*
 * Decides whether a complex rule blocks an action by reading related device parameters through the
 * data service and comparing their values. Evaluate picks one private check per known rule ID, and
 * each check returns either a security block tagged with the rule's ID or a non-blocking result.
 * Most checks first confirm with CheckIfParameterExits that a companion parameter reads
 * successfully. They then read the rule's own parameter and the companion as doubles. An exception
 * that reaches Evaluate is logged and yields a non-blocking result, as does any rule ID with no
 * matching branch.
 */
using System;
using Common;
using Common.Models;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Models;
using EltaNia.Models.Rules;
using EltaNia.Models.Helper;

namespace RalviNex.Rules
{
    /// <summary>
    /// Builds on the helper ComplexRuleEvaluator, using its inherited _dataService and its
    /// ReadParameterAsDouble and GetParameterValueAsRawValueOrDesiredValue helpers.
    /// </summary>
    public class TELMERIOComplexRuleEvaluator : EltaNia.Models.Helper.ComplexRuleEvaluator
    {
        public TELMERIOComplexRuleEvaluator(IDataService dataService) : base(dataService)
        {
        }

        /// <summary>
        /// Rule IDs are matched as exact strings, so an ID outside the eight listed falls through
        /// to the non-blocking result at the end.
        /// </summary>
        public override RuleEvaluationResult Evaluate(ComplexRule rule, ReadWriteFlags flags)
        {
            try
            {
                if (rule.Id.Equals("2058"))
                {
                    return ApMode(rule, flags);
                }
                else if (rule.Id.Equals("2062"))
                {
                    return HighFanSpeedfan(rule, flags);
                }
                else if (rule.Id.Equals("2068"))
                {
                    return WriteMode(rule, flags);
                }
                else if (rule.Id.Equals("2072"))
                {
                    return OneShotSelection(rule, flags);
                }
                else if (rule.Id.Equals("2074"))
                {
                    return HighFanSpeedValue(rule, flags);
                }
                else if (rule.Id.Equals("2076"))
                {
                    return BeltelorOrTELMERIOMultiLayerSecurityModeActive(rule, flags);
                }
                else if (rule.Id.Equals("2136"))
                {
                    return MultiLayerSecurityModeActive(rule, flags);
                }
                else if (rule.Id.Equals("2164"))
                {
                    return OTISSL2ProjectMasterPT38130MMLPModeActive(rule, flags);
                }
            }
            catch (Exception ex)
            {
                // Swallowing the exception here means a failed read or cast never blocks; the
                // caller only sees IsBlocking = false.
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }

            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Blocks only when both parameter 53672449 and the second security parameter read
        /// successfully and both equal 0. If either read fails, the result is non-blocking.
        /// </summary>
        private RuleEvaluationResult MultiLayerSecurityModeActive(ComplexRule rule, ReadWriteFlags flags)
        {
            if (CheckIfParameterExits("53672449", flags) && CheckIfParameterExits("<second-security-parameter-id>", flags))
            {
                // Either of the two parameters can own the rule; whichever one does is read
                // through the rule, and the other is read by its ID. The test is symmetric, so
                // values 0 and 0 block while 0 and 1 do not.
                if (rule.ParameterId == "53672449")
                {
                    var IGVC_Unlocked = base.ReadParameterAsDouble(rule, flags);
                    var OEN_Manufacturing = base.ReadParameterAsDouble("<second-security-parameter-id>", flags);

                    if ((IGVC_Unlocked == 0) && (OEN_Manufacturing == 0))
                    {
                        return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                    }
                }
                else
                {
                    var IGVC_Unlocked = base.ReadParameterAsDouble("53672449", flags);
                    var OEN_Manufacturing = base.ReadParameterAsDouble(rule, flags);

                    if ((IGVC_Unlocked == 0) && (OEN_Manufacturing == 0))
                    {
                        return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                    }
                }
            }
  
            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Blocks when the rule's own value is 0 and parameter 16855298 is exactly 1. For example,
        /// 0 and 2 does not block, and 1 and 1 does not block.
        /// </summary>
        private RuleEvaluationResult OTISSL2ProjectMasterPT38130MMLPModeActive(ComplexRule rule, ReadWriteFlags flags)
        {
            if (CheckIfParameterExits("16855298", flags))
            {
                var MasterLock = base.ReadParameterAsDouble(rule, flags);
                var TELMERIO_SL2__Master__Lock__PT_38130_MMLP_ = base.ReadParameterAsDouble("16855298", flags);

                if ((MasterLock == 0) && (TELMERIO_SL2__Master__Lock__PT_38130_MMLP_ == 1))
                {
                    return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                }
            }

            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Unlike the other checks, this one blocks by default and returns non-blocking only when
        /// one of two conditions holds. Either the first parameter's value is 1, or the first
        /// element of the second parameter's element list is 128. A parameter that is absent or
        /// failed to read contributes 0, so it cannot unblock.
        /// </summary>
        private RuleEvaluationResult BeltelorOrTELMERIOMultiLayerSecurityModeActive(ComplexRule rule, ReadWriteFlags flags)
        {
            double OEN_Manufacturing = 0;
            double TELMERIO_MIK_nmbr = 0;

            IParameter Beltelor_MLS = _dataService.Read("276862754", flags, true);
            IParameter TELMERIO_MLS = _dataService.Read("276862753", flags, true);

            // If neither parameter can be read at all, the rule does not apply.
            if ((Beltelor_MLS == null) && (TELMERIO_MLS == null))
            {
                return new RuleEvaluationResult { IsBlocking = false };
            }
            // Both parameters exist but neither read succeeded, which is also treated as not
            // applicable.
            if ((Beltelor_MLS != null && Beltelor_MLS.ReadStatus.Status != Common.Status.Success) && (TELMERIO_MLS != null && TELMERIO_MLS.ReadStatus.Status != Common.Status.Success))
            {
                return new RuleEvaluationResult { IsBlocking = false };
            }

            if (Beltelor_MLS != null && Beltelor_MLS.ReadStatus.Status == Common.Status.Success)
            {
                OEN_Manufacturing = base.GetParameterValueAsRawValueOrDesiredValue(Beltelor_MLS);
            }
            if (TELMERIO_MLS != null && TELMERIO_MLS.ReadStatus.Status == Common.Status.Success)
            {
                // The element list is only consulted when it is non-null. An empty list ends the
                // check as non-blocking before element 0 is indexed.
                if ((TELMERIO_MLS?.RawValue?.Elements) != null)
                {
                    if (TELMERIO_MLS.RawValue.Elements.Count == 0)
                    {
                        return new RuleEvaluationResult { IsBlocking = false };
                    }
                    TELMERIO_MIK_nmbr = base.GetParameterValueAsRawValueOrDesiredValue(TELMERIO_MLS.RawValue.Elements[0].Value as IParameter);
                }
            }

            // Worked example: a first value of 0 with a list element of 128 is non-blocking, 1
            // with 0 is non-blocking, and 0 with 0 falls through to the block.
            if (TELMERIO_MIK_nmbr == 128 || OEN_Manufacturing == 1)
            {
                return new RuleEvaluationResult { IsBlocking = false };
            }

            return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
        }

        /// <summary>
        /// Blocks when the limit value is strictly less than the sum of the other two values. For
        /// example, a limit of 100 against 60 + 50 = 110 blocks, while a limit of 110 does not.
        /// Exceptions are logged here and give a non-blocking result.
        /// </summary>
        private RuleEvaluationResult HighFanSpeedfan(ComplexRule rule, ReadWriteFlags flags)
        {
            if (CheckIfParameterExits("<limit-parameter-id>", flags) && CheckIfParameterExits("<first-parameter-id>", flags) && CheckIfParameterExits("<first-parameter-id>", flags))
            {
                try
                {
                    double firstValue = 0;
                    double secondValue = 0;
                    double limitValue = 0;

                    // The roles of the three values depend on which parameter owns the rule, and
                    // the owning parameter is read through the rule. If ParameterId matches
                    // neither branch, all three values stay 0 and 0 < 0 is false, so nothing
                    // blocks.
                    if (rule.ParameterId == "<limit-parameter-id>")
                    {
                        firstValue = base.ReadParameterAsDouble("<first-parameter-id>", flags);
                        secondValue = base.ReadParameterAsDouble("<second-parameter-id>", flags);
                        limitValue = base.ReadParameterAsDouble(rule, flags);
                    }
                    else if (rule.ParameterId == "<alternate-second-parameter-id>")
                    {
                        limitValue = base.ReadParameterAsDouble("<limit-parameter-id>", flags);
                        secondValue = base.ReadParameterAsDouble("<first-parameter-id>", flags);
                        firstValue = base.ReadParameterAsDouble(rule, flags);
                    }

                    double sum = firstValue + secondValue;
                    if (limitValue < sum)
                    {
                        return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                    }
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.Log(ex, LogLevel.Error);
                }
            }

            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Blocks when the rule's own value is 0 and parameter 67109376 equals exactly 1. Any other
        /// combination passes.
        /// </summary>
        private RuleEvaluationResult HighFanSpeedValue(ComplexRule rule, ReadWriteFlags flags)
        {
            if (CheckIfParameterExits("67109376", flags))
            {
                var OEN_Manufacturing = base.ReadParameterAsDouble(rule, flags);
                var Manual_Override_TELMERIO_SL2___PT_36086_ = base.ReadParameterAsDouble("67109376", flags);
                if ((OEN_Manufacturing == 0) && (Manual_Override_TELMERIO_SL2___PT_36086_ == 1))
                {
                    return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                }
            }

            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Returns true only when the read returns a parameter whose status is Success. Each call
        /// performs its own read, and the callers then read the same parameter again for its value.
        /// </summary>
        private bool CheckIfParameterExits(string parameterId, ReadWriteFlags flags)
        {
            IParameter parameter = _dataService.Read(parameterId, flags, true);
            if (parameter != null && parameter.ReadStatus.Status == Common.Status.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocks when the rule's own value is 1 and parameter 134217728 is anything other than 0.
        /// For example, 1 and 3 blocks, while 0 and 3 does not.
        /// </summary>
        private RuleEvaluationResult OneShotSelection(ComplexRule rule, ReadWriteFlags flags)
        {
            if (CheckIfParameterExits("134217728", flags))
            {
                var OEN_Manufacturing = base.ReadParameterAsDouble(rule, flags);
                var Manual_Override_TELMERIO_SL2___PT_36086_ = base.ReadParameterAsDouble("134217728", flags);
                if ((OEN_Manufacturing == 1) && (Manual_Override_TELMERIO_SL2___PT_36086_ != 0))
                {
                    return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                }
            }

            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Same shape as OneShotSelection, with parameter 268435456 as the companion: the rule's
        /// value must be 1 and the companion must be nonzero to block.
        /// </summary>
        private RuleEvaluationResult WriteMode(ComplexRule rule, ReadWriteFlags flags)
        {
            if (CheckIfParameterExits("268435456", flags))
            {
                var Manual_Enable_Min_Max = base.ReadParameterAsDouble(rule, flags);
                var Manual_Override_TELMERIO_SL2___PT_36086_ = base.ReadParameterAsDouble("268435456", flags);
                if ((Manual_Enable_Min_Max == 1) && (Manual_Override_TELMERIO_SL2___PT_36086_ != 0))
                {
                    return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                }
            }

            return new RuleEvaluationResult { IsBlocking = false };
        }

        /// <summary>
        /// Reads the rule's own parameter and inspects the first element of its element list. A
        /// value of 0 blocks and any other value passes.
        /// </summary>
        private RuleEvaluationResult ApMode(ComplexRule rule, ReadWriteFlags flags)
        {
            if (!string.IsNullOrEmpty(rule.ParameterId))
            {
                IParameter parameter = _dataService.Read(rule.ParameterId, flags, true);
                // A parameter that cannot be read or has no element list is treated as not
                // applicable rather than blocking.
                if (parameter == null || parameter.RawValue.Elements ==null)
                {
                    return new RuleEvaluationResult { IsBlocking = false };
                }
                int hasUnsavedValue;
                // A pending unsaved value takes precedence over the stored raw value, so the check
                // sees an edit before it is written.
                if((parameter.RawValue.Elements[0].Value as IParameter).HasUnsavedValue)
                {
                    hasUnsavedValue = (parameter.RawValue.Elements[0].Value as IParameter).UnsavedValueAs<int>();
                }
                else
                {
                    hasUnsavedValue = (parameter.RawValue.Elements[0].Value as IParameter).RawValueAs<int>();
                }

                if (hasUnsavedValue == 0)
                {
                    return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
                }
                return new RuleEvaluationResult { IsBlocking = false };
            }

            // A rule with a null or empty ParameterId blocks, which is the reverse of the
            // missing-parameter case above.
            return new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = Common.BlockingRuleType.Security, BlockingRuleID = rule.Id };
        }
    }
}
