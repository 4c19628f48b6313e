/*
 * Customizes the FnP service for TELMERIO parameters: it decides whether an element can be read
 * and written, validates proposed values against limit rules, refreshes dependent parameters and
 * builds the tooltip shown when a value is blocked. UpdateReadWriteStatus asks the data service
 * for read and write rule results. When the element ends up read-only, it calls GetTooltip, which
 * tries predefined tooltips, then limit tooltips, then a string-length tooltip, and finally
 * BuildDynamicToolTip, returning the first one that applies. Limit tooltips are put together by
 * BuildLimitRuleToolTip from a header, an optional operand description and a limit value that
 * GetFormattedLimitValueForTooltip converts and formats. ValidateLimitRules runs the inherited
 * rule check first and consults the TELMERIO range rules only when that check does not block. Most
 * methods log entry and exit through MsgLogger, and several catch and log exceptions instead of
 * letting them escape.
 */
using System.Collections.Generic;
using System.Text;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Models.Rules;
using EltaNia.Services;
using CyveVo.Services;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using RalviNex.Models;
using System;
using System.Linq;

namespace RalviNex.Services
{
    /// <summary>
    /// Several methods cast _dataService with "as" to IOTISDataService or TELMERIODataService, so
    /// the data service supplied must be usable as those types for read/write status and limit
    /// validation to work.
    /// </summary>
    public class TELMERIOFnPService : FnPService
    {
        /// <summary>The feature type a report of this feature is asked for by (ReportGeneratorServiceFactory).</summary>
        public const string FEATURETYPE = "FNPDashBoardViewModel";

        #region Private Variables

        /// <summary>
        /// Context Information for Logging
        /// </summary>
        private string _objectType;

        #endregion Private Variables

        #region Constructors

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public TELMERIOFnPService(IDataService dataService,
            MetadataServices.Metadata.IMetadataService metadataService,
            OTISMLSService mlsService)
            : base(dataService, metadataService)
        {
            // Fixes the logging context to the class name for the lifetime of the instance.
            _objectType = nameof(TELMERIOFnPService);
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// This is an over-ridden methods
        /// </summary>
        /// <param name="element"></param>         
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void UpdateReadWriteStatus(FnPElement element)
        {
            // Works out two flags and passes them, with a tooltip, to SetReadWriteStatus. Read
            // access needs a finished read (Complete or Failed) that no read rule blocks. Write
            // access is denied whenever a write rule blocks or the element is not Adjustable. For
            // example, a completed read with no blocking read rule, but a blocking EnableRule
            // write rule on an element that cannot expand, ends up read-only with no read access.
            string logHeader = nameof(UpdateReadWriteStatus);
            // The entry message and its argument list are built only when entry/exit logging is
            // enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(FnPElement) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            // Check for Read and Write Rules that may block the import.
            RuleEvaluationResult writeResult = (_dataService as IOTISDataService).CheckWriteRules(element.Parameter.ID);
            // Both rule sets are evaluated by parameter ID before the read status is looked at,
            // because the write result feeds both the read-access decision and the read-only flag.
            BlockingRuleType writeBlockingRuleType = writeResult.BlockingRuleType;
            RuleEvaluationResult readResult = (_dataService as IOTISDataService).CheckReadRules(element.Parameter.ID);

            bool hasReadAccess = true;
            // Any read status other than Complete or Failed means no read access, whatever the
            // rules say.
            if (element.Parameter.ReadStatus.Status == Status.Complete || element.Parameter.ReadStatus.Status == Status.Failed)
            {
                if (readResult.IsBlocking)
                {
                    hasReadAccess = false;
                }
                else if (writeResult.IsBlocking && writeBlockingRuleType == BlockingRuleType.EnableRule && !element.CanExpand)
                {
                    hasReadAccess = false;
                }
            }
            else
            {
                hasReadAccess = false;
            }

            // Read-only is decided independently of read access, so an element can be readable and
            // read-only, or not read-only while lacking read access.
            bool readOnly = writeResult.IsBlocking || !element.Adjustable;

            string toolTip = string.Empty;
            // The tooltip is computed only for read-only elements; writable ones are given an
            // empty string.
            if (readOnly)
            {
                toolTip = GetTooltip(element, writeResult);
            }

            SetReadWriteStatus(element, readOnly, hasReadAccess, toolTip);
            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, null, null), LogLevel.MethodEntryExitMsg);
        }

