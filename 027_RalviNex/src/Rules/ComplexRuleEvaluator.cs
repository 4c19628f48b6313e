/*
 * Decides whether a complex rule blocks by matching its ID to one per-rule check, which reads one
 * or more parameters through the injected data service and compares their numeric values. Each
 * check starts from a non-blocking result and swaps in a blocking Runtime result carrying the
 * rule's ID only when its condition holds. Value helpers prefer a parameter's unsaved value over
 * its raw value, and for the rule's own parameter a runtime rule's user-edited value takes
 * priority over both. Evaluate is the only public entry, and it turns unknown IDs and exceptions
 * from the checks into a non-blocking result. Every method except the constructor logs its inputs
 * when Successful-level logging is enabled and always hands its output to the logger.
 */
namespace RalviNex.Rules
{
    using Applications.Core;
    using BaseServices.Models;
    using BaseServices.Services;
    using Common;
    using Common.Models;
    using EltaNia.Models.Rules;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Keeps no per-call state: both fields are assigned once in the constructor, and each
    /// evaluation reads fresh parameter values from the data service.
    /// </summary>
    public class ComplexRuleEvaluator
    {
        /// <summary>
        /// Set once in the constructor and passed as the class name to every log message built in
        /// this class, paired with each method's local methodName.
        /// </summary>
        protected string _className;
        /// <summary>
        /// The only source of parameter values here; every Read call forwards the caller's flags
        /// unchanged, so the same flags decide how every parameter of one evaluation is read.
        /// </summary>
        private readonly IDataService _telmerioDataService;

        /// <summary>
        /// Constructor for Complex Rule Evaluator
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ComplexRuleEvaluator(IDataService telmerioDataService)
        {
            _className = "ComplexRuleEvaluator";
            // Stored without a null check; with a null service the first Read throws, and inside
            // Evaluate that exception is caught and the rule reports non-blocking.
            _telmerioDataService = telmerioDataService;
        }

