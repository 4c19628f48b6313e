/*
 * Adds the read ParameterValue to the inherited id, status and error code; the value is set only
 * at construction.
 */
namespace Common.Models
{
    public class ParameterReadResult : ParameterOperationResult, IParameterReadResult
    {
        public ParameterValue Value { get; private set; }

        public ParameterReadResult(string id, Status status, int errorCode, ParameterValue parameterValue)
            : base(id, status, errorCode)
        {
            Value = parameterValue;
        }
    }
}