        /// <summary>
        /// This method is used to refresh all the impacted paramter placed in Impacted Parameter Property.
        /// </summary>
        /// <param name="element">Active FnP Element</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void RefreshImpactedParameters(FnPElement element)
        {
            // Refreshes each parameter ID listed in the element's impactedParameters, in list
            // order, by looking up its FnP element metadata and refreshing that item. An ID that
            // appears twice is refreshed twice.
            string logHeader = nameof(RefreshImpactedParameters);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(FnPElement) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            // Only TELMERIO property objects carry impacted parameters. Other property types
            // refresh nothing.
            TELMERIOParameterProperties properties = element.Parameter.Properties as TELMERIOParameterProperties;
            // Nothing is refreshed when the properties are not TELMERIOParameterProperties, when
            // the list is null, or when it is empty.
            if (properties != null && properties.impactedParameters != null)
            {
                foreach (string id in properties.impactedParameters)
                {
                    RefreshFnPItem(GetFnPElementMetadata(id));
                }
            }

            // Log Method Exit
            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, null, null), LogLevel.MethodEntryExitMsg);
        }

        /// <summary>
        /// This is an over-ridden method. 
        /// </summary>
        /// <param name="fnpItem"></param>
        /// <param name="proposedValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override RuleEvaluationResult ValidateLimitRules(IFnPElement fnpItem, string proposedValue)
        {
            // Returns the first blocking result from two stages: the inherited rule check, then
            // the TELMERIO range rules keyed by parameter ID, which run only if the first stage
            // did not block. When neither stage blocks, the TELMERIO stage's result is the one
            // returned.
            string logHeader = nameof(ValidateLimitRules);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(fnpItem), Value = fnpItem, Type = nameof(IFnPElement) },
                new Argument() { Name = nameof(proposedValue), Value = proposedValue, Type = nameof(String) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            // Default result, returned if the inherited check throws before assigning. If only the
            // TELMERIO stage throws, the non-blocking result from the inherited check is returned
            // instead.
            RuleEvaluationResult ruleResult = new AcceleraRuleEvaluationResult();

            try
            {
                // Evaluate RefLib Rules
                ruleResult = base.ValidateLimitRules(fnpItem, proposedValue);
                
                // Evaluate TELMERIO Range Rules (TELMERIO created set of range rules since RefLib range rule use Major and Minor Revisions)
                if (!ruleResult.IsBlocking)
                {
                    // With a data service that is not a TELMERIODataService, the as-cast yields
                    // null, and the NullReferenceException this causes is caught and logged below.
                    ruleResult = (_dataService as TELMERIODataService).ValidateParameterLimitRules(fnpItem.Parameter.ID, proposedValue);
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged at error level and not rethrown, so callers always get a
                // result object back.
                string lMsg = Conversions.BuildLogMsg(LogLevel.ErrorMsg, ErrorMsgs.TELMERIO_Unhandled_Exception, _objectType, logHeader, null, null, exc);
                Common.MsgLogger.Instance.WriteLine(lMsg, LogLevel.ErrorMsg);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = ruleResult, Type = nameof(RuleEvaluationResult) }, null), LogLevel.MethodEntryExitMsg);

            return ruleResult;
        }

        /// <summary>
        /// This is an over-ridden methods
        /// </summary>
        /// <param name="element"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override string GetTooltip(IFnPElement element,
            RuleEvaluationResult result)
        {
            #region Variable Declarations

            // Tries four sources in a fixed order and returns the first that applies: predefined
            // tooltips (for non-adjustable elements or messages tied to a rule ID), limit-rule
            // tooltips, string-length tooltips, and finally a dynamic tooltip built from the
            // blocking rule's dependency parameter. Each check sets its out value to empty at its
            // start, so a value left by a check that failed does not carry over into the next.
            string logHeader = nameof(GetTooltip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) },
                new Argument() { Name = nameof(result), Value = result, Type = nameof(RuleEvaluationResult) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            string toolTip = "";

            #endregion Variable Declarations

            try
            {
                // Check for Predefined ToolTips (Dependent on parameter properties)
                if (CheckForPredefinedTooltips(element, result, out toolTip))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip, Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
                    return toolTip;
                }

                // Check for Limit ToolTips
                if (CheckForLimitToolTip(element, result, out toolTip))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip, Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
                    return toolTip;
                }

                if (CheckForStringLengthLimitToolTip(element, result, out toolTip))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip, Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
                    return toolTip;
                }

                // Build a Dynamic ToolTip based on a Blocking Rule
                toolTip = BuildDynamicToolTip(element, result);
            }
            catch (Exception exc)
            {
                // On an exception the error is logged, and the method returns whatever toolTip
                // held at that point, which may be empty.
                string lMsg = Conversions.BuildLogMsg(LogLevel.ErrorMsg, ErrorMsgs.TELMERIO_Unhandled_Exception, _objectType, logHeader, null, null, exc);
                Common.MsgLogger.Instance.WriteLine(lMsg, LogLevel.ErrorMsg);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip, Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
            return toolTip;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected string BuildDynamicToolTip(IFnPElement element,
            RuleEvaluationResult result)
        {
            // Starts with an information header and a line break. When the result's blocking rule
            // is a SimpleRule, it adds the state of that rule's dependency parameter: "Name:
            // Value" when its read completed, or the translated read-failed text when it failed.
            // For any other result type, rule type or read status, only the header and line break
            // are returned.
            string logHeader = nameof(BuildDynamicToolTip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) },
                    new Argument() { Name = nameof(result), Value = result, Type = nameof(RuleEvaluationResult) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            // Build Tooltip Header Information
            StringBuilder toolTip = new StringBuilder();
            toolTip.Append(GetTooltipHeader(element, TooltipHeaderType.Information));
            toolTip.Append(Environment.NewLine);
            ZenvivanRuleEvaluationResult acceleraRuleEval = result as ZenvivanRuleEvaluationResult;
            if(acceleraRuleEval != null)
            {
                SimpleRule blockingRule = acceleraRuleEval.BlockingRule as SimpleRule;
                if(blockingRule != null)
                {
                    // The dependency parameter is read with the LocalOnly flag; a null return adds
                    // nothing beyond the header.
                    IParameter ePar = _dataService.Read(blockingRule.DependencyParameterId, ReadWriteFlags.LocalOnly);
                    if (ePar != null && ePar.ReadStatus.Status == Status.Complete)
                    {
                        toolTip.Append(ePar.DisplayName + ": " + ePar.DisplayValue);
                    }
                    else if(ePar != null && ePar.ReadStatus.Status == Status.Failed)
                    {
                        if(!string.IsNullOrEmpty(ePar.DisplayName))
                        {
                            // The translated text is used as a format string, with the dependency
                            // parameter's display name as its single argument.
                            toolTip.Append(string.Format(_metadataService.TranslationMetadata.Get(TELMERIOConstants.FnPTooltipTextReadFailedParam),ePar.DisplayName)).ToString();
                        }
                        else
                        {
                            // Without a display name the header is discarded, and the tooltip
                            // becomes only the unformatted translated text.
                            toolTip.Clear().Append(_metadataService.TranslationMetadata.Get(TELMERIOConstants.FnPTooltipTextReadFailedParam)).ToString();
                        }
                    }
                }
            }
           

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip.ToString(), Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
            return toolTip.ToString();
        }

        /// <summary>
        /// Performs the same dependency lookup as BuildDynamicToolTip but returns true only when
        /// the blocking SimpleRule's dependency parameter is read locally with a Failed status. In
        /// every other case toolTip stays empty and false sends the caller on to its next check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected bool GetToolTipForDependencyParamterReadFailed(IFnPElement element, RuleEvaluationResult result, out string toolTip)
        {
            toolTip = "";
            // Build Tooltip Header Information
            StringBuilder ToolTip = new StringBuilder();
            ToolTip.Append(GetTooltipHeader(element, TooltipHeaderType.Information));
            ToolTip.Append(Environment.NewLine);
            ZenvivanRuleEvaluationResult acceleraRuleEval = result as ZenvivanRuleEvaluationResult;
            if (acceleraRuleEval != null)
            {
                SimpleRule blockingRule = acceleraRuleEval.BlockingRule as SimpleRule;
                if (blockingRule != null)
                {
                    IParameter aPar = _dataService.Read(blockingRule.DependencyParameterId, ReadWriteFlags.LocalOnly);
                    if(aPar != null && aPar.ReadStatus.Status == Status.Failed)
                    {
                        if (!string.IsNullOrEmpty(aPar.DisplayName))
                        {
                            // The formatted read-failed text is appended after the header and line
                            // break, and the whole string becomes the out value.
                            toolTip = ToolTip.Append(string.Format(_metadataService.TranslationMetadata.Get(TELMERIOConstants.FnPTooltipTextReadFailedParam), aPar.DisplayName)).ToString();
                        }
                        else
                        {
                            // With no display name the header is cleared, leaving just the
                            // translated read-failed text.
                            toolTip = ToolTip.Clear().Append(_metadataService.TranslationMetadata.Get(TELMERIOConstants.FnPTooltipTextReadFailedParam)).ToString();
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds its own tooltip only for LimitMinRefLibRule results. Every other blocking rule
        /// type, including LimitMaxRefLibRule, step and string-length rules, is handed to the
        /// inherited implementation. For the type it handles, the tooltip is a header, a line break
        /// and a limit value whose prefix depends on how the rule's operand is expressed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override string BuildLimitRuleToolTip(IFnPElement element, RuleEvaluationResult result)
        {

            StringBuilder toolTip = new StringBuilder();
            string logHeader = nameof(BuildLimitRuleToolTip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) },
            new Argument() { Name = nameof(result), Value = result, Type = nameof(RuleEvaluationResult) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            try
            {
                if (result.BlockingRuleType == BlockingRuleType.LimitMinRefLibRule)
                {
                    ZenvivanRuleEvaluationResult eval = result as ZenvivanRuleEvaluationResult;
                    // If the result is not a ZenvivanRuleEvaluationResult, or its blocking rule is
                    // not a LimitRule, the tooltip returned is empty.
                    if (eval != null)
                    {
                        LimitRule blockingRule = eval.BlockingRule as LimitRule;
                        if (blockingRule != null)
                        {
                            // The header follows the LimitRule's own LimitType, not the result's
                            // rule type: Maximum gives a Maximum header, and any other value gives
                            // a Minimum header.
                            if (blockingRule.LimitType == LimitType.Maximum)
                            {
                                toolTip.Append(GetTooltipHeader(element, TooltipHeaderType.Maximum));
                            }
                            else
                            {
                                toolTip.Append(GetTooltipHeader(element, TooltipHeaderType.Minimum));
                            }

                            toolTip.Append(Environment.NewLine);
                            // Value operands show just the formatted limit. Parameter operands
                            // prefix it with the operand parameter's full path and ": ". Any other
                            // operand type is shown as a two-parameter arithmetic expression from
                            // BuildOperandExpression, followed by ": " and the limit.
                            if (blockingRule.OperandType == RuleOperandType.Value)
                            {
                                toolTip.Append(GetFormattedLimitValueForTooltip(eval, element));
                            }
                            else if (blockingRule.OperandType == RuleOperandType.Parameter)
                            {
                                string operandPath = "";
                                // A failed path lookup is tolerated; the limit value is then shown
                                // without a path prefix.
                                try
                                {
                                    operandPath = FeaturesAndParameters.Get(blockingRule.Operand).FullPath + ": ";
                                }
                                catch (Exception)
                                {
                                    operandPath = "";
                                }
                                toolTip.Append(operandPath);
                                string limitValue = GetFormattedLimitValueForTooltip(eval, element);
                                toolTip.Append(limitValue);
                            }
                            else
                            {
                                string limitValue = GetFormattedLimitValueForTooltip(eval, element);
                                toolTip.Append(BuildOperandExpression(element, result)).Append(": ").Append(limitValue);
                            }
                        }
                    }
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip.ToString(), Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);

                }
                else
                {

                    // Delegated results are logged and returned directly, without the local
                    // exception handling wrapping them.
                    string limitRuleToolTip = base.BuildLimitRuleToolTip(element, result);
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = limitRuleToolTip, Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
                    return limitRuleToolTip;
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged at the entry/exit level together with the tooltip built so
                // far, and that partial tooltip is returned.
                string lMsg = Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, "", _objectType, logHeader, null, new ReturnValue() { Value = toolTip.ToString(), Type = nameof(String) }, exc);
                Common.MsgLogger.Instance.WriteLine(lMsg, LogLevel.MethodEntryExitMsg);
            }

            return toolTip.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private string BuildOperandExpression(IFnPElement element, RuleEvaluationResult result)
        {
            // Turns an arithmetic operand into translated parameter names joined by translated
            // operator text. The operand is split on +, -, / and *, and only the first two pieces
            // are used. Each piece loses a leading prefix as long as MLS_Mnemonic to give a
            // parameter ID, and that ID's NameMnemonic is translated. For example, with a
            // three-character prefix, "pppA*pppB" gives IDs "A" and "B" joined by
            // FnPOperatorMultiply.
            StringBuilder s = new StringBuilder();
            try
            {
                ZenvivanRuleEvaluationResult eval = result as ZenvivanRuleEvaluationResult;
                if (eval != null &&
                    eval.BlockingRule is LimitRule)
                {
                    char[] operatorArray = new char[] { '+', '-', '/', '*' };
                    string[] operandsAndOperator = (eval.BlockingRule as LimitRule).Operand?.Split(operatorArray);
                    // Only the length of MLS_Mnemonic is removed; the prefix characters themselves
                    // are not compared.
                    string parameter1 = _metadataService.TranslationMetadata.Get(_dataService.GetProperties((operandsAndOperator[0].Remove(0, TELMERIOConstants.MLS_Mnemonic.Length)))?.NameMnemonic);
                    string parameter2 = _metadataService.TranslationMetadata.Get(_dataService.GetProperties((operandsAndOperator[1].Remove(0, TELMERIOConstants.MLS_Mnemonic.Length)))?.NameMnemonic);
                    // The operator chosen is the first of the four characters found anywhere in
                    // the operand; any later operators and operands are ignored.
                    switch ((eval.BlockingRule as LimitRule).Operand.ElementAt((eval.BlockingRule as LimitRule).Operand.IndexOfAny(operatorArray)))
                    {
                        case '+':
                            s = s.Append(parameter1).Append(TELMERIOConstants.FnPOperatorPlus).Append(parameter2);
                            break;
                        case '-':
                            s = s.Append(parameter1).Append(TELMERIOConstants.FnPOperatorMinus).Append(parameter2);
                            break;
                        case '*':
                            s = s.Append(parameter1).Append(TELMERIOConstants.FnPOperatorMultiply).Append(parameter2);
                            break;
                        case '/':
                            s = s.Append(parameter1).Append(TELMERIOConstants.FnPOperatorDivide).Append(parameter2);
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as an operand with no operator leaving no second piece to
                // read, is logged, and whatever was appended so far, usually nothing, is returned.
                MsgLogger.Instance.Log(exc, LogLevel.ErrorMsg);
            }
            return s.ToString();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// This methods checks if the Adjustable property is set to check or if the blocking rule ID is not 
        /// empty and eather finds a localized predefined tooltip based on the rules ID or based on the result 
        /// blocking rule type. It returns True if a predefined tooltip is set otherwise it returns false it that
        /// was possible.
        /// </summary>
        /// <param name="element">Active FnP Element</param>
        /// <param name="result">RuleEvaluationResult</param>
        /// <param name="tooltip">output - the predefined tooltip</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private bool CheckForPredefinedTooltips(IFnPElement element, RuleEvaluationResult result, out string tooltip)
        {
            // Returns true with a fixed tooltip in these cases: any non-adjustable element
            // (connected-to-image over Ethernet, otherwise read-failed, otherwise read-only); a
            // blocking result with a rule ID whose dependency parameter read failed or whose ID
            // has a translation; and a blocking result without a rule ID whose type is EnableRule
            // or SecurityDomain. Everything else returns false so GetTooltip moves on to the limit
            // checks.
            string logHeader = nameof(CheckForPredefinedTooltips);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) },
                    new Argument() { Name = nameof(result), Value = result, Type = nameof(RuleEvaluationResult) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }
            tooltip = string.Empty;

            // FnP Item NOT writeable
            if (!element.Adjustable)
            {
                // Needed in READ ONLY (NO WRITE)
                // Needed in SIM & any Connected Comm

                // Check if not local comms
                if (_dataService.CommType == CommType.Ethernet)
                {
                    tooltip = BuildConnectedToImageTooltip(element);
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                    return true;
                }

                // Check if read failed
                if (element.Parameter.ReadStatus.Status == Status.Failed)
                {
                    tooltip = BuildParamReadFailedTooltip(element);
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                    return true;
                }

                // Used as a catch all for any ReadOnly calcuated or adjustable = false
                tooltip = BuildReadOnlyTooltip(element);
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                return true;
            }

            // Blocking for Writes // Non-adjustable - works also for range rule show tooltip
            if (result != null && result.IsBlocking)
            {
                // IsNullOrWhiteSpace treats a blank rule ID like a missing one, sending it to the
                // rule-type branch below.
                if (!string.IsNullOrWhiteSpace(result.BlockingRuleID))
                {
                    // A failed read of the rule's dependency parameter is reported before any
                    // message for the rule ID is looked up.
                    if (GetToolTipForDependencyParamterReadFailed(element, result, out tooltip))
                    {
                        Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                        return true;
                    }

                    // Get universal message base on blocking rule ID
                    tooltip = _metadataService.TranslationMetadata.Get(result.BlockingRuleID);

                    // Check if using rule id did not find ToolTip - tooltip == BlockingRuleID
                    if (!tooltip.Equals(result.BlockingRuleID))
                    {
                        // When the ID has no translation, this branch is skipped and the method
                        // returns false with the ID left in tooltip; the next check in GetTooltip
                        // resets it to empty.
                        Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                        return true;
                    }
                }
                else
                {
                    // Used as a catch all for an ReadOnly or SecurityDomain blocking rule blocking.
                    //  Check BlockingRuleType and build default tooltips
                    if (result.IsBlocking && result.BlockingRuleType == BlockingRuleType.EnableRule)
                    {
                        // A blocking EnableRule without a rule ID gets the generic read-only text.
                        tooltip = BuildReadOnlyTooltip(element);
                        Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                        return true;
                    }
                    if (result.IsBlocking && result.BlockingRuleType == BlockingRuleType.SecurityDomain)
                    {
                        // A blocking SecurityDomain rule without a rule ID gets the
                        // security-domain text.
                        tooltip = BuildSecurityDomainTooltip(element);
                        Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                        return true;
                    }
                }
            }

            // Reached for a null or non-blocking result, an untranslated rule ID, or a blocking
            // rule with no ID and a type other than EnableRule or SecurityDomain.
            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = false, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
            return false;
        }

        /// <summary>
        /// Combines the information header, a line break and the translated connected-to-image
        /// text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private string BuildConnectedToImageTooltip(IFnPElement element)
        {
            string logHeader = nameof(BuildConnectedToImageTooltip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            StringBuilder toolTip = new StringBuilder();
            toolTip.Append(GetTooltipHeader(element, TooltipHeaderType.Information));
            toolTip.Append(Environment.NewLine);
            toolTip.Append(_metadataService.TranslationMetadata.Get(TELMERIOConstants.FnPTooltipTextConnectedToImage));
            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = toolTip.ToString(), Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);
            return toolTip.ToString();
        }

        /// <summary>
        /// Claims the tooltip for the minimum, maximum, step and string-length limit rule types and
        /// leaves the building to BuildLimitRuleToolTip. A null result or any other type returns
        /// false with an empty tooltip.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private bool CheckForLimitToolTip(IFnPElement element, RuleEvaluationResult result, out string toolTip)
        {
            string logHeader = nameof(CheckForLimitToolTip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) },
                    new Argument() { Name = nameof(result), Value = result, Type = nameof(RuleEvaluationResult) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }
            toolTip = string.Empty;

            if (result != null)
            {
                // Check if Blocing Rule is a Limit Rule - Min, Max, Step, StringLength
                if (result.BlockingRuleType == BlockingRuleType.LimitMinRefLibRule ||
                    result.BlockingRuleType == BlockingRuleType.LimitMaxRefLibRule ||
                    result.BlockingRuleType == BlockingRuleType.StepRefLibRule ||
                    result.BlockingRuleType == BlockingRuleType.StringLengthLimitRefLibRule)
                {
                    toolTip = BuildLimitRuleToolTip(element, result);
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                    return true;
                }
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = false, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
            return false;
        }

        /// <summary>
        /// Returns true with a limit tooltip only for StringLengthLimitRefLibRule results;
        /// GetTooltip calls it after CheckForLimitToolTip.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private bool CheckForStringLengthLimitToolTip(IFnPElement element, RuleEvaluationResult result, out string toolTip)
        {
            string logHeader = nameof(CheckForStringLengthLimitToolTip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(element), Value = element, Type = nameof(IFnPElement) },
                    new Argument() { Name = nameof(result), Value = result, Type = nameof(RuleEvaluationResult) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }
            toolTip = string.Empty;

            if (result != null)
            {
                if (result.BlockingRuleType == BlockingRuleType.StringLengthLimitRefLibRule)
                {
                    toolTip = BuildLimitRuleToolTip(element, result);
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = true, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
                    return true;
                }
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = false, Type = nameof(Boolean) }, null), LogLevel.MethodEntryExitMsg);
            return false;
        }

        /// <summary>
        /// Produces the display text of the limiting value in five steps. It takes the display
        /// properties of the limiting parameter when that parameter has a DisplayFormat, otherwise
        /// those of the element being modified. It converts the value to the current unit when a
        /// unit mnemonic is set, then adjusts it for a minimum or maximum limit against the display
        /// format. Finally it formats the result through the data service.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private string GetFormattedLimitValueForTooltip(ZenvivanRuleEvaluationResult evaluationResult,
            IFnPElement modifiedFnPElement)
        {
            string logHeader = nameof(GetFormattedLimitValueForTooltip);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExitMsg))
            {
                List<Argument> args = new List<Argument> { new Argument() { Name = nameof(evaluationResult), Value = evaluationResult, Type = nameof(ZenvivanRuleEvaluationResult) },
                    new Argument() { Name = nameof(modifiedFnPElement), Value = modifiedFnPElement, Type = nameof(IFnPElement) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnEntry, _objectType, logHeader, args, null, null), LogLevel.MethodEntryExitMsg);
            }

            // Set Limit ToolTip based on paramater properties
            ParameterProperties parameterProperties = null;
            if (evaluationResult.LimitingParameter != null)
            { parameterProperties = _dataService.GetProperties(evaluationResult.LimitingParameter.ID); }

            // Check if Limit Param ID found and if DisplayFormat exists - else set parameter properties to modified FnP param prop
            if (evaluationResult.LimitingParameter == null || string.IsNullOrEmpty(parameterProperties.DisplayFormat))
            {
                parameterProperties = modifiedFnPElement.Parameter.Properties;
            }

            double limitValue = Convert.ToDouble(evaluationResult.LimitingValue);
            if (!string.IsNullOrEmpty(parameterProperties.UnitMnemonic))
            {
                string unitMnemonic = parameterProperties.UnitMnemonic;
                string oldValue = evaluationResult.LimitingValue;
                // A null UnitFamily is passed to the conversion as an empty string.
                string unitFamily = parameterProperties.UnitFamily != null ? parameterProperties.UnitFamily : string.Empty;
                _dataService.UoMService.ConvertToCurrent(oldValue, unitMnemonic, unitFamily, out unitMnemonic, out object convertedValue);
                // The converted value replaces the raw limiting value for the rounding and
                // formatting that follow.
                limitValue = Convert.ToDouble(convertedValue);
            }

            // since the BlockingRuleType might be a range rule and the limiting rule was the minRefLibRule or MaxRefLibRule we need to get the blockingRuleType
            // from a different place.
            if ((evaluationResult.BlockingRule as LimitRule).LimitType == LimitType.Minimum)
            {
                // A minimum goes through GetCeilingValue and a maximum through GetFloorValue, both
                // with the display format; any other LimitType leaves the value as converted.
                limitValue = Conversions.GetCeilingValue(limitValue, parameterProperties.DisplayFormat);
            }
            else if ((evaluationResult.BlockingRule as LimitRule).LimitType == LimitType.Maximum)
            {
                limitValue = Conversions.GetFloorValue(limitValue, parameterProperties.DisplayFormat);
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExitMsg, LogHeader.OnExit, _objectType, logHeader, null, new ReturnValue() { Value = limitValue.ToString(), Type = nameof(String) }, null), LogLevel.MethodEntryExitMsg);

            // The number is turned back into text with double.ToString in the current culture
            // before the display format is applied to it.
            return _dataService.GetDisplayValueFromDisplayFormat(parameterProperties.DisplayFormat, limitValue.ToString(), modifiedFnPElement.Parameter as Parameter);
        }

        #endregion Private Methods
    }
}
