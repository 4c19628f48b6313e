using BaseServices.Models;
using BaseServices.Services;
using EltaNia.Models.Rules;
using Common.Models;

namespace EltaNia.Models.Helper
{
    /// <summary>
    /// Base for rule evaluators, giving derived classes shared parameter reads through the data
    /// service.
    /// </summary>
    public abstract class ComplexRuleEvaluator
    {
        protected readonly IDataService _dataService;
        public ComplexRuleEvaluator(IDataService dataService)
        {
            _dataService = dataService;
        }

        /// <summary>
        /// Parameter evaluator to be implemented by derived class
        /// </summary>
        /// <param name="rule">Rule to be evaluated</param>
        /// <param name="flags">Parameter read flags</param>
        /// <returns>RuleEvaluationResult boolean value with log message</returns>
        public abstract RuleEvaluationResult Evaluate(ComplexRule rule, ReadWriteFlags flags);

        /// <summary>
        /// Read parameter as double. It first tried reading un-saved value. If un-saved value is not 
        /// available then it reads factory/raw value.
        /// </summary>
        /// <param name="paramterID">Parameter Id</param>
        /// <param name="flags">Read write parameters</param>
        /// <returns>double</returns>
        protected double ReadParameterAsDouble(string paramterID, ReadWriteFlags flags)
        {
            var parameterValue = _dataService.Read(paramterID, flags, true);

            // An unsaved value takes priority over the raw value, so pending edits are evaluated
            // before they are saved.
            return parameterValue.HasUnsavedValue ? parameterValue.UnsavedValueAs<double>() : parameterValue.RawValueAs<double>();
        }

        /// <summary>
        /// Read parameter as double. It first tried reading runtime parameter (If user edited value is available). 
        /// Then it tried reading un-saved value and if un-saved value is not available then it reads factory/raw value.
        /// </summary>
        /// <param name="rule">Rule to be evaluated</param>
        /// <param name="flags">Read write parameters</param>
        /// <returns>double</returns>
        protected double ReadParameterAsDouble(ComplexRule rule, ReadWriteFlags flags)
        {
            // A runtime rule uses its user edited value ahead of any stored value, and -1 marks
            // that no edit was made, so an edited value of exactly -1 is never used.
            if (rule.IsRuntimeRule && rule.UserEditedValue != -1)
            {
                return rule.UserEditedValue;
            }

            // The third argument is passed as true, the same as in the read by parameter id.
            var parameterValue = _dataService.Read(rule.ParameterId, flags, true);

            return parameterValue.HasUnsavedValue ? parameterValue.UnsavedValueAs<double>() : parameterValue.RawValueAs<double>();
        }

        /// <summary>
        /// Applies the same unsaved-over-raw choice to a parameter the caller has already read.
        /// </summary>
        protected double GetParameterValueAsRawValueOrDesiredValue(IParameter parameterValue)
        {
            return parameterValue.HasUnsavedValue ? parameterValue.UnsavedValueAs<double>() : parameterValue.RawValueAs<double>();
        }
    }
}