        /// <summary>
        /// Executes the Complex Rule
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RuleEvaluationResult Evaluate(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "Evaluate";
            // The argument list is only allocated when Successful-level logging is enabled, while
            // the Outputs message at the end is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            // Default result, overwritten by whichever branch below runs, so every path leaves a
            // non-null result to log and return.
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            try
            {
                // IDs are matched with string.Equals, which is ordinal and case-sensitive, so
                // "344.2" matches but " 344.2" does not. A null rule or null Id throws here and
                // ends up in the catch below. Each known ID maps to exactly one private check, and
                // a new rule needs both a branch here and its own method.
                if (rule.Id.Equals("344.2"))
                {
                    ruleEvaluationResult = EvaluateRule344_2(rule, flags);
                }
                else if (rule.Id.Equals("3490.1"))
                {
                    ruleEvaluationResult = EvaluateRule3490_1(rule, flags);
                }
                else if (rule.Id.Equals("3490.2"))
                {
                    ruleEvaluationResult = EvaluateRule3490_2(rule, flags);
                }
                else if (rule.Id.Equals("3490.3"))
                {
                    ruleEvaluationResult = EvaluateRule3490_3(rule, flags);
                }
                else if (rule.Id.Equals("306.8"))
                {
                    ruleEvaluationResult = EvaluateRule306_8(rule, flags);
                }
                else if (rule.Id.Equals("284.2"))
                {
                    ruleEvaluationResult = EvaluateRule284_2(rule, flags);
                }
                else if (rule.Id.Equals("3942.1"))
                {
                    ruleEvaluationResult = EvaluateRule3942_1(rule, flags);
                }
                else if (rule.Id.Equals("3942.2"))
                {
                    ruleEvaluationResult = EvaluateRule3942_2(rule, flags);
                }
                else
                {
                    // An ID with no branch never blocks; the warning is the only trace that the
                    // rule was skipped.
                    ruleEvaluationResult = new RuleEvaluationResult()
                    {
                        IsBlocking = false
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, "Rule ID not implemented in code", _className, methodName, null, null, null), LogLevel.Warn);
                }
            }
            catch (Exception error)
            {
                // Any exception thrown by a check, such as a failed read or a null rule, is
                // swallowed and reported as non-blocking, so evaluation errors never block. The
                // exception is passed to the warning log.
                ruleEvaluationResult = new RuleEvaluationResult()
                {
                    IsBlocking = false
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, "Exception Occured", _className, methodName, null, null, error), LogLevel.Warn);
            }
            // Logged on every path, including unknown IDs and caught exceptions, so the log always
            // shows the final result.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Evaluates Rule 3942.1
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule3942_1(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule3942_1";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            // Both parameters must read successfully, otherwise the rule stays non-blocking.
            // IsReadable performs its own Read, so each parameter is read again below to get its
            // value.
            if (IsReadable("385", flags) && IsReadable("396", flags))
            {
                double value385;
                double value396;
                // The rule's own parameter goes through the rule overload so a runtime user edit
                // is used in place of the stored value. Any ParameterId other than "385", not only
                // "396", makes the rule value stand in for 396 while 385 comes from the service.
                if (rule.ParameterId == "385")
                {
                    value385 = ReadParameterAsDouble(rule, flags);
                    value396 = ReadParameterAsDouble("396", flags);
                }
                else
                {
                    value385 = ReadParameterAsDouble("385", flags);
                    value396 = ReadParameterAsDouble(rule, flags);
                }
                // Exact floating-point equality: 0 and 0 blocks, while 0 and 0.5, or 0.0001 and 0,
                // pass.
                if (value385 == 0.0 && value396 == 0.0)
                {
                    ruleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Runtime,
                        BlockingRuleID = rule.Id
                    };
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Evaluates Rule 3942.2
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule3942_2(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule3942_2";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            // Only 372 is checked for readability; the rule's own value is read without that check
            // and may come from a user edit.
            if (IsReadable("372", flags))
            {
                double ruleValue = ReadParameterAsDouble(rule, flags);
                double value372 = ReadParameterAsDouble("372", flags);
                // Blocks only for the exact pair rule value 0 and 372 equal to 1; for example 0
                // with 2, or 1 with 1, passes.
                if (ruleValue == 0.0 && value372 == 1.0)
                {
                    ruleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Runtime,
                        BlockingRuleID = rule.Id
                    };
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Evaluates the Rule 284.2
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule284_2(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule284_2";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            double parameterValue = 0.0;
            double parameterValue2 = 0.0;
            // Both parameters are read up front, before any status is checked, and each is used
            // only if its own read succeeded.
            IParameter parameter = _telmerioDataService.Read("320", flags);
            IParameter parameter2 = _telmerioDataService.Read("320_1", flags);
            Common.Models.RuleEvaluationResult result;
            // The early non-blocking exit needs both reads to return a parameter and both to have
            // failed. If either read returned null the checks below run, and a missing value keeps
            // its 0.0 default.
            if (parameter != null && parameter.ReadStatus.Status != Common.Status.Success && parameter2 != null && parameter2.ReadStatus.Status != Common.Status.Success)
            {
                result = new Common.Models.RuleEvaluationResult
                {
                    IsBlocking = false
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
                {
                    Type = "RuleEvaluationResult",
                    Value = result
                }, null), LogLevel.Successful);
                return result;
            }
            // A failed or null read of 320 leaves parameterValue at 0.0, which then counts as "not
            // 1" in the comparison below.
            if (parameter != null && parameter.ReadStatus.Status == Common.Status.Success)
            {
                parameterValue = GetParameterValueAsRawValueOrDesiredValue(parameter);
            }
            if (parameter2 != null && parameter2.ReadStatus.Status == Common.Status.Success)
            {
                // An empty element list means there is nothing to compare, so the rule does not
                // block. A null Elements list leaves parameterValue2 at 0.0, so on its own it blocks.
                if (parameter2?.RawValue?.Elements != null && parameter2.RawValue.Elements.Count == 0)
                {
                    result = new Common.Models.RuleEvaluationResult
                    {
                        IsBlocking = false
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
                    {
                        Type = "RuleEvaluationResult",
                        Value = result
                    }, null), LogLevel.Successful);
                    return result;
                }
                // Only the first element of the list is used; its Value is cast with as IParameter
                // before the unsaved-or-raw helper reads it.
                if (parameter2.RawValue?.Elements != null)
                {
                    parameterValue2 = GetParameterValueAsRawValueOrDesiredValue(parameter2.RawValue.Elements[0].Value as IParameter);
                }
            }
            // Either condition alone makes the rule pass. For example, 320 failing to read (0.0)
            // with a first element of 128 passes; 320 = 1 with a first element of 0 passes; 320 =
            // 0 with a first element of 64 falls through and blocks.
            if (parameterValue2 == 128.0 || parameterValue == 1.0)
            {
                result = new Common.Models.RuleEvaluationResult
                {
                    IsBlocking = false
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
                {
                    Type = "RuleEvaluationResult",
                    Value = result
                }, null), LogLevel.Successful);
                return result;
            }
            // Reached when neither passing value was seen, including when both reads returned null
            // and both values stayed at 0.0.
            Common.Models.RuleEvaluationResult blockingResult = new Common.Models.RuleEvaluationResult
            {
                IsBlocking = true,
                BlockingRuleType = BlockingRuleType.Runtime,
                BlockingRuleID = rule.Id
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = blockingResult
            }, null), LogLevel.Successful);
            return blockingResult;
        }

        /// <summary>
        /// Evaluates the Rule 306.8
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule306_8(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule306_8";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            // Only 291 is checked for readability; the rule value is read through the rule
            // overload, so a runtime user edit takes priority over the stored value.
            if (IsReadable("291", flags))
            {
                double ruleValue = ReadParameterAsDouble(rule, flags);
                double value291 = ReadParameterAsDouble("291", flags);
                // Blocks only when 291 is exactly 1 and the rule value is exactly 0; 291 = 1 with
                // rule value 0.5 passes.
                if (value291 == 1.0 && ruleValue == 0.0)
                {
                    ruleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Runtime,
                        BlockingRuleID = rule.Id
                    };
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Checks if Parameter is Readable
        /// </summary>
        /// <returns>Is Readable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsReadable(string did, ReadWriteFlags flags)
        {
            string methodName = "IsReadable";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "did",
                        Value = did,
                        Type = "string"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            IParameter parameter = _telmerioDataService.Read(did, flags);
            bool readable = false;
            if (parameter != null && parameter.ReadStatus.Status == Common.Status.Success)
            {
                readable = true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "bool",
                Value = readable
            }, null), LogLevel.Successful);
            return readable;
        }

        /// <summary>
        /// Evaluates the Rule 3490.3
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule3490_3(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule3490_3";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            // Only 290 is checked for readability; the rule value may come from a user edit on a
            // runtime rule.
            if (IsReadable("290", flags))
            {
                double ruleValue = ReadParameterAsDouble(rule, flags);
                double value290 = ReadParameterAsDouble("290", flags);
                // The rule value must be exactly 1, while 290 may be any non-zero value, including
                // a negative one: 1 with -3 blocks, 1 with 0 passes, and 0.999 with 5 passes.
                if (ruleValue == 1.0 && value290 != 0.0)
                {
                    ruleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Runtime,
                        BlockingRuleID = rule.Id
                    };
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Evaluates the Rule 3490.2
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule3490_2(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule3490_2";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            // Only 380 is checked for readability before reading; the rule's own value is read
            // inline in the condition after 380 has been read.
            if (IsReadable("380", flags))
            {
                double value380 = ReadParameterAsDouble("380", flags);
                // Same shape as 3490.3 against 380: rule value exactly 1 and 380 non-zero blocks,
                // for example 1 with 2 blocks and 1 with 0 passes.
                if (ReadParameterAsDouble(rule, flags) == 1.0 && value380 != 0.0)
                {
                    ruleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Runtime,
                        BlockingRuleID = rule.Id
                    };
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Evaluates the Rule 3490.1
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule3490_1(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule3490_1";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = false
            };
            // The && chain stops at the first failure, so the later IsReadable reads are skipped
            // once one parameter fails, and any failure leaves the rule non-blocking.
            if (IsReadable("328", flags) && IsReadable("329", flags) && IsReadable("329_1", flags))
            {
                // This local try keeps read or conversion errors out of Evaluate's catch: they are
                // logged here, and the result stays at its non-blocking default.
                try
                {
                    // The 0.0 defaults matter when ParameterId is neither "328" nor "329_1", for
                    // example "329": no branch reads anything, the check becomes 0 < 0, and the
                    // rule passes.
                    double value329_1 = 0.0;
                    double value329 = 0.0;
                    double value328 = 0.0;
                    // Whichever of 328 or 329_1 is the rule's own parameter goes through the rule
                    // overload so a user edit applies to it; 329 is always read from the service.
                    if (rule.ParameterId == "328")
                    {
                        value329_1 = ReadParameterAsDouble("329_1", flags);
                        value329 = ReadParameterAsDouble("329", flags);
                        value328 = ReadParameterAsDouble(rule, flags);
                    }
                    else if (rule.ParameterId == "329_1")
                    {
                        value328 = ReadParameterAsDouble("328", flags);
                        value329 = ReadParameterAsDouble("329", flags);
                        value329_1 = ReadParameterAsDouble(rule, flags);
                    }
                    // The rule blocks when the value of 328 is strictly smaller than the sum of
                    // 329_1 and 329. For example, 4 + 5 = 9 with 328 = 8 blocks, while 328 = 9 passes.
                    double sum = value329_1 + value329;
                    if (value328 < sum)
                    {
                        ruleEvaluationResult = new RuleEvaluationResult
                        {
                            IsBlocking = true,
                            BlockingRuleType = BlockingRuleType.Runtime,
                            BlockingRuleID = rule.Id
                        };
                    }
                }
                catch (Exception error)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, "Exception Occured", _className, methodName, null, null, error), LogLevel.Warn);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Evaluates the Rule 344.2
        /// </summary>
        /// <returns>Rule Evaluation Result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateRule344_2(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "EvaluateRule344_2";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            RuleEvaluationResult ruleEvaluationResult;
            // An empty or null ParameterId skips every read and falls to the blocking result at
            // the end of the method.
            if (!string.IsNullOrEmpty(rule.ParameterId))
            {
                // Read once; there is no status check, only a null check and a check of the
                // element list.
                IParameter parameter = _telmerioDataService.Read(rule.ParameterId, flags);
                // A non-null parameter with no element list passes at once, since there is no
                // first element to test.
                if (parameter != null && parameter.RawValue.Elements == null)
                {
                    ruleEvaluationResult = new RuleEvaluationResult
                    {
                        IsBlocking = false
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
                    {
                        Type = "RuleEvaluationResult",
                        Value = ruleEvaluationResult
                    }, null), LogLevel.Successful);
                    return ruleEvaluationResult;
                }
                // Takes the first element's Value as an IParameter and prefers its unsaved value
                // over its raw value, converted to int rather than double as in the other checks.
                int firstElementValue = (!(parameter.RawValue.Elements[0].Value as IParameter).HasUnsavedValue) ? (parameter.RawValue.Elements[0].Value as IParameter).RawValueAs<int>() : (parameter.RawValue.Elements[0].Value as IParameter).UnsavedValueAs<int>();
                Common.Models.RuleEvaluationResult firstElementResult = new Common.Models.RuleEvaluationResult
                {
                    IsBlocking = false
                };
                // Blocks exactly when the first element is 0; any other integer, including a
                // negative one, passes.
                if (firstElementValue == 0)
                {
                    firstElementResult = new Common.Models.RuleEvaluationResult
                    {
                        IsBlocking = true,
                        BlockingRuleType = BlockingRuleType.Runtime,
                        BlockingRuleID = rule.Id
                    };
                }
                else
                {
                    firstElementResult = new Common.Models.RuleEvaluationResult
                    {
                        IsBlocking = false
                    };
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
                {
                    Type = "RuleEvaluationResult",
                    Value = firstElementResult
                }, null), LogLevel.Successful);
                return firstElementResult;
            }
            // Reached only when the rule has no ParameterId, and that case always blocks.
            ruleEvaluationResult = new RuleEvaluationResult
            {
                IsBlocking = true,
                BlockingRuleType = BlockingRuleType.Runtime,
                BlockingRuleID = rule.Id
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "RuleEvaluationResult",
                Value = ruleEvaluationResult
            }, null), LogLevel.Successful);
            return ruleEvaluationResult;
        }

        /// <summary>
        /// Gets the Parameter Value as Double
        /// </summary>
        /// <returns>Parameter Value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ReadParameterAsDouble(string paramterID, ReadWriteFlags flags)
        {
            string methodName = "ReadParameterAsDouble";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "paramterID",
                        Value = paramterID,
                        Type = "string"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            IParameter parameter = _telmerioDataService.Read(paramterID, flags);
            double returnValue;
            // A pending unsaved edit is used before the saved raw value, so rules are evaluated
            // against what is about to be written.
            if (parameter.HasUnsavedValue)
            {
                returnValue = parameter.UnsavedValueAs<double>();
            }
            else
            {
                returnValue = parameter.RawValueAs<double>();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "double",
                Value = returnValue
            }, null), LogLevel.Successful);
            return returnValue;
        }

        /// <summary>
        /// Reads the Parameter Value as Double
        /// </summary>
        /// <returns>Parameter Value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ReadParameterAsDouble(ComplexRule rule, ReadWriteFlags flags)
        {
            string methodName = "ReadParameterAsDouble";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "rule",
                        Value = rule,
                        Type = "ComplexRule"
                    },
                    new Argument
                    {
                        Name = "flags",
                        Value = flags,
                        Type = "ReadWriteFlags"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            // On a runtime rule, any UserEditedValue other than exactly -1.0 is returned without
            // touching the service. For example, a runtime rule with UserEditedValue 0 yields 0
            // even if the parameter holds 5, while -1.0 or a non-runtime rule falls through to the
            // stored value.
            if (rule.IsRuntimeRule && rule.UserEditedValue != -1.0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
                {
                    Type = "double",
                    Value = rule.UserEditedValue
                }, null), LogLevel.Successful);
                return rule.UserEditedValue;
            }
            // Same unsaved-over-raw choice as the ID overload, with no status check on this read.
            IParameter parameter = _telmerioDataService.Read(rule.ParameterId, flags);
            double returnValue;
            if (parameter.HasUnsavedValue)
            {
                returnValue = parameter.UnsavedValueAs<double>();
            }
            else
            {
                returnValue = parameter.RawValueAs<double>();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "double",
                Value = returnValue
            }, null), LogLevel.Successful);
            return returnValue;
        }

        /// <summary>
        /// Reads Parameter Value as Raw Value or Desired Value
        /// </summary>
        /// <returns>Parameter Value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double GetParameterValueAsRawValueOrDesiredValue(IParameter parameterValue)
        {
            string methodName = "GetParameterValueAsRawValueOrDesiredValue";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Successful))
            {
                List<Argument> inputs = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "parameterValue",
                        Value = parameterValue,
                        Type = "IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Inputs", _className, methodName, inputs, null, null), LogLevel.Successful);
            }
            double returnValue;
            // A pending unsaved edit wins here too, so a list element edited but not yet saved is
            // compared by its new value.
            if (parameterValue.HasUnsavedValue)
            {
                returnValue = parameterValue.UnsavedValueAs<double>();
            }
            else
            {
                returnValue = parameterValue.RawValueAs<double>();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Successful, "Outputs", _className, methodName, null, new ReturnValue
            {
                Type = "double",
                Value = returnValue
            }, null), LogLevel.Successful);
            return returnValue;
        }
    }
}
