/*
 * Adds the read ParameterValue to a parameter operation result.
 */
using Applications.Core;

namespace Common.Models
{
    public interface IParameterReadResult: IParameterOperationResult
    {
        ParameterValue Value { get; }
    }

}
