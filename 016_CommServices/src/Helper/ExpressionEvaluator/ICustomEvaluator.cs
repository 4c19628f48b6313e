/*
 * Contract for computing one ParameterValue from ParameterProperties, with an ICommService passed
 * in for the evaluator to use.
 */
using CommServices.Services.Comms;

using Common.Models;

using MetadataServices.Models;

namespace CommServices.Helper.ExpressionEvaluator
{
    public interface ICustomEvaluator
    {
        ParameterValue Evaluate(ParameterProperties properties, ICommService commService);
    }
}
