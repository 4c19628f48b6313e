/*
 * Declares an internal contract that computes a ParameterValue from a parameter's properties.
 */
using Common.Models;
using MetadataServices.Models;

namespace BaseServices.ExpressionEvaluator.CustomEvaluator
{
    // Interface for Custom Module Evaluator.
    internal interface ICustomEvaluator
    {
        ParameterValue Evaluate(ParameterProperties parameterProperties);
    }
}
